/*
 * Each test runs Updater.exe as a child process in its own temporary folder, against an
 * HttpListener whose background thread answers from the served dictionary and returns 404 for
 * anything else. Serve fills that dictionary with a hand-built version list and zip packages,
 * compiling a target executable per version; paddingSize must be set before Serve reads it. Run
 * launches the updater, answers its dialogs through xdotool and returns its output, after which
 * tests check the output or files; Dispose stops the listener and deletes the folder.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace AlriVex.Tests
{
    /// <summary>
    /// Runs Updater.exe in a temporary folder beside the target stand-in demo.exe (1.0.0),
    /// against an HTTP server on 127.0.0.1 that serves app_ver.json and the packages.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, listener
        /// and port.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// Keys are request paths without the leading slash, e.g. "packages/demo-1.2.0.zip".
        /// </summary>
        private readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();
        private readonly HttpListener listener = new HttpListener();
        private readonly string host;
        /// <summary>
        /// Read by Serve to size padding.bin; it stays 0 unless a test sets it before calling
        /// Serve.
        /// </summary>
        private int paddingSize;

        public UpdaterTests()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe"), Path.Combine(folder, "Updater.exe"));
            BuildTarget(Path.Combine(folder, "demo.exe"), "1.0.0");

            // Port 0 lets the system choose a free port; the probe is stopped so HttpListener can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            host = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            listener.Prefixes.Add(host + "/");
            listener.Start();
            // A background thread, so a GetContext call still blocked on it does not keep the test
            // process alive.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    if (served.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out var body))
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CheckPrintsTheNewestOfEntriesInAnyOrder()
        {
            // As strings "1.9.0" would sort above "1.10.0", so the check must compare numerically
            // to report 1.10.0.
            Serve(false, "1.9.0", "1.10.0", "1.2.0");

            var output = Run(new string[0], "check", "--host", host, "--target", "demo");

            Assert.Contains($"\"Url\":\"{host}/app_ver.json\"", output);
            // AppVer is four-part because demo.exe was built as 1.0.0 and read back with all four
            // version parts.
            Assert.Contains("\"LatestVer\":\"1.10.0\" , \"HasNew\": True  , \"AppVer\":\"1.0.0.0\"", output);
        }

        [Fact]
        public void CheckWithoutAListSaysSo()
        {
            Assert.Contains("Failed to obtain the remote version list.", Run(new string[0], "check", "--host", host, "--target", "demo"));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(23000000)] // served with no length: past 21.5 MB, bytes received * 100 leave int's range
        public void SilentUpdateInstallsTheNewestPackageAndStartsTheTarget(int packagePadding)
        {
            paddingSize = packagePadding;
            // With ownUrl false each DownloadUrl is "./" and the package sits at the host root
            // under its ExtractFileName.
            Serve(false, "1.10.0", "1.9.0");

            Run(new string[0], "update", "--host", host, "--target", "demo", "--mode", "auto");

            Assert.Equal("1.10.0", TargetVersion());
            Assert.Equal("1.10.0", File.ReadAllText(Path.Combine(folder, "lib", "version.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "started.txt")));
            // GetFiles throws if Downloads is absent, so this also requires the folder to exist
            // while holding no files.
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "Downloads")));
        }

        [Fact]
        public void InteractiveUpdateAsksDownloadsFromThePackageUrlClosesTheTargetAndTellsItIsComplete()
        {
            Serve(true, "1.2.0");
            // Mono names a managed exe's process mono-sgen: a copy of sleep named demo stands for the running target
            File.Copy("/bin/sleep", Path.Combine(folder, "demo"));
            // Sleeps 60 seconds, long enough to be still running when the updater looks for demo.
            var running = Process.Start(Path.Combine(folder, "demo"), "60");

            // All three boxes carry the caption "Update": the update question, the
            // close-and-update question for the running demo, and the completion notice.
            Run(new[] { "Update", "Update", "Update" }, "update", "--host", host, "--target", "demo");

            Assert.True(running.HasExited);
            Assert.Equal("1.2.0", TargetVersion());
            Assert.True(File.Exists(Path.Combine(folder, "started.txt")));
        }

        [Fact]
        public void InteractiveUpdateTellsAFailedDownloadAndLeavesTheTarget()
        {
            Serve(true, "1.2.0");
            // ownUrl true puts packages under packages/, so removing this key makes the download
            // return 404.
            served.Remove("packages/demo-1.2.0.zip");

            Run(new[] { "Update", "Update" }, "update", "--host", host, "--target", "demo");

            Assert.Equal("1.0.0", TargetVersion());
        }

        [Theory]
        [InlineData("up to date", "1.0.0")]
        [InlineData("missing target", "1.2.0")]
        [InlineData("no list", null)]
        [InlineData("no package", "1.2.0")]
        public void SilentUpdateLeavesTheFolderAlone(string situation, string latest)
        {
            // The "no list" case serves nothing, so the version list itself returns 404.
            if (latest != null)
            {
                Serve(false, latest);
            }
            if (situation == "no package")
            {
                // Serve(false) stores packages at the root, so this is the key for the package.
                served.Remove("demo-1.2.0.zip");
            }
            if (situation == "missing target")
            {
                File.Delete(Path.Combine(folder, "demo.exe"));
            }

            Run(new string[0], "update", "--host", host, "--target", "demo", "--mode", "auto");

            // Ordinal order puts "Updater.exe" before "demo.exe" because 'U' (0x55) is below 'd'
            // (0x64); Downloads is ignored since it may or may not be created.
            Assert.Equal(new[] { "Updater.exe" }.Concat(situation == "missing target" ? new string[0] : new[] { "demo.exe" }),
                Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).Except(new[] { "Downloads" }).OrderBy(name => name, StringComparer.Ordinal));
        }

        [Theory]
        [InlineData("update", "--target", "demo")]
        [InlineData("check", "--host", "http://127.0.0.1:1")]
        [InlineData("update", "--host", "http://127.0.0.1:1")]
        public void AMissingHostOrTargetIsShownAsAnErrorThatEndsTheProgram(params string[] args)
        {
            // Passes only if a window titled exactly "Error" appears and, after Return, the
            // updater ends within 60 seconds.
            Run(new[] { "Error" }, args);
        }

        [Theory]
        [InlineData()]
        [InlineData("install", "--host", "http://127.0.0.1:1", "--target", "demo")]
        public void AMissingOrUnknownCommandPrintsTheUsage(params string[] args)
        {
            Assert.StartsWith("Usage:", Run(new string[0], args));
        }

        [Fact]
        public void ParseArgsPairsEachOptionWithTheWordAfterIt()
        {
            // The word "extra" is not an option and the trailing "--target" has no word after it,
            // so neither appears in the result.
            var parsed = CommandExecutor.ParseArgs(new[] { "update", "--host", "http://h", "--mode", "auto", "extra", "--target" });

            Assert.Equal(new Dictionary<string, string> { { "host", "http://h" }, { "mode", "auto" } }, parsed);
        }

        /// <summary>
        /// Serves app_ver.json with these versions and a package for each (demo.exe, lib/version.txt, padding.bin):
        /// at HOST/ExtractFileName ("./"), or at its own URL under packages/.
        /// </summary>
        private void Serve(bool ownUrl, params string[] versions)
        {
            // Each entry names its package demo-VERSION.zip; DownloadUrl is either "./" or the
            // full URL under packages/.
            served["app_ver.json"] = System.Text.Encoding.UTF8.GetBytes("[" + string.Join(",", versions.Select(version =>
                $"{{\"Version\":\"{version}\",\"DownloadUrl\":\"{(ownUrl ? $"{host}/packages/demo-{version}.zip" : "./")}\",\"ExtractFileName\":\"demo-{version}.zip\"}}")) + "]");
            foreach (var version in versions)
            {
                // A temporary exe per version, compiled, zipped as demo.exe, then deleted.
                var exe = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exe");
                BuildTarget(exe, version);
                using (var stream = new MemoryStream())
                {
                    // The archive must be disposed before stream.ToArray, since disposing writes
                    // the zip's central directory.
                    using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                    {
                        zip.CreateEntryFromFile(exe, "demo.exe");
                        // Each entry stream is closed before the next CreateEntry, as Create mode
                        // allows only one open entry at a time.
                        using (var writer = new StreamWriter(zip.CreateEntry("lib/version.txt").Open()))
                        {
                            writer.Write(version);
                        }
                        var padding = new byte[paddingSize];
                        // Random bytes barely compress, so the zip stays about paddingSize bytes
                        // larger than without padding.
                        new Random().NextBytes(padding);
                        using (var entry = zip.CreateEntry("padding.bin").Open())
                        {
                            entry.Write(padding, 0, paddingSize);
                        }
                    }
                    served[(ownUrl ? "packages/" : "") + $"demo-{version}.zip"] = stream.ToArray();
                }
                File.Delete(exe);
            }
        }

        private static void BuildTarget(string path, string version)
        {
            // Target.cs must sit beside the test assembly; a second source string sets the file
            // version.
            var source = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Target.cs"));
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = path },
                source, $"[assembly: System.Reflection.AssemblyFileVersion(\"{version}\")]");
            // Errors also holds warnings, so any warning fails this check too.
            Assert.Empty(results.Errors);
        }

        private string TargetVersion()
        {
            // FileVersion is the string as compiled, e.g. "1.10.0", not the four-part form.
            return FileVersionInfo.GetVersionInfo(Path.Combine(folder, "demo.exe")).FileVersion;
        }

        /// <summary>
        /// Runs Updater.exe in the folder, answers the dialogs with these titles in turn with Return
        /// (their default button), and returns what it printed once it has ended.
        /// </summary>
        private string Run(string[] dialogs, params string[] args)
        {
            // Arguments are joined with single spaces, so none may contain a space.
            var process = Process.Start(new ProcessStartInfo(Path.Combine(folder, "Updater.exe"), string.Join(" ", args))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Reading starts before waiting so a full output pipe cannot stall the updater.
            var output = process.StandardOutput.ReadToEndAsync();
            try
            {
                foreach (var title in dialogs)
                {
                    // one window a title: Return is pressed until that window is gone, not the next one
                    var window = Xdotool($"search --sync --onlyvisible --name ^{title}$")?.Split('\n')[0];
                    Assert.True(window != null, $"no dialog '{title}'");
                    // Up to 50 presses 300 ms apart, about 15 seconds; a failed search counts as
                    // no window, ending the loop.
                    for (int i = 0; i < 50 && (Xdotool($"search --onlyvisible --name ^{title}$") ?? "").Split('\n').Contains(window); i++)
                    {
                        Xdotool("key Return");
                        Thread.Sleep(300);
                    }
                }
                Assert.True(process.WaitForExit(60000), "Updater.exe did not end");
            }
            finally
            {
                // Kills a still-running updater after a failed assertion so it does not outlive
                // the test.
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            return output.Result;
        }

        private static string Xdotool(string args)
        {
            using (var process = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                // Returns null on a 30-second timeout or a non-zero exit code, which callers treat
                // as no match.
                var ended = process.WaitForExit(30000);
                if (!ended)
                {
                    process.Kill();
                }
                return ended && process.ExitCode == 0 ? output.Result : null;
            }
        }
    }
}
