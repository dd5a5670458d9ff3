/*
 * Prints one JSON-shaped console line saying whether the executable named by Target, in the
 * current working directory, is older than the highest version listed at Url. It blocks on the
 * asynchronous lookup. It returns early with a message if the file is missing or the list cannot
 * be fetched.
 */
using System;
using System.IO;
using AlriVex.Models;

namespace AlriVex
{
    public class CheckCommand:BaseCommand
    {

        public string Url { get; set; }
        public string Target { get; set; }

        public void Execute()
        {
            string directory = Directory.GetCurrentDirectory();
            string filePath = Path.Combine(directory, $"{this.Target}.exe");
            if (!File.Exists(filePath))
            {
                Console.WriteLine($"The '{Target}' program does not exist.");
                return;
            }

            Version exeVersion = SystemUtil.GetExeVersion(filePath);

            Distribution distribution = GetLatestDistributionAsync(Url).GetAwaiter().GetResult();
            if (distribution == null)
            {
                Console.WriteLine("Failed to obtain the remote version list.");
                return;
            }

            Version latestVerObj = new Version(distribution.Version);

            bool hasNew = CheckNewUpdate(latestVerObj, exeVersion);

            // HasNew is inserted unquoted and prints as True or False.
            string res = $"{{ \"Url\":\"{Url}\" ,  \"AppName\":\"{Target}\" ,   \"LatestVer\":\"{latestVerObj.ToString()}\" , \"HasNew\": {hasNew}  , \"AppVer\":\"{exeVersion.ToString()}\"}}";
            Console.WriteLine(res);

        }

    }
}
