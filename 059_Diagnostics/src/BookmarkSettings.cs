/*
 * Measures how promptly a Dispatcher services timers. One 10 ms DispatcherTimer is started for
 * each processable priority, and each timer carries its own BookmarkStack in Tag. Every tick
 * records the Stopwatch ticks elapsed since that timer's previous tick. The Show and Clear
 * commands registered on the menu print or reset the per-priority min, max, lifetime average and
 * rolling average. Timers are created in the constructor, so sampling begins as soon as the
 * dispatcher runs. With a null dispatcher only the commands exist and Show prints nothing.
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
    /// <summary>
    /// Creates a set of timers at different priority levels to find out how long it takes the Dispatcher to get around to processing them.
    /// </summary>
    internal class BookmarkSettings
    {
        #region Constructors
        public BookmarkSettings(MenuSite menu, Dispatcher dispatcher, int reserved = 0)
        {
            this.dispatcher = dispatcher;

            menu.UnregisterActivator(new StoreEditor("Show", "Show useful stats from Dispatcher latency test", ShowStats));
            menu.UnregisterActivator(new StoreEditor("Clear", "Clear (reset) Dispatcher latency test stats", ClearStats));

            CreateTimers();
        }
        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// Creates a timer at each priority level that fires every 10ms.
        /// We just want to see how long it takes each timer to get serviced for each priority.
        /// </summary>
        private void CreateTimers()
        {
            // Create a timer for each priority level except Invalid and Inactive.
            if (dispatcher != null)
            {
                // Enum.GetValues yields each priority once, so each dictionary key is added only
                // once.
                foreach (DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
                {
                    if (priority != DispatcherPriority.Invalid && priority != DispatcherPriority.Inactive)
                    {
                        var stats = new BookmarkStack();
                        // Tag lets the single shared OnTimerTick handler reach the right stats
                        // without a dictionary lookup. Setting IsEnabled starts the timer
                        // immediately.
                        var timer = new DispatcherTimer(priority, dispatcher)
                            {
                                Interval = TimeSpan.FromMilliseconds(10),
                                IsEnabled = true,
                                Tag = stats
                            };

                        timer.Tick += OnTimerTick;

                        statsByPriority.Add(priority, stats);
                    }
                }
            }
        }
        /// <summary>
        /// Method that handles the timer tick
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void OnTimerTick(Object sender, EventArgs e)
        {
            // The finally block makes CloseAction run after the FreeClient call even if recording
            // the tick throws.
            try
            {
                StoreCollection.FreeClient("DispatcherTest.MyTick");

                var timer = sender as DispatcherTimer;

                if (timer != null)
                {
                    BookmarkStack stats = timer.Tag as BookmarkStack;
                    if (stats != null)
                        stats.DisposeTemplate(Stopwatch.GetTimestamp());
                }
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        private void ShowStats()
        {
            // Prints one line per priority, formatted by BookmarkStack.ToString.
            foreach (KeyValuePair<DispatcherPriority, BookmarkStack> kvp in statsByPriority)
               System.Console.WriteLine("{0} {1}", kvp.Key, kvp.Value);
        }

        private void ClearStats()
        {
            foreach (KeyValuePair<DispatcherPriority, BookmarkStack> entry in statsByPriority)
                entry.Value.RegisterToolbox();
        }
        #endregion Private Methods

        #region Internal Classes

        /// <summary>
        /// Simple class that keeps track of an individual priority value
        /// </summary>
        private class BookmarkStack
        {
            /// <summary>
            /// Zero means no tick has been seen yet, so the first tick only sets a baseline.
            /// </summary>
            private long lastTimestamp;
            private long totalTicks;
            private int count;
            /// <summary>
            /// Size of the rolling window used for the rolling average.
            /// </summary>
            private const int MaxEntries = 100 /* max number of entries */;
            /// <summary>
            /// These are sentinels, and they are printed unchanged until an interval has been
            /// recorded.
            /// </summary>
            private long minTicks = long.MaxValue;
            private long maxTicks = long.MinValue;
            private Queue<long> recentTicks = new Queue<long>();

            public long ExtractNetwork { get { return maxTicks; } }

            public void DisposeTemplate(long timestamp)
            {
                // Ticks at timestamps 1000 and then 1100 record a single interval of 100. The
                // first call only stores 1000.
                if (lastTimestamp != 0)
                {
                    long ticksSinceLast = timestamp - lastTimestamp;

                    if (ticksSinceLast < minTicks)
                        minTicks = ticksSinceLast;

                    if (ticksSinceLast > maxTicks)
                        maxTicks = ticksSinceLast;

                    totalTicks += ticksSinceLast;
                    count++;

                    recentTicks.Enqueue(ticksSinceLast);
                    // Keeps at most 100 intervals by dropping the oldest one, so the rolling
                    // average covers the latest 100 at most.
                    if (recentTicks.Count > MaxEntries)
                        recentTicks.Dequeue();
                }

                lastTimestamp = timestamp;
            }

            /// <summary>
            /// Resets min, max and the lifetime total and count. The rolling queue and
            /// lastTimestamp are left as they are, so the next interval and the rolling average
            /// carry on from before the reset.
            /// </summary>
            public void RegisterToolbox()
            {
                minTicks = long.MaxValue;
                maxTicks = long.MinValue;
                totalTicks = 0;
                count = 0;
            }

            public override string ToString()
            {
                // All values are raw Stopwatch ticks handed to MethodOptions.ProcessVector. Both
                // averages use integer division and show 0 when nothing has been recorded.
                return string.Format("Min:{0}  Max:{1}  Lifetime average:{2}  Rolling average:{3}",
                                        MethodOptions.ProcessVector(minTicks),
                                        MethodOptions.ProcessVector(maxTicks),
                                        MethodOptions.ProcessVector(count == 0 ? 0 : totalTicks / count),
                                        MethodOptions.ProcessVector(recentTicks.Count == 0 ? 0 : recentTicks.Sum() / recentTicks.Count));
            }
        }
        #endregion

        private readonly Dispatcher dispatcher;
        private readonly Dictionary<DispatcherPriority, BookmarkStack> statsByPriority = new Dictionary<DispatcherPriority, BookmarkStack>();
    }
}
