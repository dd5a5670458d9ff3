/*
 * Checks the target program's version against a remote list of distributions and, if a newer one
 * exists, downloads its zip archive, closes the program, unpacks the archive over the application
 * folder and reopens the program. Control runs from OnUpdate to BackgroundUpdate to
 * DownloadFileAsync, then to DownloadCompletedCallback, OnUpgrade and ExtractFile. In interactive
 * mode, WindowOnCreate starts the download once the download form exists. The downloadUrl and
 * downloadFileName fields carry the target between these steps, so BackgroundUpdate must run
 * first. With AutoUpdate set, no dialogs appear and failures end the process; otherwise AppContext
 * receives prompts, progress, status and the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using AlriVex.Models;

namespace AlriVex
{
    public class UpdateCommand : BaseCommand
    {
        /// <summary>
        /// Shared settings object from the builder; its AutoUpdate flag picks the silent path or
        /// the AppContext path in almost every method below.
        /// </summary>
        private CmdParams cmdParams;
        /// <summary>
        /// Set by BackgroundUpdate and read later by WindowOnCreate and OnUpgrade, which run as
        /// callbacks and get no arguments.
        /// </summary>
        private string downloadUrl;
        private string downloadFileName;
        private AppContext appContext;
        public UpdateCommand(AppContext appContext, CmdParams cmdParams) 
        {
            // Process-wide setting, so it also covers the version-list request and the later
            // download.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            this.cmdParams = cmdParams;
            this.appContext = appContext;
        }

        /// <summary>
        /// Ends in one of three ways: a forced exit on a missing program or list,
        /// Environment.Exit(0) when nothing is installed, or a return into BackgroundUpdate that
        /// leaves the process running for the download.
        /// </summary>
        public async void OnUpdate()
        {
            string checkAppName = cmdParams.AppName;
            string host = cmdParams.Host;
            bool autoUpdate = cmdParams.AutoUpdate;
            string currentDir = Directory.GetCurrentDirectory();
            string requires = cmdParams.Requires;

            string exePath = Path.Combine(currentDir, checkAppName + ".exe");

            if (!File.Exists(exePath))
            {
                if (!autoUpdate)
                {
                    MessageBox.Show("The '" + checkAppName + "' program does not exist.");
                }
                SystemUtil.OnForceExit();
                return;
            }
            Version exeVer = SystemUtil.GetExeVersion(exePath);
            // A null result is treated as failure to reach the list; the process exits rather than
            // continuing with no versions.
            List<Distribution> distributions = await GetAppVerLstAsync(cmdParams.Url);
            if (distributions == null)
            {
                Console.WriteLine("获取远程版本列表失败。");
                if (!autoUpdate)
                {
                    MessageBox.Show("Failed to obtain the remote version list.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                SystemUtil.OnForceExit();
                return;
            }

            // System.Version compares each part as a number, so "1.10.0" beats "1.9.0" even though
            // it sorts lower as text; an empty list makes Max throw InvalidOperationException.
            Version latestVersion = distributions.Select(it => new Version(it.Version)).Max();
            // The match is on text against Version.ToString(), so an entry is found only when its
            // Version string is written in that normalized form.
            var distribution = distributions.Find(it => it.Version == latestVersion.ToString());

            bool hasNew = CheckNewUpdate(latestVersion, exeVer);
            if (hasNew)
            {
                string fileName = distribution.ExtractFileName;
                string downloadFolder = Path.Combine(currentDir, "Downloads");
                if (!Directory.Exists(downloadFolder))
                {
                    Directory.CreateDirectory(downloadFolder);
                }
                // Any archive left over from an earlier run is removed so the download writes a
                // fresh file.
                string downloadFileName = Path.Combine(downloadFolder, fileName);
                // 检查并删除文件
                if (File.Exists(downloadFileName))
                {
                    File.Delete(downloadFileName);
                }
                UriBuilder uriBuilder;
                // A DownloadUrl beginning with "." is taken as relative: the address is built from
                // Host with ExtractFileName appended to its path.
                if (distribution.DownloadUrl.StartsWith("."))
                {
                    uriBuilder = new UriBuilder(host);
                    uriBuilder.Path = Path.Combine(uriBuilder.Path, fileName);
                }
                else
                {
                    uriBuilder = new UriBuilder(distribution.DownloadUrl);
                }
                string downloadUrl = uriBuilder.ToString();

                if (autoUpdate)
                {
                    BackgroundUpdate(downloadUrl, downloadFileName);
                    return;
                }
                else
                {
                    // RequestUpdate returns the user's consent; a refusal falls through to
                    // Environment.Exit(0).
                    bool ok = appContext.RequestUpdate();
                    if (ok)
                    {
                        BackgroundUpdate(downloadUrl, downloadFileName);
                        return;
                    }
                }
            }
            else 
            {
                if (!autoUpdate)
                {
                    MessageBox.Show("It's already the latest version.", "Tip", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            // Reached only when no update is needed or the user declined.
            Environment.Exit(0);
        }
        private void BackgroundUpdate(string downloadUrl, string downloadFileName) 
        {
            this.downloadUrl = downloadUrl;
            this.downloadFileName = downloadFileName;
            var thread = System.Threading.Thread.CurrentThread;
            Console.WriteLine($"当前线程ID: {thread.ManagedThreadId}");
            Console.WriteLine($"是否为后台线程: {thread.IsBackground}");
            Console.WriteLine($"是否为线程池线程: {thread.IsThreadPoolThread}");
            // In silent mode the download starts at once; otherwise the form is shown and
            // WindowOnCreate starts the download after the form is created.
            if (cmdParams.AutoUpdate)
            {
                DownloadFileAsync(downloadUrl, downloadFileName);
            }
            else 
            {
                appContext.ShowDownloadForm(WindowOnCreate);
            }
        }
        public void WindowOnCreate()
        {
            // Only exceptions thrown while starting, such as a malformed URI in new Uri, land
            // here; errors during the transfer arrive through DownloadCompletedCallback.
            try
            {
                DownloadFileAsync(downloadUrl, downloadFileName);
            }
            catch (Exception ex)
            {
                appContext.OnUpdateFail(ex.Message);
            }
        }
        public void DownloadFileAsync(string downloadUrl, string downloadLocation)
        {
            using (var client = new DownloaderWebClient(5000))
            {
                // Handlers are attached before the transfer starts so no progress or completion
                // event is missed.
                client.DownloadProgressChanged += DownloadProgressCallback;
                client.DownloadFileCompleted += DownloadCompletedCallback;

                Console.WriteLine("开始下载...");
                client.DownloadFileAsync(new Uri(downloadUrl), downloadLocation);
            }
        }
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesReceived = e.BytesReceived;
            double bytesTotal = e.TotalBytesToReceive;
            // For example, 512 of 2048 bytes gives (512 / 2048) * 100 = 25.
            double percentage = (bytesReceived / bytesTotal) * 100;
            Console.WriteLine($"下载进度: {percentage:F2}% ({e.BytesReceived}/{e.TotalBytesToReceive} 字节)");
            if (cmdParams.AutoUpdate)
            {
            }
            else
            {
                appContext.ReportDownloadProgress(percentage, e.BytesReceived, e.TotalBytesToReceive);
            }
        }

        private void DownloadCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            // Both errors and cancellation count as failure; when Error is null the message falls
            // back to the cancellation text.
            if (e.Error != null || e.Cancelled)
            {
                Console.WriteLine("下载失败！");
                if (cmdParams.AutoUpdate)
                {
                    SystemUtil.OnForceExit();
                }
                else
                {
                    appContext.OnUpdateFail(e.Error?.Message ?? "The download was cancelled.");
                }
                return;
            }
            Console.WriteLine("下载完成！");
            var appName = cmdParams.AppName;
            if (cmdParams.AutoUpdate)
            {
                // After a one-second pause, the upgrade runs in a task continuation instead of
                // inside the completion event.
                Task.Delay(1000).ContinueWith(async t =>
                {
                    await OnUpgrade();
                });
            }
            else
            {
                Task.Delay(1000).ContinueWith(async t =>
                {
                    // If the target program is still running, the user chooses: resolve runs
                    // OnUpgrade, which closes it, and reject calls CancelUpdate.
                    bool isRunning = SystemUtil.IsApplicationRunning(appName);
                    if (isRunning)
                    {
                        appContext.ShowConfirmForm(
                            appName, 
                            async () => 
                            {
                                await OnUpgrade();
                            }, 
                            ()=> appContext.CancelUpdate());
                    }
                    else 
                    {
                        await OnUpgrade();
                    }
                    
                });
            }
        }
        public void OnDownloadComplete()
        {
        }
        /// <summary>
        /// Order matters: the program is closed before its files are overwritten, the pauses give
        /// it time to exit and release them, and it is reopened only after the copy and archive
        /// removal. Requires downloadFileName to have been set by BackgroundUpdate.
        /// </summary>
        public async Task OnUpgrade() 
        {
            string currentDir = Directory.GetCurrentDirectory();
            string tmpFolderName = "tmp";
            string tmpPath = Path.Combine(currentDir, tmpFolderName);
            if (Directory.Exists(tmpPath))
            {
                Directory.Delete(tmpPath, true);
            }

            SystemUtil.CloseApp(cmdParams.AppName);
            await Task.Delay(3000);
            ExtractFile(
                new FileInfo(downloadFileName),
                tmpPath);
            await Task.Delay(3000);
            File.Delete(downloadFileName);
            SystemUtil.OpenApp(cmdParams.AppName);
            if (Directory.Exists(tmpPath))
            {
                Directory.Delete(tmpPath, true);
            }
            if (cmdParams.AutoUpdate)
            {
                SystemUtil.OnForceExit();
            }
            else 
            {
                appContext.OnUpdateComplete();
            }
        }
        /// <summary>
        /// The extraction folder is wiped and recreated so unpacking starts empty and leaves no
        /// stale files behind.
        /// </summary>
        public void ExtractFile(FileInfo zipFile, string extractPath = "extracted") 
        {
            // 检查目标文件夹是否存在，如果存在则删除
            if (Directory.Exists(extractPath))
            {
                Directory.Delete(extractPath, true);
            }

            // 创建新的目标文件夹
            Directory.CreateDirectory(extractPath);
            if (!cmdParams.AutoUpdate)
            {
                appContext.ReportStatus(zipFile.Name + " Extraction in progress... ");
            }
            // 解压缩到临时文件夹
            ZipFile.ExtractToDirectory(zipFile.FullName, extractPath);
            if (!cmdParams.AutoUpdate)
            {
                appContext.ReportStatus("Copying files in progress...");
            }

            // 覆盖原始文件（保留子文件夹）
            foreach (var file in Directory.GetFiles(extractPath, "*", SearchOption.AllDirectories))
            {
                // Strips extractPath plus its separator to get the relative path:
                // "C:\app\tmp\bin\a.dll" with extractPath "C:\app\tmp" becomes "bin\a.dll", copied
                // to BaseDirectory\bin\a.dll. The target is the updater's base directory, not the
                // current directory used for tmp.
                string destinationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file.Substring(extractPath.Length + 1));
                // Creates any missing subfolder so File.Copy has a destination directory.
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));
                File.Copy(file, destinationFile, true);
            }

            Console.WriteLine("文件替换完成！");
        }
        /// <summary>
        /// Returns the same instance without copying.
        /// </summary>
        public UpdateCommand Build() 
        {
            return this;
        }
        
    }
}
