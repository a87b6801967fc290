/*
 * Measures marked sections of code: BeginMark and EndMark bracket a section named by a bar (a
 * thread or subsystem) and a marker name, and every finished section adds its length to that
 * marker's log: count, last, shortest, longest, total and a running average, in milliseconds.
 * ResetLog clears every log. It only keeps the numbers (nothing is drawn), and one lock makes it
 * safe to call from the game's worker thread and the game thread at once.
 */
namespace DebugTools
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.Xna.Framework;

    public sealed class TimeRuler
    {
        /// <summary>
        /// Timing of one marker on one bar.
        /// </summary>
        sealed class MarkerLog
        {
            public Color Color;
            /// <summary>Stopwatch ticks at BeginMark, or -1 when no section is open.</summary>
            public long BeginTicks = -1;
            public int Count;
            public double LastMs;
            public double MinMs = double.MaxValue;
            public double MaxMs;
            public double TotalMs;
            public double AverageMs;
        }

        readonly object sync = new object();
        readonly Stopwatch stopwatch = Stopwatch.StartNew();
        readonly Dictionary<int, Dictionary<string, MarkerLog>> bars = new Dictionary<int, Dictionary<string, MarkerLog>>();

        internal TimeRuler()
        {
        }

        MarkerLog GetLog(int barIndex, string markerName)
        {
            Dictionary<string, MarkerLog> bar;
            if (!bars.TryGetValue(barIndex, out bar))
            {
                bar = new Dictionary<string, MarkerLog>();
                bars.Add(barIndex, bar);
            }
            MarkerLog log;
            if (!bar.TryGetValue(markerName, out log))
            {
                log = new MarkerLog();
                bar.Add(markerName, log);
            }
            return log;
        }

        /// <summary>
        /// Starts timing a section; a second BeginMark before EndMark restarts it.
        /// </summary>
        public void BeginMark(int barIndex, string markerName, Color color)
        {
            long now = stopwatch.ElapsedTicks;
            lock (sync)
            {
                MarkerLog log = GetLog(barIndex, markerName ?? string.Empty);
                log.Color = color;
                log.BeginTicks = now;
            }
        }

        /// <summary>
        /// Ends timing a section and logs its length; without a matching BeginMark it does nothing.
        /// </summary>
        public void EndMark(int barIndex, string markerName)
        {
            long now = stopwatch.ElapsedTicks;
            lock (sync)
            {
                Dictionary<string, MarkerLog> bar;
                MarkerLog log;
                if (!bars.TryGetValue(barIndex, out bar) || !bar.TryGetValue(markerName ?? string.Empty, out log) || log.BeginTicks < 0)
                    return;

                double ms = (now - log.BeginTicks) * 1000.0 / Stopwatch.Frequency;
                log.BeginTicks = -1;
                log.Count++;
                log.LastMs = ms;
                if (ms < log.MinMs)
                    log.MinMs = ms;
                if (ms > log.MaxMs)
                    log.MaxMs = ms;
                log.TotalMs += ms;
                // Running average that follows the recent frames (first sample taken as is).
                log.AverageMs = log.Count == 1 ? ms : log.AverageMs * 0.95 + ms * 0.05;
            }
        }

        /// <summary>
        /// Forgets every logged section and every open mark.
        /// </summary>
        public void ResetLog()
        {
            lock (sync)
            {
                bars.Clear();
            }
        }
    }
}
