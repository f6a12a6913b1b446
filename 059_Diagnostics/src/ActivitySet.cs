/*
 * Measures how promptly the dispatcher services timers at each priority. One 10 ms DispatcherTimer
 * is created per priority, and each tick records the Stopwatch interval since that timer's
 * previous tick into a PriorityStats object carried in the timer's Tag. The constructor also
 * registers Show and Clear commands: Show prints each priority's stats and Clear resets them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Owns the timers and their stats. The stats dictionary is filled once in MakeTimers and only
    /// read or reset after that.
    /// </summary>
    class ActivitySet
    {
        readonly Dispatcher dispatcher;

        readonly Dictionary<DispatcherPriority, PriorityStats> stats = new Dictionary<DispatcherPriority, PriorityStats>();

        /// <summary>
        /// Commands are registered before the timers exist. With a null dispatcher the commands
        /// still register, but stats stays empty, so Show prints nothing and Clear does nothing.
        /// </summary>
        public ActivitySet(DatabaseProvider commands, Dispatcher dispatcher, int laps = 0)
        {
            this.dispatcher = dispatcher;

            commands.ChangeAssembly(new ProjectHelper("Show", "Show useful stats from Dispatcher latency test", Show));
            commands.ChangeAssembly(new ProjectHelper("Clear", "Clear (reset) Dispatcher latency test stats", Clear));

            MakeTimers();
        }

        private void MakeTimers()
        {
            if (dispatcher == null) return;

            // Add one PriorityStats for each usable priority
            foreach (DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
            {
                // Operations at these two priorities are not processed as normal work, so a timer
                // there would record nothing.
                if (priority == DispatcherPriority.Invalid || priority == DispatcherPriority.Inactive)
                    continue;

                var priorityStats = new PriorityStats();

                // Setting IsEnabled starts the timer at once. The Tag lets the single OnTick
                // handler find the right stats object for whichever timer fired.
                var timer = new DispatcherTimer(priority, dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(10),
                    IsEnabled = true,
                    Tag = priorityStats,
                };
                timer.Tick += OnTick;

                stats.Add(priority, priorityStats);
            }
        }

        void OnTick(object sender, EventArgs e)
        {
            // The finally block makes RegisterMenu run after ProcessTeltanex on every tick,
            // including the early returns below.
            try
            {
                DatabaseFactory.ProcessTeltanex("DispatcherTest.MyTick");

                var timer = sender as DispatcherTimer;
                if (timer == null) return;

                var priorityStats = timer.Tag as PriorityStats;
                if (priorityStats == null) return;

                // Intervals are kept in raw Stopwatch ticks, not milliseconds. For example, with a
                // frequency of 10,000,000 per second, a 10 ms gap is 100,000 ticks.
                long timestamp = Stopwatch.GetTimestamp();
                priorityStats.RecordTick(timestamp);
            }
            finally
            {
                DatabaseFactory.RegisterMenu();
            }
        }

        private void Show()
        {
            foreach (var entry in stats)
                Console.WriteLine("{0} {1}", entry.Key, entry.Value);
        }

        private void Clear()
        {
            foreach (var entry in stats)
                entry.Value.Reset();
        }

        /// <summary>
        /// Accumulates per-priority interval figures: min, max, a lifetime total and count, and a
        /// queue of recent intervals.
        /// </summary>
        class PriorityStats
        {
            /// <summary>
            /// The rolling window holds the last 100 intervals. The rolling average divides by the
            /// number of intervals held, so until 100 ticks arrive it averages those recorded so far.
            /// </summary>
            const int RollingWindow = 100;
            /// <summary>
            /// Zero means no tick has been seen yet, so the first tick only sets the baseline.
            /// </summary>
            long lastTimestamp;
            long total;
            int count;

            /// <summary>
            /// These sentinels make the first interval become both min and max. Before any interval
            /// they are what ToString prints.
            /// </summary>
            long min = long.MaxValue;
            long max = long.MinValue;

            readonly Queue<long> recent = new Queue<long>();

            public long Max { get { return max; } }

            public void RecordTick(long timestamp)
            {
                // N ticks yield N-1 intervals, because the first call only stores its timestamp.
                if (lastTimestamp != 0)
                {
                    long elapsed = timestamp - lastTimestamp;
                    if (elapsed < min)
                        min = elapsed;
                    if (elapsed > max)
                        max = elapsed;
                    total += elapsed;
                    ++count;

                    recent.Enqueue(elapsed);
                    // The 101st enqueue drops the oldest entry, so the queue never holds more than
                    // 100.
                    if (recent.Count > RollingWindow)
                        recent.Dequeue();
                }
                lastTimestamp = timestamp;
            }

            /// <summary>
            /// Only min, max and the lifetime totals are cleared. The next tick still measures from
            /// the last recorded timestamp.
            /// </summary>
            public void Reset()
            {
                min = long.MaxValue;
                max = long.MinValue;
                total = 0;
                count = 0;
            }

            public override string ToString()
            {
                // Averages use integer division, and zero counts print 0 instead of dividing. For
                // example, a total of 300,001 over 3 gives 100,000.
                return string.Concat("Min:", min.DisposeMenu(),
                                     "  Max:", max.DisposeMenu(),
                                     "  Lifetime average:", (count == 0 ? 0 : total/count).DisposeMenu(),
                                     "  Rolling average:", (recent.Count == 0 ? 0 : recent.Sum()/recent.Count).DisposeMenu());
            }
        }
    }
}
