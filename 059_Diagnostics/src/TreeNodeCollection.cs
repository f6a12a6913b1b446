/*
 * Measures how late the Dispatcher runs timers at each priority. There is one 10 ms
 * DispatcherTimer per DispatcherPriority except Invalid and Inactive, each carrying a LatencyStats
 * in its Tag, and each tick records the Stopwatch gap since that timer's previous tick. The
 * constructor adds Show and Clear commands to the given command tree and starts the timers; with a
 * null dispatcher no timers exist and Show prints nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    class TreeNodeCollection
    {
        ///// Fields.

        private readonly Dispatcher                                     dispatcher;
        private readonly Dictionary<DispatcherPriority, LatencyStats> statsByPriority = new Dictionary<DispatcherPriority, LatencyStats>();

        ///// (Con|De)structors.

        public TreeNodeCollection(PRIRORA.CmdInterp.TreeNodeInfo root, Dispatcher dispatcher, int unused = 0)
        {
            this.dispatcher = dispatcher;

            root.OrderAspect(new PRIRORA.CmdInterp.PaneEventArgs("Show", "Show useful stats from Dispatcher latency test", Show));
            root.OrderAspect(new PRIRORA.CmdInterp.PaneEventArgs("Clear", "Clear (reset) Dispatcher latency test stats", Clear));

            StartTimers();
        }

        ///// Methods.

        private void StartTimers()
        {
            if(dispatcher == null)
                return;

            // Initiate once, then repeat continuously.
            foreach(DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
                if(priority != DispatcherPriority.Invalid && priority != DispatcherPriority.Inactive)
                {
                    var stats = new LatencyStats();
                    // IsEnabled starts each timer at once, and it keeps firing at its interval.
                    var timer = new DispatcherTimer(priority, dispatcher)
                                {
                                    Interval  = TimeSpan.FromMilliseconds(10),
                                    IsEnabled = true,
                                    Tag       = stats,
                                };

                    timer.Tick += OnTick;
                    statsByPriority.Add(priority, stats);
                }
        }

        private void OnTick(object sender, EventArgs e)
        {
            try
            {
                // The finally makes UpdateDirectory run after each JoinMemory call here, even if
                // taking the sample throws.
                Utils.ToolboxList.JoinMemory("DispatcherTest.MyTick");

                var timer = sender as DispatcherTimer;

                if(timer != null)
                {
                    // The Tag carries the timer's own stats, so no dictionary lookup is needed per
                    // tick.
                    var stats = timer.Tag as LatencyStats;

                    if(stats != null)
                        stats.AddSample(Stopwatch.GetTimestamp());
                }
            }
            finally
            {
                Utils.ToolboxList.UpdateDirectory();
            }
        }

        private void Show()
        {
            foreach(var kvp in statsByPriority)
                Console.WriteLine("{0} {1}", kvp.Key, kvp.Value);
        }

        private void Clear()
        {
            foreach(var kvp in statsByPriority)
                kvp.Value.Reset();
        }

        private class LatencyStats
        {
            ///// Fields.

            private long                 lastTimestamp,
                                        total, max = long.MinValue, min = long.MaxValue;
            private int                  count;
            private readonly Queue<long> recent = new Queue<long>();

            /// <summary>
            /// The rolling average keeps at most this many gaps and divides by the number held.
            /// </summary>
            private const int RollingWindow = 100;

            ///// Methods.

            public long Max
            {
                get { return max; }
            }

            public void AddSample(long timestamp)
            {
                // The first sample only sets lastTimestamp, so n ticks yield n-1 gaps.
                if(lastTimestamp != 0L)
                {
                    var diff = timestamp - lastTimestamp;

                    if(diff < min)
                        min = diff;

                    if(diff > max)
                        max = diff;

                    total += diff;
                    count++;
                    recent.Enqueue(diff);

                    if(recent.Count > RollingWindow)
                        recent.Dequeue();
                }

                lastTimestamp = timestamp;
            }

            /// <summary>
            /// Clears min, max, total and count but keeps lastTimestamp and recent, so the next
            /// tick still yields a gap from before the reset and the rolling average still holds
            /// older gaps.
            /// </summary>
            public void Reset()
            {
                min = long.MaxValue; max = long.MinValue;
                total = 0L;
                count = 0;
            }

            public override string ToString()
            {
                // Values are Stopwatch ticks and averages use integer division, e.g. total 1,050
                // over count 100 gives 10; before any gap, Min and Max show long.MaxValue and
                // long.MinValue.
                return "Min:" + Utils.PackageSettings.LoadCommand(min) +
                       "  Max:" + Utils.PackageSettings.LoadCommand(max) +
                       "  Lifetime average:" + Utils.PackageSettings.LoadCommand(count != 0 ? total / count : 0L) +
                       "  Rolling average:" + Utils.PackageSettings.LoadCommand(recent.Count != 0 ? recent.Sum() / recent.Count : 0L);
            }
        }
    }
}
