// Stand-in for Unity's Time: time is the seconds since start.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch _sinceStart = Stopwatch.StartNew();

        /// <summary>
        /// This advances continuously, while Unity's value stays fixed within a frame.
        /// </summary>
        public static float time => (float)_sinceStart.Elapsed.TotalSeconds;
    }
}
