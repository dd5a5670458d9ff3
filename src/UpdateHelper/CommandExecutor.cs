/*
 * Dispatches a command word such as check or update to a static handler, with options parsed from
 * --name value pairs. Run must come first: it derives the version-list URL from the required host
 * and stores host, URL and AppContext in static fields that the handlers read. It then runs the
 * handler on a thread-pool thread so the caller is not blocked. Because those fields are shared, a
 * second Run overwrites them for any handler still running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AlriVex
{
    public class CommandExecutor
    {
        private static string Host;
        private static string Url;
        private static AppContext appContext;
        /// <summary>
        /// Keys are upper case, and Run and IsCommand uppercase their input, so command lookups
        /// ignore letter case. OTHER maps to a handler that does nothing.
        /// </summary>
        public static Dictionary<string, Action<Dictionary<string, string>>> CmdAndLaunchScriptMap = new Dictionary<string, Action<Dictionary<string, string>>>
        {
            { "UPDATE", ExecuteUpdate },
            { "CHECK", ExecuteCheck },
            { "OTHER", ExecuteOther }
        };

        private static void ExecuteOther(Dictionary<string, string> parameters)
        {

        }
        private static void ExecuteCheck(Dictionary<string, string> parameters)
        {
            string target = string.Empty;
            if (!parameters.ContainsKey("target"))
            {
                throw new ArgumentNullException(target, "The 'target' parameters cannot be empty.");
            }
            target = parameters["target"];
            CheckCommand checker = new CheckCommand();
            checker.Url = Url;
            checker.Target = target;
            checker.Execute();
            // Once its result is printed, the check command ends the whole process with exit code
            // 0.
            Application.Exit();
            Environment.Exit(0);
        }


        private static void ExecuteUpdate(Dictionary<string, string> parameters)
        {
            // 打印参数
            foreach (var param in parameters)
            {
                Console.WriteLine($"Key: {param.Key}, Value: {param.Value}");
            }

            string target = string.Empty;
            if (!parameters.ContainsKey("target"))
            {
                throw new ArgumentNullException(target, "The 'target' parameters cannot be empty.");
            }
            target = parameters["target"];

            // Without options the update is manual and requires interaction. Only a mode of auto,
            // in any letter case, turns on automatic update.
            string mode = "manual";
            if (parameters.ContainsKey("mode"))
            {
                mode = parameters["mode"];
            }
            string requires = "interaction";
            if (parameters.ContainsKey("requires"))
            {
                requires = parameters["requires"];
            }


            UpdateCommand command = new UpdateCommandBuilder()
                                   .With(appContext)
                                   .WithUrl(Url)
                                   .WithHost(Host)
                                   .TargetApp(target)
                                   .SetRequires(requires)
                                   .SetAutoUpdate(mode.ToUpper() == "AUTO")
                                   .Build();

            command.OnUpdate();

        }

        public static void Run(AppContext context, string mainCmd, Dictionary<string, string> parameters)
        {
            string host = string.Empty;
            if (!parameters.ContainsKey("host"))
            {
                throw new ArgumentNullException(host, "The 'host' parameters cannot be empty.");
            }
            host = parameters["host"];
            Host = host;
            string url = $"{host}/app_ver.json";
            Url = url; 
            appContext = context;

            ThreadPool.QueueUserWorkItem(state =>
            {
                string key = mainCmd.ToUpper();
                // An unknown command makes the indexer throw KeyNotFoundException on the pool
                // thread, so IsCommand is the check to make before calling Run.
                Action<Dictionary<string, string>> handler = CmdAndLaunchScriptMap[key];
                handler.Invoke(parameters);
            });
        }

        /// <summary>
        /// 判断字符串是否是命令
        /// </summary>
        /// <param name="mainCmd">输入的字符串</param>
        /// <returns>如果字符串是命令，则返回 true，否则返回 false</returns>
        public static bool IsCommand(string mainCmd)
        {
            // 将 mainCmd 转换为完全大写
            string key = mainCmd.ToUpper();

            // 检查 CmdAndLaunchScriptMap 字典中是否包含该大写的字符串作为键
            return CmdAndLaunchScriptMap.ContainsKey(key);
        }

        /// <summary>
        /// 解析参数方法
        /// </summary>
        /// <param name="args">输入的参数数组</param>
        /// <returns>返回解析后的参数字典</returns>
        public static Dictionary<string, string> ParseArgs(string[] args)
        {
            var parsedArgs = new Dictionary<string, string>();
            // The loop stops one short of the end so that args[i + 1] always exists. For example,
            // --host h --target app gives host=h and target=app. A trailing --flag with no value
            // is dropped, tokens without -- are skipped, a repeated key keeps its last value, and
            // TrimStart removes every leading dash.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i].StartsWith("--"))
                    parsedArgs[args[i].TrimStart('-')] = args[i + 1];
            }

            return parsedArgs;
        }
    }
}
