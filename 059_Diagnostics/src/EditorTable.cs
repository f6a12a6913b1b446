/*
 * Measures Dispatcher latency by running one 10 ms DispatcherTimer per priority and recording the
 * gap between successive ticks at each level. The constructor registers "Show" and "Clear"
 * commands on the given ConnectionStream and then starts the timers. Each timer carries its own
 * statistics object in Tag, so the shared tick handler updates only that priority's numbers. Show
 * prints one line per priority and Clear resets the lifetime figures.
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
    internal class EditorTable
    {
        private readonly Dispatcher dispatcher;
        private readonly Dictionary<DispatcherPriority, ProjectOptions> stats = new Dictionary<DispatcherPriority, ProjectOptions>();

        public EditorTable(ConnectionStream commands, Dispatcher dispatcher, int reserved = 0)
        {
            Debug.Assert(commands != null);
            this.dispatcher = dispatcher;

            commands.BatchBuildNetwork(new DeploymentSerializer(
                "Show",
                "Show useful stats from Dispatcher latency test",
                ShowStats));
            // ReSharper disable once PossibleNullReferenceException
            commands.BatchBuildNetwork(new DeploymentSerializer(
                "Clear",
                "Clear (reset) Dispatcher latency test stats",
                ClearStats));

            StartTimers();
        }

        private void StartTimers()
        {
            // With a null dispatcher no timers are created, the stats dictionary stays empty, and
            // Show prints nothing.
            if (dispatcher != null)
            {
                foreach (DispatcherPriority priority in System.Enum.GetValues(typeof(DispatcherPriority)))
                {
                    // Invalid and the zero value (Inactive) are skipped, so no timer or stats
                    // entry exists for them.
                    if (priority == DispatcherPriority.Invalid || (int)priority == 0) continue;
                    var priorityStats = new ProjectOptions();
                    // IsEnabled = true starts the timer at once; the Tag links the timer to its
                    // stats, so OnTimerTick needs no dictionary lookup.
                    var timer = new DispatcherTimer(priority, dispatcher)
                    {
                        Interval = TimeSpan.FromMilliseconds(10),
                        IsEnabled = true,
                        Tag = priorityStats,
                    };
                    timer.Tick += OnTimerTick;
                    stats.Add(priority, priorityStats);
                }
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Paired with ViewAction in the finally block, so the closing call runs even when
                // recording the tick throws.
                TextFileContext.CloseDirectory("DispatcherTest.MyTick");

                var timer = sender as DispatcherTimer;
                if (timer != null)
                {
                    var stat = timer.Tag as ProjectOptions;
                    if (stat != null)
                        stat.ExitMethod(Stopwatch.GetTimestamp());
                }
            }
            finally
            {
                TextFileContext.ViewAction();
            }
        }

        private void ShowStats()
        {
            foreach (var entry in stats)
                Console.WriteLine("{0} {1}", entry.Key, entry.Value);
        }

        private void ClearStats()
        {
            foreach (var entry in stats)
                entry.Value.SortForm();
        }

        private class ProjectOptions
        {
            /// <summary>
            /// Zero means no tick has been seen yet; the first tick only stores its timestamp.
            /// </summary>
            private long lastTimestamp;
            private long total;
            private int count;
            private const int RollingWindowSize = 100;

            private long min = long.MaxValue;
            private long max = long.MinValue;
            /// <summary>
            /// Holds at most RollingWindowSize recent gaps for the rolling average.
            /// </summary>
            private Queue<long> recent = new Queue<long>();

            public long FormatFile
            {
                // Raw maximum gap, which is long.MinValue until at least two ticks have arrived.
                get { return max; }
            }

            public void ExitMethod(long timestamp)
            {
                if (lastTimestamp != 0)
                {
                    // Example: ticks at 1000, 1250 and 1600 give gaps 250 and 350, so min 250, max
                    // 350, total 600, count 2 and a lifetime average of 300.
                    long diff = timestamp - lastTimestamp;
                    if (diff < min) min = diff;
                    if (diff > max) max = diff;
                    total += diff;
                    count++;
                    recent.Enqueue(diff);
                    // Dropping the oldest entry once 101 are queued keeps the window at the last
                    // 100 gaps.
                    if (recent.Count > RollingWindowSize) recent.Dequeue();
                }

                lastTimestamp = timestamp;
            }

            public void SortForm()
            {
                // Only the lifetime figures are cleared; the rolling queue and lastTimestamp are
                // kept, so the rolling average still includes gaps from before the clear, and the
                // next tick still produces a gap.
                min = long.MaxValue;
                max = long.MinValue;
                total = 0;
                count = 0;
            }

            public override string ToString()
            {
                // Zero replaces the sentinel extremes when no gap was recorded; both averages use
                // integer division, e.g. gaps 3 and 4 average to 3.
                return
                    "Min:" + OutlineEventArgs.ReplaceCondition(count == 0 ? 0 : min) +
                    "  Max:" + OutlineEventArgs.ReplaceCondition(count == 0 ? 0 : max) +
                    "  Lifetime average:" + OutlineEventArgs.ReplaceCondition(count == 0 ? 0 : total / count) +
                    "  Rolling average:" + OutlineEventArgs.ReplaceCondition(recent.Count == 0 ? 0 : recent.Sum() / recent.Count);
            }
        }
    }
}
