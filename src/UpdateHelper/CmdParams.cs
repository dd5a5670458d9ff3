/*
 * Plain settable holder for command-line options, with no logic or validation.
 */
namespace AlriVex
{
    public class CmdParams
    {
        public string Url { get; set; }
        public string Host { get; set; }
        public string AppName { get; set; }
        public bool AutoUpdate { get; set; }
        public string Requires { get; set; }
    }
}
