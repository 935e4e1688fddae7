using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using ZalmeNo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolreTec.Common.Internal.Client.Tests
{
    public class ServerPingerTests : IDisposable
    {
        private const string RefusingAddress = "127.0.0.3";
        private readonly string _pidFile = Path.GetTempFileName();
        private readonly TcpListener _first = Listen("127.0.0.1");
        private readonly TcpListener _second = Listen("127.0.0.4");

        public ServerPingerTests()
        {
            // dnsmasq forks into the background, so waiting on this process only confirms startup,
            // and the running pid is read from the pid file. Binding port 53 needs root.
            var dnsServer = Process.Start("dnsmasq", $"--conf-file=/dev/null --listen-address=127.0.0.2 --bind-interfaces --no-resolv --no-hosts --addn-hosts={Path.Combine(AppContext.BaseDirectory, "hosts")} --user=root --pid-file={_pidFile}");
            dnsServer.WaitForExit();
            Assert.Equal(0, dnsServer.ExitCode);
            Cfg.DnsServer = "127.0.0.2";
        }

        public void Dispose()
        {
            Process.GetProcessById(int.Parse(File.ReadAllText(_pidFile).Trim())).Kill();
            _first.Stop();
            _second.Stop();
        }

        [Fact]
        public void SelectIps_KeepsOneServerPerIp()
        {
            // game2 is expected to be dropped, so the hosts file must map it to the same address
            // as game1. A name that does not resolve keeps the name itself as its Ip.
            var selected = new IpResolveGetter().SelectIps(new List<ServerDataConnection>
            {
                new ServerDataConnection { AddressTcp = "game1.solretec.test", PortTcp = 7001 },
                new ServerDataConnection { AddressTcp = "game2.solretec.test", PortTcp = 7002 },
                new ServerDataConnection { AddressTcp = "unknown.solretec.test", PortTcp = 7003 }
            });

            Assert.Equal(new[] { "game1.solretec.test 127.0.0.1 7001", "unknown.solretec.test unknown.solretec.test 7003" },
                selected.Select(s => $"{s.Address} {s.Ip} {s.Port}"));
        }

        [Fact]
        public void SelectIps_DnsServerSilent_KeepsNames()
        {
            // A UDP socket on port 53 that never replies, so resolving must give up within the
            // 10-second wait and fall back to the name.
            using var silentDnsServer = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.5"), 53));
            Cfg.DnsServer = "127.0.0.5";

            var selecting = Task.Run(() => new IpResolveGetter().SelectIps(new List<ServerDataConnection>
            {
                new ServerDataConnection { AddressTcp = "game1.solretec.test", PortTcp = 7001 }
            }));

            Assert.True(selecting.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("game1.solretec.test", selecting.Result.Single().Ip);
        }

        [Fact]
        public void Start_CallsBackWithFirstServerUnderPingGood()
        {
            var servers = new[] { Server(RefusingAddress, _first), Server("127.0.0.1", _first), Server("127.0.0.4", _second) };

            Assert.Equal("127.0.0.1", Choose(1000, servers));
            Assert.Equal(0, servers[0].LastPing);
            Assert.True(servers[1].LastPing > 0);
            Assert.Equal(0, servers[2].LastPing);
            // The ping's own connection is still in _first's backlog. Reading 0 bytes shows that
            // the pinger closed it.
            using var connection = _first.AcceptTcpClient();
            connection.ReceiveTimeout = 5000;
            Assert.Equal(0, connection.GetStream().Read(new byte[1], 0, 1));
        }

        [Fact]
        public void Start_WithoutGoodPing_CallsBackWithLowestPing()
        {
            var servers = new[] { Server("127.0.0.1", _first), Server("127.0.0.4", _second) };

            // With PingGood at 0, no server counts as good early, so every server is pinged and
            // the lowest ping wins.
            var chosen = Choose(0, servers);

            Assert.All(servers, s => Assert.True(s.LastPing > 0));
            Assert.Equal(servers.OrderBy(s => s.LastPing).First().AddressTcp, chosen);
        }

        [Fact]
        public void Start_NoServerListening_CallsBackWithNull()
        {
            Assert.Null(Choose(1000, Server(RefusingAddress, _first)));
        }

        private static TcpListener Listen(string address)
        {
            // Port 0 lets the system pick a free port, which Server reads back.
            var listener = new TcpListener(IPAddress.Parse(address), 0);
            listener.Start();
            return listener;
        }

        private static ServerDataConnection Server(string address, TcpListener listener)
        {
            return new ServerDataConnection { AddressTcp = address, PortTcp = ((IPEndPoint)listener.LocalEndpoint).Port };
        }

        /// <summary>
        /// Runs one ServerPinger pass and waits up to 30 seconds for its callback, then returns the
        /// chosen address or null.
        /// </summary>
        private static string Choose(int pingGood, params ServerDataConnection[] servers)
        {
            Cfg.PingGood = pingGood;
            Cfg.AvailableConnections[UrlType.Game] = servers.ToList();
            var chosen = new TaskCompletionSource<string>();
            new ServerPinger().Start(UrlType.Game, chosen.SetResult);
            Assert.True(chosen.Task.Wait(TimeSpan.FromSeconds(30)));
            return chosen.Task.Result;
        }
    }
}
