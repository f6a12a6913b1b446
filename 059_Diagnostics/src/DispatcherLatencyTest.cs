/*
 * Measures how regularly a WPF Dispatcher services timers at each priority. The constructor
 * registers Show and Clear commands on the given command level and starts one 10 ms
 * DispatcherTimer per usable priority, each carrying its own LatencyStats in Tag. Every tick
 * records a Stopwatch timestamp, and LatencyStats turns consecutive timestamps into gap
 * statistics, which Show prints and Clear resets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal class DispatcherLatencyTest
    {
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// One stats object for each priority that got a timer; only StartTimers fills it, so it
        /// stays empty when no dispatcher was given.
        /// </summary>
        private readonly Dictionary<DispatcherPriority, LatencyStats> stats = new Dictionary<DispatcherPriority, LatencyStats>();

        public DispatcherLatencyTest(CmdLevel cmdLevel, Dispatcher dispatcher, int unused = 0)
        {
            this.dispatcher = dispatcher;

            cmdLevel.AddCmd(new Cmd("Show", "Show useful stats from Dispatcher latency test", ShowStats));
            cmdLevel.AddCmd(new Cmd("Clear", "Clear (reset) Dispatcher latency test stats", ClearStats));

            StartTimers();
        }

        private void StartTimers()
        {
            // With a null dispatcher no timers start, and Show prints nothing.
            if (dispatcher != null) // ie we're not running in test under a real dispatcher
            {
                // Yes we're about to fire N dispatcher timers... that's the overhead we want to measure in some cases!
                foreach (DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
                {
                    // A timer cannot be created at Invalid priority, and the dispatcher never
                    // processes Inactive work, so neither of them gets a timer.
                    if (priority != DispatcherPriority.Invalid && priority != DispatcherPriority.Inactive)
                    {
                        LatencyStats priorityStats = new LatencyStats();
                        // No field keeps the timer, because the dispatcher holds its enabled
                        // timers; the Tag is how each tick finds its stats.
                        new DispatcherTimer(priority, dispatcher)
                        {
                            Interval = TimeSpan.FromMilliseconds(10),
                            IsEnabled = true,
                            Tag = priorityStats
                        }.Tick += new EventHandler(Timer_Tick);
                        stats.Add(priority, priorityStats);
                    }
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs args)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DispatcherTest.MyTick");

                // Ticks from anything other than a DispatcherTimer with LatencyStats in its Tag
                // are ignored.
                DispatcherTimer sourceTimer = sender as DispatcherTimer;
                if (sourceTimer != null)
                {
                    if (sourceTimer.Tag is LatencyStats timerStats)
                    {
                        // Ticks run on the dispatcher's thread, so the gap between two timestamps
                        // is the 10 ms interval plus any delay before the dispatcher reached this
                        // priority.
                        timerStats.AddSample(Stopwatch.GetTimestamp());
                    }
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void ShowStats()
        {
            foreach (KeyValuePair<DispatcherPriority, LatencyStats> kvp in stats)
            {
                Console.WriteLine("{0} {1}", kvp.Key, kvp.Value);
            }
        }

        private void ClearStats()
        {
            foreach (KeyValuePair<DispatcherPriority, LatencyStats> kvp in stats)
            {
                kvp.Value.Reset();
            }
        }

        private class LatencyStats
        {
            /// <summary>
            /// A value of zero means no tick has been seen yet, so the first tick only sets the
            /// baseline.
            /// </summary>
            private long lastTimestamp;
            private long totalDelta;
            private int sampleCount;
            /// <summary>
            /// How many of the most recent gaps are kept for the rolling average.
            /// </summary>
            private const int RollingWindowSize = 100;

            /// <summary>
            /// Sentinels that the first real gap replaces.
            /// </summary>
            private long minDelta = long.MaxValue;
            private long maxDelta = long.MinValue;
            private Queue<long> recentDeltas = new Queue<long>();

            public long Max
            {
                get
                {
                    return maxDelta;
                }
            }

            public void AddSample(long timestamp)
            {
                // For example, ticks at 1000, 1500 and 2100 give gaps of 500 and 600, so Min is
                // 500, Max 600 and the lifetime average 550, all in Stopwatch ticks until
                // converted for display.
                if (0 != lastTimestamp)
                {
                    long delta = timestamp - lastTimestamp;

                    if (delta < minDelta)
                    {
                        minDelta = delta;
                    }

                    if (delta > maxDelta)
                    {
                        maxDelta = delta;
                    }

                    totalDelta += delta;

                    ++sampleCount;

                    recentDeltas.Enqueue(delta);
                    // When a 101st gap is queued the oldest one is dropped, keeping only the
                    // latest 100.
                    if (recentDeltas.Count > RollingWindowSize)
                    {
                        recentDeltas.Dequeue();
                    }
                }

                lastTimestamp = timestamp;
            }

            /// <summary>
            /// lastTimestamp and the rolling queue are left unchanged, so the next tick still
            /// yields a gap and the rolling average spans the reset.
            /// </summary>
            public void Reset()
            {
                minDelta = long.MaxValue;
                maxDelta = long.MinValue;
                totalDelta = 0;
                sampleCount = 0;
            }

            public override string ToString()
            {
                // With no gap recorded since a reset, Min and Max show 0 rather than their sentinels.
                return "Min:" + (sampleCount == 0 ? 0 : minDelta).TimestampTicksToMilliseconds() +
                       "  Max:" + (sampleCount == 0 ? 0 : maxDelta).TimestampTicksToMilliseconds() +
                       "  Lifetime average:" + (sampleCount == 0 ? 0 : totalDelta/sampleCount).TimestampTicksToMilliseconds() +
                       "  Rolling average:" + (recentDeltas.Count == 0 ? 0 : recentDeltas.Sum()/recentDeltas.Count).TimestampTicksToMilliseconds();
            }
        }
    }
}
