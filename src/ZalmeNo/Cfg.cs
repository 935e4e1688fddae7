using System.Collections.Generic;

namespace ZalmeNo
{
    public static class Cfg
    {
        /// <summary>
        /// Empty until filled. Callers replace a whole list per UrlType.
        /// </summary>
        public static Dictionary<UrlType, List<ServerDataConnection>> AvailableConnections { get; } = new Dictionary<UrlType, List<ServerDataConnection>>();
        public static int PingGood { get; set; }
        public static string DnsServer { get; set; } = "8.8.8.8";
        public static string PathInfoFolder { get; set; }
    }
}
