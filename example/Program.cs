/*
 * Console driver for three manual checks of the client library, chosen by the first argument:
 * pinging game servers, checking MAC addresses kept in an info folder, and replaying saved JSON
 * client responses through a game module. Each command first fills the static Cfg or Settings
 * state that the library reads and then calls into it. log4net is set to basic console output
 * before any command runs.
 */
using System;
using System.IO;
using System.Linq;
using Google.Protobuf;
using log4net.Config;
using SolreTec.Common.Internal.Client;
using ZalmeNo;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            BasicConfigurator.Configure();
            // With no arguments, FirstOrDefault gives null, which falls through to the usage text.
            switch (args.FirstOrDefault())
            {
                case "ping":
                    Ping(args);
                    break;
                case "mac":
                    Mac(args[1]);
                    break;
                case "response":
                    Response(args.Skip(1).ToArray());
                    break;
                default:
                    Console.WriteLine("usage: ping <dns-server-ip> <ping-good-ms> <host:port>... | mac <info-folder> | response <response.json>...");
                    break;
            }
        }

        private static void Ping(string[] args)
        {
            Cfg.DnsServer = args[1];
            Cfg.PingGood = int.Parse(args[2]);
            // Each remaining argument is split on ':' into host and port, so "game:7001" gives
            // AddressTcp "game" and PortTcp 7001. An argument without a port makes parts[1] throw.
            Cfg.AvailableConnections[UrlType.Game] = args.Skip(3)
                .Select(address => address.Split(':'))
                .Select(parts => new ServerDataConnection { AddressTcp = parts[0], PortTcp = int.Parse(parts[1]) })
                .ToList();
            new ServerPingTest().PingStart();
            // Keeps the process alive until Enter is pressed.
            Console.ReadLine();
        }

        private static void Mac(string infoFolder)
        {
            // The checker keeps its saved file in this folder, so the folder is created and set
            // before Init.
            Directory.CreateDirectory(infoFolder);
            Cfg.PathInfoFolder = infoFolder;
            var checker = new MacAddressChecker();
            checker.Init();
            Console.WriteLine($"CheckAdapters: {checker.CheckAdapters()}");
            Console.WriteLine($"MAC addresses: {checker.GetMacAddresses().Count}");
            checker.PrintAllMacAddresses();
        }

        private static void Response(string[] files)
        {
            var responses = files.Select(file => JsonParser.Default.Parse<PClientResponse>(File.ReadAllText(file))).ToList();
            // Every distinct balance place across all files yields three event names. Places 1 and
            // 2 give P1Balance, P1Currency, OnP1WinOffset, the same three for P2, and then
            // OnGameEvent, seven names in all.
            var events = responses.SelectMany(response => response.Balances)
                .Select(balance => balance.Place)
                .Distinct()
                .SelectMany(place => new[] { $"P{place}Balance", $"P{place}Currency", $"OnP{place}WinOffset" })
                .Append("OnGameEvent");
            // All subscriptions are made before any response is handled, because EventManager only
            // calls handlers that are present when an event fires.
            foreach (var name in events)
                Settings.Model.EventManager.Subscribe(name, arg => Console.WriteLine($"{name}: {arg}"));
            var module = new ExampleGameModule();
            responses.ForEach(module.OnResponseHandler);
        }
    }
}
