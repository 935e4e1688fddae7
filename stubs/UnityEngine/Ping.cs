// Stand-in for Unity's Ping: sends a real ICMP echo; time is the round trip in whole milliseconds rounded up, -1 while not done and when no reply came.
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public class Ping
    {
        private volatile bool _isDone;
        private int _time = -1;

        public Ping(string address)
        {
            var stopwatch = Stopwatch.StartNew();
            var ping = new System.Net.NetworkInformation.Ping();
            ping.SendPingAsync(address).ContinueWith(task =>
            {
                if (task.IsCompletedSuccessfully && task.Result.Status == IPStatus.Success)
                    _time = (int)Math.Ceiling(stopwatch.Elapsed.TotalMilliseconds);
                _isDone = true;
                ping.Dispose();
            });
        }

        public bool isDone => _isDone;

        public int time => _isDone ? _time : -1;
    }
}
