/*
 * Chooses a game server for one URL type by testing the configured connections one after another.
 * Start deduplicates the connections by resolved IP. Each server then gets a background TCP
 * connect and, if that succeeds, three Unity pings whose average is stored as its ping. The first
 * server averaging above zero and below Cfg.PingGood is reported at once; otherwise
 * SetGoodPingServer reports the configured connection with the lowest nonzero LastPing, or null.
 * Disconnect tears down the client and all subscriptions before the finish callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using log4net;
using ZalmeNo;
using ZalmeNo.Base;
using ZalmeNo.Internal;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;
using UnityEngine;
using Ping = UnityEngine.Ping;
using Time = UnityEngine.Time;
using ILog = log4net.ILog;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// Ping holds the averaged round trip in milliseconds; 0 means the server failed or was not
    /// measured.
    /// </summary>
    public class ServerAddressData
    {
        public string Address { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public long Ping { get; set; }

        public override string ToString()
        {
            return $"{nameof(Address)}: {Address}, {nameof(Ip)}: {Ip}, {nameof(Port)}: {Port}, {nameof(Ping)}: {Ping}";
        }
    }
    public class ServerPinger
    {
        private ILog _log = LogManager.GetLogger("PING_CHECKER");
        private Action<string> _finish;
        private GameTcpClient _client;
        private UrlType _urlType;
        private IpResolveGetter _ipResolveGetter;
        private IDisposable _flusher;
        private IDisposable _tcpConnector;
        private IDisposable _pinger;

        /// <summary>
        /// Deduplicated list that CheckServerOrSelect walks by index; its entries receive the
        /// measured pings.
        /// </summary>
        private List<ServerAddressData> _checkingConnection;

        public void Start(UrlType urlType, Action<string> finish)
        {
            _finish = finish;
            _urlType = urlType;
            _ipResolveGetter = new IpResolveGetter();
            _checkingConnection = _ipResolveGetter.SelectIps(Cfg.AvailableConnections[_urlType]);

            _log.Info($"Start Ping checking...\n" + string.Join("\n", _checkingConnection.Select(s => s.Address + "[" + s.Ip + "]")));
            
            CheckServerOrSelect(-1);

            // The client is flushed every 100 ms while checks run, until Disconnect disposes the
            // timer.
            _flusher = Observable.Interval(TimeSpan.FromMilliseconds(100)).Subscribe(_ =>
            {
                _client?.Flush();
            });

        }

        public void Dispose()
        {
            Disconnect();
        }

        private void CheckServerOrSelect(int addressCheckIndex)
        {
            // Index -1 starts the walk without a check. With PingGood 100, a first server at 150
            // ms moves the walk on, and a second at 40 ms ends the search with its address. A ping
            // of 0 is never accepted early.
            if (addressCheckIndex >= 0 && _checkingConnection[addressCheckIndex].Ping > 0 && _checkingConnection[addressCheckIndex].Ping < Cfg.PingGood)
            {
                Disconnect();
                _finish?.Invoke(_checkingConnection[addressCheckIndex].Address);
                return;
            }

            addressCheckIndex++;
            if (addressCheckIndex < _checkingConnection.Count)
            {
                CheckServer(_checkingConnection[addressCheckIndex], addressCheckIndex, CheckServerOrSelect, true);
                return;
            }

            SetGoodPingServer();
        }
        
        
        private void CheckServer(ServerAddressData connect, int index, Action<int> callback, bool fastPing)
        {
            _log.Debug($"Pinging [{connect.Address}:{connect.Port}]...");

            // The connect runs on a thread-pool thread. Any previous client is dropped, a new one
            // connects, and the thread then blocks for one second before checking Connected. The
            // whole step fails after five seconds.
            _tcpConnector = Observable.Start(() =>
            {
                try
                {
                    _client?.Disconnect();
                    _client = new GameTcpClient();
                    _client.Init(new TcpConfig()
                    {
                        Host = connect.Address,
                        Port = connect.Port
                    });
                    _client.CreateClient();
                    _client.Connect();
                    Observable.Timer(TimeSpan.FromMilliseconds(1000)).Wait();

                    if(!_client.Connected)
                        throw new TimeoutException("Not Connected");
                }
                catch (Exception e)
                {
                    _log.Error($"client start error {e}");
                    throw;
                }
            })
                .Timeout(TimeSpan.FromMilliseconds(5000))
                .ObserveOnMainThread()
                .Subscribe(res =>
                {
                    // Only with fastPing does a successful connect go on to ping and advance to
                    // the next server.
                    if (fastPing)
                        GetFastPingAction(connect, index, callback);
                }, error =>
                {
                    // A failed connect records ping 0 and continues with the next index.
                    _client.Disconnect();
                    _log.Error($"Ping error [{connect.Address}:{connect.Port}], {error}");
                    SetPing(connect, 0);
                    callback?.Invoke(index);
                });
        }
        /// <summary>
        /// Shared accumulator passed through the three pings of one server.
        /// </summary>
        private class PingResult
        {
            public float SumPing { get; set; }
            public int CountSuccess { get; set; }

            public override string ToString()
            {
                return $"{nameof(SumPing)}: {SumPing}, {nameof(CountSuccess)}: {CountSuccess}";
            }
        }
        
        private void GetFastPingAction(ServerAddressData connect, int index, Action<int> callback)
        {
            // Three pings run in sequence on one PingResult, and the average is truncated: 40 ms,
            // a timed-out attempt and 50 ms give 90 / 2 = 45. No successes give 0, and an error
            // advances without changing the stored ping.
            _pinger = FastPing(connect, new PingResult())
                .ContinueWith(res => FastPing(connect, res))
                .ContinueWith(res => FastPing(connect, res))
                .ObserveOnMainThread()
                .Subscribe(res =>
                {
                    if (res.CountSuccess < 1)
                    {
                        SetPing(connect, 0);
                    }
                    else
                    {
                        SetPing(connect, (int)(res.SumPing / res.CountSuccess));
                    }

                    callback?.Invoke(index);
                }, err =>
                {
                    callback?.Invoke(index);
                });
        }
        
        private IObservable<PingResult> FastPing(ServerAddressData address, PingResult pingResult, float timeout = 5f)
        {
                _log.Info($"Start ping [{address.Address}][{address.Ip}]");
               return  Observable.Create<PingResult>(observer =>
                {
                    // The ping targets Ip, which is the hostname itself when DNS resolution
                    // returned nothing.
                    Ping ping = new Ping(address.Ip);
                    var startTime = Time.time;
                    // Polled each frame, and disposing the subscription stops polling. A result is
                    // added only when the time is positive. After timeout seconds of game time the
                    // result is emitted unchanged, so one server can take about 15 seconds.
                    return Observable.EveryUpdate().Subscribe(_ =>
                    {
                        if (ping.isDone)
                        {
                            _log.Info($"Ping result [{address.Address}][{address.Ip}] = {ping.time}");
                            if (ping.time > 0)
                            {
                                pingResult.SumPing += ping.time;
                                pingResult.CountSuccess++;
                            }
                            observer.OnNext(pingResult);
                            observer.OnCompleted();
                        }
                        else
                        {
                            if (Time.time - startTime > timeout)
                            {
                                observer.OnNext(pingResult);
                                observer.OnCompleted();
                            }
                        }
                    });
                });
        }

        private PClientRequest GetPingRequest()
        {
            return new PClientRequest
            {
                Trx = ByteString.CopyFrom(Guid.NewGuid().ToByteArray()),
                Token = GameClient.Instance.Token,
                Ping = new PPing()
                {
                    Time = (ulong)DateTime.Now.ToFileTime()
                }
            };
        }

        private void SetGoodPingServer()
        {
            string appointedAddress = null;
            // Ranks the full configured list by LastPing, not only the checked subset: LastPing
            // values 0, 80 and 35 pick the 35 ms server, and all zeros give null.
            if (Cfg.AvailableConnections[_urlType].Any(s => s.LastPing > 0))
            {
                var serverDomain =
                    Cfg.AvailableConnections[_urlType].Where(s => s.LastPing != 0).OrderBy(s => s.LastPing).First();
                appointedAddress = serverDomain.AddressTcp;

                _log.Info($"Ping Complete, Best ping [{serverDomain.AddressTcp} [{serverDomain.LastPing}ms] [{serverDomain}]");
            }
            else
            {
                _log.Info($"Ping Complete");
                _log.Debug($"All servers ping = 0");
            }
            Disconnect();
            _finish?.Invoke(appointedAddress);
        }
        
        private void Disconnect()
        {
            // The receive handler is detached before disconnecting, and the null checks let
            // Disconnect run again, as when Dispose follows a finish.
            if(_client!=null)
                _client.OnReceiveEvent = null;
            _client?.Disconnect();
            _client = null;
            _flusher?.Dispose();
            _tcpConnector?.Dispose();
            _pinger?.Dispose();
        }

        private void SetPing(ServerAddressData data, long ping)
        {
            _log.Info($"{data.Address} ping={ping}");
            data.Ping = ping;
            // The configured entry is matched by hostname so that SetGoodPingServer can rank it
            // later.
            var server = Cfg.AvailableConnections[_urlType].FirstOrDefault(c => c.AddressTcp == data.Address);
            if (server != null)
                server.LastPing = ping;
            else
                _log.Error($"Error set ping to " + data.Address);
        }
    }
}
