/*
 * NormalizeVersion strips leading zeros from dotted numeric runs, and IsValidCustomVersion checks
 * a string against a version pattern.
 */
using System.Net.Http;
using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace AlriVex.Util
{
    public class VersionHelper
    {
        //1.2.3
        private static readonly Regex CustomVersionRegex = new Regex(@"^\d+(\.\d+){2,}(-[0-9A-Za-z-]+)?(\+[0-9A-Za-z-]+)?$", RegexOptions.Compiled);

        // 将字符串中的版本号各段数字规范化（如 01.002.3 -> 1.2.3）
        public static string NormalizeVersion(string input)
        {
            // For example "v01.002.3" becomes "v1.2.3"; a segment too large for int makes
            // int.Parse throw.
            return Regex.Replace(input, @"\d+(\.\d+)+", match =>
            {
                // 去掉每段的前导0
                var trimmed = string.Join(".", match.Value.Split('.')
                    .Select(s => int.Parse(s)));
                return trimmed;
            });
        }

        /// <summary>
        /// Needs three or more numeric parts: "1.2" fails, "1.2.3-beta+001" passes.
        /// </summary>
        public static bool IsValidCustomVersion(string input)
        {
            return CustomVersionRegex.IsMatch(input);
        }
    }
}
