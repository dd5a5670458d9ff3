/*
 * Decides whether an application has a newer release by fetching a JSON list of Distribution
 * entries over HTTP and comparing version numbers. GetAppVerLstAsync downloads and parses the
 * list, and it turns any failure into null. GetLatestAppVersionAsync and
 * GetLatestDistributionAsync both call it and treat null or an empty list as no result. They pick
 * the highest entry by parsing each Version string into System.Version, which CheckNewUpdate then
 * compares with the installed version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using AlriVex.Models;

namespace AlriVex
{
    public class BaseCommand
    {


        /// <summary>
        /// 检查更新
        /// </summary>
        /// <param name="lastestVer"></param>
        /// <param name="targetExeVer"></param>
        /// <returns></returns>
        public bool CheckNewUpdate(Version lastestVer, Version targetExeVer)
        {
            // 使用 CompareTo 进行比较
            int comparisonResult = targetExeVer.CompareTo(lastestVer);
            // 输出比较结果
            bool hasNew = comparisonResult < 0;
            // True only when the installed version is strictly lower: 1.0.5 against 1.1.0 gives -1
            // and so true, while equal versions give false. Unset parts count as lower, so 1.2 is
            // older than 1.2.0.
            return hasNew;
        }


        /// <summary>
        /// 异步获取版本列表
        /// </summary>
        /// <returns>返回版本列表，如果出错则返回 null</returns>
        public async Task<List<Distribution>> GetAppVerLstAsync(string url)
        {
            // 初始化为 null，避免编译器产生警告
            List<Distribution> distributions = null;
            // Network errors, a non-success status thrown by EnsureSuccessStatusCode and parse
            // errors all land in the catch, which prints the message and returns null.
            try
            {
                // 创建 HttpClient 和请求消息
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, url);

                // 发送请求并获取响应
                var response = await client.SendAsync(request);

                response.EnsureSuccessStatusCode();

                // 异步读取响应内容
                var json = await response.Content.ReadAsStringAsync();

                // 解析 JSON 到对象
                distributions = JSON.ParseObject<List<Distribution>>(json);
                return distributions;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // 返回 null 表示获取失败
                return null;
            }
        }

        /// <summary>
        /// 异步检查并获取最新版本号，返回最新版本号。如果没有可用的版本，返回 null。
        /// </summary>
        /// <param name="url">服务器地址</param>
        /// <returns>最新版本号，如果无法获取则返回 null</returns>
        public async Task<Version> GetLatestAppVersionAsync(string url)
        {
            // 获取版本列表
            var distributions = await GetAppVerLstAsync(url);

            // 如果获取失败或列表为空，返回 null
            if (distributions == null || !distributions.Any())
            {
                return null;
            }

            // 查找最新版本
            var latestVersion = distributions.Select(it => new Version(it.Version)).Max();

            return latestVersion;
        }


        public async Task<Distribution> GetLatestDistributionAsync(string url)
        {
            // 获取版本列表
            var distributions = await GetAppVerLstAsync(url);

            // 如果获取失败或列表为空，返回 null
            if (distributions == null || !distributions.Any())
            {
                return null;
            }

            // 查找最新版本
            var latestVersion = distributions.Select(it => new Version(it.Version)).Max();

            // The entry is matched by comparing its raw string with the ToString of the parsed
            // maximum. For example, "1.02" parses to 1.2 and prints as "1.2", so it would not
            // match and Find returns null.
            Distribution distribution = distributions.Find(it => it.Version == latestVersion.ToString());

            return distribution;
        }
    }
}
