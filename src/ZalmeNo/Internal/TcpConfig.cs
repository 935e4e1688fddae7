/*
 * The host and port that GameTcpClient dials after Init.
 */
namespace ZalmeNo.Internal
{
    public class TcpConfig
    {
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
