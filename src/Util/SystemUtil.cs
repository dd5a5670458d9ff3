/*
 * Wraps process and file-version calls; names are process names without ".exe", and launching
 * resolves them against the working directory, not the executable's folder.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AlriVex
{
    public static class SystemUtil
    {
        public static Version GetExeVersion(string path)
        {
            var info = FileVersionInfo.GetVersionInfo(path);
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }

        public static bool IsApplicationRunning(string name)
        {
            return Process.GetProcessesByName(name).Length > 0;
        }

        public static void CloseApp(string name)
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                process.Kill();
                // Waits for each killed process to end before moving on to the next.
                process.WaitForExit();
            }
        }

        public static void OpenApp(string name)
        {
            Process.Start(Path.Combine(Directory.GetCurrentDirectory(), name + ".exe"));
        }

        public static void OnForceExit()
        {
            Environment.Exit(0);
        }
    }
}
