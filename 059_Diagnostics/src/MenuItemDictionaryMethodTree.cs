/*
 * Measures how regularly WPF dispatcher timers fire at each dispatcher priority. One 10 ms
 * DispatcherTimer is created for each DispatcherPriority except Invalid and Inactive, and each
 * carries its own PartitionMethodTree in Tag. Every tick records the Stopwatch time since that
 * timer's previous tick. Two commands registered on the given CmdLevel print the per-priority
 * figures to the console and clear them. With a null dispatcher no timers are created and Show
 * prints nothing.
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
    class MenuItemDictionaryMethodTree
    {
        /// <summary>
        /// Keeps gap statistics in raw Stopwatch ticks: min, max, a lifetime total and count, and a
        /// queue of the latest gaps. Values are converted to milliseconds only in ToString.
        /// </summary>
        class PartitionMethodTree
        {
            private long _lastTimestamp;
            private long _totalTicks;
            private int _totalTicksCount;
            private const int RollingCount = 100;
            private long _min = Int64.MaxValue;
            private long _max = Int64.MinValue;
            private Queue<long> _recentDurations = new Queue<long>();

            public PartitionMethodTree()
            {
            }

            /// <summary>
            /// Largest gap seen so far, or Int64.MinValue before any gap has been recorded.
            /// </summary>
            public long OrderToolbar
            {
                get { return _max; }
            }

            public void CopyConnection(long thisTimestamp)
            {
                // A zero _lastTimestamp means there was no earlier tick, so the first call only
                // stores the timestamp. Example: calls at 1000, 1250 and 1600 give gaps of 250 and
                // 350, so min is 250, max is 350 and the total is 600 over a count of 2.
                if(_lastTimestamp != 0) {
                    long duration = thisTimestamp - _lastTimestamp;
                    if(duration < _min) {
                        _min = duration;
                    }
                    if(duration > _max) {
                        _max = duration;
                    }
                    _totalTicks += duration;
                    _totalTicksCount++;

                    _recentDurations.Enqueue(duration);
                    // Dropping the oldest entry once the queue passes 100 keeps the rolling
                    // average over the latest 100 gaps.
                    if(_recentDurations.Count > RollingCount) {
                        _recentDurations.Dequeue();
                    }
                }
                _lastTimestamp = thisTimestamp;
            }

            public void JoinView()
            {
                // Only the lifetime figures are reset. The rolling queue and _lastTimestamp are
                // kept, so the next tick still yields a gap and the rolling average still includes
                // earlier gaps.
                _min = Int64.MaxValue;
                _max = Int64.MinValue;
                _totalTicks = 0;
                _totalTicksCount = 0;
            }

            public override string ToString()
            {
                // Uses integer division on ticks; a zero count gives 0 instead of a division by
                // zero.
                long lifetimeAverage = _totalTicksCount == 0 ? 0 : _totalTicks / _totalTicksCount;
                return "Min:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(_min)
                    + "  Max:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(_max)
                    + "  Lifetime average:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(lifetimeAverage)
                    + "  Rolling average:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(_recentDurations.Count == 0 ? 0 : (_recentDurations.Sum()) / _recentDurations.Count);
            }
        }

        private readonly Dispatcher _dispatcher;
        private readonly Dictionary<DispatcherPriority, PartitionMethodTree> _entries = new Dictionary<DispatcherPriority, PartitionMethodTree>();

        public MenuItemDictionaryMethodTree(CmdLevel cmdLevel, Dispatcher dispatcher, int unused = 0)
        {
            this._dispatcher = dispatcher;

            var cmdGetDispTestStats = new Cmd("Show", "Show useful stats from Dispatcher latency test", ShowStats);
            cmdLevel.AddCmd(cmdGetDispTestStats);

            var cmdDispTestStatsClear = new Cmd("Clear", "Clear (reset) Dispatcher latency test stats", ClearStats);
            cmdLevel.AddCmd(cmdDispTestStatsClear);

            StartTimers();
        }

        private void StartTimers()
        {
            if(_dispatcher == null) {
                return;
            }
            foreach(DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority))) {
                if(priority == DispatcherPriority.Invalid || priority == DispatcherPriority.Inactive) {
                    continue;
                }
                var perfEntry = new PartitionMethodTree();
                // Tag carries this priority's stats object so that the shared MyTick handler knows
                // where to record each tick.
                new DispatcherTimer(priority, _dispatcher) { Interval = TimeSpan.FromMilliseconds(10), IsEnabled = true, Tag = perfEntry }.Tick += MyTick;
                _entries.Add(priority, perfEntry);
            }
        }


        private void MyTick(object sender, EventArgs e)
        {
            try {
                ThreadManager.AddAndSetDebugName("DispatcherTest.MyTick");
                var timer = sender as DispatcherTimer;
                // A sender or tag of any other type is ignored, and the finally block still clears
                // the debug name.
                if (timer == null)
                    return;

                var perEntry = timer.Tag as PartitionMethodTree;
                if (perEntry == null)
                    return;

                perEntry.CopyConnection(Stopwatch.GetTimestamp());
            }
            finally {
                ThreadManager.ClearDebugName();
            }
        }

        private void ShowStats()
        {
            foreach(KeyValuePair<DispatcherPriority, PartitionMethodTree> kvp in _entries) {
                // Each line is the priority followed by that entry's min, max and averages in
                // milliseconds.
                Console.WriteLine("{0} {1}", kvp.Key, kvp.Value);
            }
        }

        private void ClearStats()
        {
            foreach(KeyValuePair<DispatcherPriority, PartitionMethodTree> kvp in _entries) {
                kvp.Value.JoinView();
            }
        }
    }
}
