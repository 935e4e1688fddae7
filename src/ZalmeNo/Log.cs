/*
 * Sends Info and Error messages to the log4net logger named ZALMENO. Where they end up depends on
 * the log4net configuration.
 */
using log4net;

namespace ZalmeNo
{
    public static class Log
    {
        private static readonly ILog _log = LogManager.GetLogger("ZALMENO");

        public static void Info(string message)
        {
            _log.Info(message);
        }

        public static void Error(string message)
        {
            _log.Error(message);
        }
    }
}
