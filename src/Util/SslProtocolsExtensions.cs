using System.Net;

namespace AlriVex
{
    public static class SslProtocolsExtensions
    {
        public const SecurityProtocolType Tls13 = (SecurityProtocolType)12288;
    }
}
