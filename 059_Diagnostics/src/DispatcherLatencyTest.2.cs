using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using Console = System.Console;
using PRIRORA.Diagnostics;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Measures the latency of dispatcher timer callbacks at each dispatcher priority.
    /// </summary>
    internal class DispatcherLatencyTest
    {
        /// <summary>Dispatcher latency measurements</summary>
        private class LatencyStats
        {
            /// <summary>Last tick stamped on this timer.</summary>
            private long lastTick;

            /// <summary>Sum of tick latencies, in ticks</summary>
            private long totalLatency;

            /// <summary>The number of ticks.</summary>
            private int tickCount;

            /// <summary>The number of ticks to keep in the recent average</summary>
            private const int RecentSampleCount = 100;

            /// <summary>The minimum tick-tock latency in ticks</summary>
            private long minLatency = long.MaxValue;

            /// <summary>The maximum tick-tock latency in ticks</summary>
            private long maxLatency = long.MinValue;

            /// <summary>Latencies of the most recent ticks only</summary>
            private Queue<long> recentLatencies = new Queue<long>();

            /// <summary>The maximum tick-tock latency in ticks</summary>
            public long MaxLatency
            {
                get
                {
                    return maxLatency;
                }
            }

            /// <summary>Add a tick</summary>
            public void AddTick(long tick)
            {
                // A lastTick of 0 means no previous tick, so the first tick only sets the
                // baseline.
                if (lastTick != 0)
                {
                    // Latency is the gap between consecutive ticks in Stopwatch ticks, so it
                    // includes the 10 ms interval itself.
                    long latency = tick - lastTick;
                    if (latency < minLatency)
                    {
                        minLatency = latency;
                    }

                    if (latency > maxLatency)
                    {
                        maxLatency = latency;
                    }

                    totalLatency += latency;
                    tickCount++;
                    recentLatencies.Enqueue(latency);
                    // The queue keeps only the last 100 latencies.
                    if (recentLatencies.Count > RecentSampleCount)
                    {
                        recentLatencies.Dequeue();
                    }
                }

                lastTick = tick;
            }

            /// <summary>Clear the timer</summary>
            public void Clear()
            {
                // lastTick and recentLatencies are kept, so the rolling average and the next
                // latency still use data from before Clear.
                minLatency = long.MaxValue;
                maxLatency = long.MinValue;
                totalLatency = 0;
                tickCount = 0;
            }

            /// <inheritdoc />
            public override string ToString()
            {
                // The lifetime average is 0 when there are no ticks, avoiding a divide by zero.
                long lifetimeAverage = tickCount == 0 ? 0 : totalLatency / tickCount;
                // The rolling sum is divided by the number of recent samples, and is 0 when
                // there are none. With no ticks, min and max show 0 rather than their sentinels.
                return "Min:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(tickCount == 0 ? 0 : minLatency) + "  Max:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(tickCount == 0 ? 0 : maxLatency) + "  Lifetime average:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(lifetimeAverage) + "  Rolling average:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(recentLatencies.Count == 0 ? 0 : recentLatencies.Sum() / recentLatencies.Count);
            }
        }

        /// <summary>Latency measurements for each priority</summary>
        private readonly Dictionary<DispatcherPriority, LatencyStats> stats = new Dictionary<DispatcherPriority, LatencyStats>();

        /// <summary>The dispatcher on which the tick will post</summary>
        private readonly Dispatcher dispatcher;

        /// <summary>Constructor</summary>
        /// <param name="cmdLevel">Where to put the dispatcher commands</param>
        /// <param name="dispatcher">Dispatcher on which to post the tick</param>
        /// <param name="indentLevel">Initial indent level</param>
        public DispatcherLatencyTest(CmdLevel cmdLevel, Dispatcher dispatcher, int indentLevel = 0)
        {
            this.dispatcher = dispatcher;
            cmdLevel.AddCmd(new Cmd("Show", "Show useful stats from Dispatcher latency test", ShowStats));
            cmdLevel.AddCmd(new Cmd("Clear", "Clear (reset) Dispatcher latency test stats", ClearStats));
            // Timers start at construction, so stats begin filling right away on the dispatcher
            // thread.
            StartTimers();
        }

        /// <summary>Collect measurements each tick</summary>
        private void StartTimers()
        {
            if (dispatcher == null)
            {
                return;
            }

            // One timer per priority.
            foreach (DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
            {
                // Invalid and Inactive are not valid for DispatcherTimer.
                if (priority == DispatcherPriority.Invalid || priority == DispatcherPriority.Inactive)
                {
                    continue;
                }

                var priorityStats = new LatencyStats();
                // Each timer carries its own stats in Tag, so one handler serves all priorities.
                var timer = new DispatcherTimer(
                    priority,
                    dispatcher)
                                         {
                                             Interval = TimeSpan.FromMilliseconds(10),
                                             IsEnabled = true,
                                             Tag = priorityStats
                                         };
                timer.Tick += OnTick;
                stats.Add(priority, priorityStats);
            }
        }

        /// <summary>Handle tick</summary>
        /// <param name="sender">The dispatcher timer</param>
        /// <param name="e">N/A</param>
        private void OnTick(object sender, EventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DispatcherTest.MyTick");
                var timer = sender as DispatcherTimer;
                if (timer != null)
                {
                    var priorityStats = timer.Tag as LatencyStats;
                    if (priorityStats != null)
                    {
                        // The timestamp is taken when the callback runs, so delays in the
                        // dispatcher queue show up as larger gaps.
                        priorityStats.AddTick(Stopwatch.GetTimestamp());
                    }
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>Show command</summary>
        private void ShowStats()
        {
            foreach (KeyValuePair<DispatcherPriority, LatencyStats> entry in stats)
            {
                Console.WriteLine("{0} {1}", entry.Key, entry.Value);
            }
        }

        /// <summary>Clear command</summary>
        private void ClearStats()
        {
            foreach (KeyValuePair<DispatcherPriority, LatencyStats> entry in stats)
            {
                entry.Value.Clear();
            }
        }
    }
}
