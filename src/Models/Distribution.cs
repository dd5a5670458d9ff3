/*
 * Plain data holder whose three public string properties receive JSON values by matching property
 * name.
 */
namespace AlriVex.Models
{
    /// <summary>
    /// app_ver.json 中的一个版本条目
    /// </summary>
    public class Distribution
    {
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public string ExtractFileName { get; set; }
    }
}
