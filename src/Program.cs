/*
 * Prints usage unless the first argument passes CommandExecutor.IsCommand; otherwise
 * CommandExecutor.Run drives an UpdateDisplayer, whose message loop then starts.
 */
using System;

namespace AlriVex
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            GlobalExceptionHandler.Register();
            if (args.Length == 0 || !CommandExecutor.IsCommand(args[0]))
            {
                Console.WriteLine("Usage: Updater.exe check|update --host URL --target NAME [--mode auto]");
                return;
            }
            var context = new UpdateDisplayer();
            CommandExecutor.Run(context, args[0], CommandExecutor.ParseArgs(args));
            // Blocks until Stop ends the message loop, after which Main returns.
            context.Start();
        }
    }
}
