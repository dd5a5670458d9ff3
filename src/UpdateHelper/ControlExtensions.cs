/*
 * Runs an action on the thread that owns a WinForms control, going through the synchronous Invoke
 * when called from another thread.
 */
using System;
using System.Windows.Forms;

namespace AlriVex
{
    public static class ControlExtensions
    {
        public static void RunOnUiThread(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
