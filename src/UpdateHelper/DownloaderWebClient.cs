/*
 * A WebClient in which every created request carries the constructor's timeout, in milliseconds,
 * as WebRequest.Timeout expects.
 */
using System;
using System.Net;

namespace AlriVex
{
    public class DownloaderWebClient : WebClient
    {
        private int _timeout;

        public DownloaderWebClient(int timeout)
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = _timeout;  // 设置超时时间
            return request;
        }
    }
}
