/*
 * Answers the updater's callbacks with Yes/No message boxes and a progress window, routing every
 * message box and control update through downloadForm.RunOnUiThread. Questions either return a
 * bool or pick resolve or reject, and progress and status reports write to the form's controls.
 * The completion and failure messages are followed by Stop, whose ExitThread ends the
 * Application.Run loop that Start entered. CancelUpdate ends that loop the same way.
 */
using System;
using System.Windows.Forms;
using AlriVex.View;

namespace AlriVex
{
    /// <summary>
    /// AppContext 的 Windows Forms 实现：询问对话框和下载窗口
    /// </summary>
    public class UpdateDisplayer : ApplicationContext, AppContext
    {
        private readonly DownloadForm downloadForm = new DownloadForm();

        public UpdateDisplayer()
        {
            // 在 UI 线程创建句柄，工作线程的调用才能通过 RunOnUiThread 回到 UI 线程
            var handle = downloadForm.Handle;
        }

        public bool RequestUpdate()
        {
            return Ask("A new version is available. Update now?");
        }

        public void ShowDownloadForm(Action windowOnCreate)
        {
            downloadForm.RunOnUiThread(() =>
            {
                // The handler is attached before Show so windowOnCreate runs once the window is
                // first displayed; Shown fires only on that first display.
                downloadForm.Shown += (sender, e) => windowOnCreate();
                downloadForm.Show();
            });
        }

        public void ShowConfirmForm(string appName, Action resolve, Action reject)
        {
            // Exactly one of resolve or reject runs, on the caller's thread, after the answer is
            // known.
            if (Ask($"'{appName}' is running. Close it and update?"))
            {
                resolve();
            }
            else
            {
                reject();
            }
        }

        public void Start()
        {
            Application.Run(this);
        }

        public void Stop()
        {
            downloadForm.RunOnUiThread(ExitThread);
        }

        public void CancelUpdate()
        {
            Stop();
        }

        public void ReportDownloadProgress(double progressPercentage, long bytesReceived, long totalBytesToReceive)
        {
            downloadForm.RunOnUiThread(() =>
            {
                // Truncates the percentage and clamps negatives to 0, e.g. 42.9 gives 42 and -1
                // gives 0.
                downloadForm.ProgressBar.Value = Math.Max(0, (int)progressPercentage);
                downloadForm.StatusLabel.Text = $"Downloading... {bytesReceived}/{totalBytesToReceive} bytes";
            });
        }

        public void ReportStatus(string status)
        {
            downloadForm.RunOnUiThread(() => downloadForm.StatusLabel.Text = status);
        }

        public void OnUpdateComplete()
        {
            Tell("The update is complete.", MessageBoxIcon.Information);
        }

        public void OnUpdateFail(string message)
        {
            Tell(message, MessageBoxIcon.Error);
        }

        private bool Ask(string question)
        {
            // answer starts as No and is set by the lambda, so only an explicit Yes returns true.
            var answer = DialogResult.No;
            downloadForm.RunOnUiThread(() => answer = MessageBox.Show(question, "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
            return answer == DialogResult.Yes;
        }

        private void Tell(string message, MessageBoxIcon icon)
        {
            downloadForm.RunOnUiThread(() => MessageBox.Show(message, "Update", MessageBoxButtons.OK, icon));
            // Every message shown through Tell is followed by Stop, so completion and failure both
            // end the message loop.
            Stop();
        }
    }
}
