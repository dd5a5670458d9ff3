/*
 * Register hooks three global exception sources (WinForms UI thread, AppDomain, unobserved tasks)
 * and sends each to HandleException. HandleException shows the exception message in an error box
 * and then ends the process. Register also builds a folder under LocalApplicationData named after
 * the entry assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AlriVex.Exceptions;

namespace AlriVex
{
    public static class GlobalExceptionHandler
    {
        public static void Register()
        {

            // 设置错误日志目录为 %LOCALAPPDATA%/当前程序名/log.txt
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // GetEntryAssembly can return null, for example when hosted from unmanaged code, so
            // the name falls back to "Updater".
            var appName = Assembly.GetEntryAssembly()?.GetName().Name ?? "Updater"; // 兜底为 Updater
            var logDir = Path.Combine(localAppData, appName);
            Directory.CreateDirectory(logDir);

            var logPath = Path.Combine(logDir, "log.txt");
            // CatchException routes UI-thread exceptions to ThreadException; WinForms throws if
            // this is set after a window has been created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // UI线程异常处理（默认行为）
            Application.ThreadException += (sender, e) =>
            {
                HandleException("UI thread exception", e.Exception);
            };

            // 非UI线程异常
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                // Objects thrown that are not Exception instances are ignored here.
                if (e.ExceptionObject is Exception ex)
                {
                    HandleException("Exception in non-UI thread", ex);
                }
            };

            // Task异常
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                HandleException("Task exception", e.Exception);
                e.SetObserved();   // 表示这个异常已经被观察到了，这样程序就不会因为这个异常而崩溃
            };

           
        }

        private static void HandleException(string type, Exception ex)
        {
            MessageBox.Show(ex.Message ?? "", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // The process ends as soon as the dialog closes, so control never returns to the code
            // that failed.
            Environment.Exit(0);
        }
    }
}
