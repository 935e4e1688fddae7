/*
 * A server's host, TCP port and last measured ping. ToString gives, for example, "AddressTcp:
 * game, PortTcp: 7001, LastPing: 0".
 */
namespace ZalmeNo
{
    public class ServerDataConnection
    {
        public string AddressTcp { get; set; }
        public int PortTcp { get; set; }
        public long LastPing { get; set; }

        public override string ToString()
        {
            return $"{nameof(AddressTcp)}: {AddressTcp}, {nameof(PortTcp)}: {PortTcp}, {nameof(LastPing)}: {LastPing}";
        }
    }
}
