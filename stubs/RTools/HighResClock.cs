// Stand-in for the outside RTools library's HighResClock, which no package registry serves.
// Only the member this program reads is here: Now, a DateTime of high resolution.
using System;
using System.Diagnostics;

namespace RTools.Util
{
    /// <summary>
    /// Replacement for RTools.Util.HighResClock: the start time plus a Stopwatch's elapsed ticks,
    /// so that readings close together keep their order and spacing.
    /// </summary>
    public static class HighResClock
    {
        private static readonly DateTime start = DateTime.Now;
        private static readonly Stopwatch watch = Stopwatch.StartNew();

        /// <summary>
        /// The current local time with the stopwatch's resolution.
        /// </summary>
        public static DateTime Now
        {
            get { return start.AddTicks(watch.Elapsed.Ticks); }
        }
    }
}
