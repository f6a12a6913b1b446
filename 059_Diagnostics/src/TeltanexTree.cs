/*
 * Measures dispatcher latency by starting one DispatcherTimer for each DispatcherPriority, each
 * ticking every 10 ms and carrying its own statistics object in Tag. Each tick records the
 * Stopwatch time. The gap to the previous tick updates the minimum, the maximum, a lifetime sum
 * and count, and a rolling window of the last 100 gaps. The Show and Clear commands registered on
 * the command level print and reset these statistics for each priority.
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
    class TeltanexTree
    {
        private readonly Dispatcher _dispatcher;
        private readonly Dictionary<DispatcherPriority, GroupFactory> _stats = new Dictionary<DispatcherPriority, GroupFactory>();

        public TeltanexTree(CmdLevel cmdLevel, Dispatcher dispatcher, int reserved = 0)
        {
            this._dispatcher = dispatcher;
            cmdLevel.AddCmd(new Cmd("Show",
                "Show useful stats from Dispatcher latency test",
                this.ShowStats));
            cmdLevel.AddCmd(new Cmd("Clear",
                "Clear (reset) Dispatcher latency test stats",
                this.ClearStats));

            // With a null dispatcher no timers start, so Show prints nothing.
            this.StartTimers();
        }

        private void StartTimers()
        {
            if (this._dispatcher == null)
                return;

            foreach (DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
            {
                // Invalid and the zero value, Inactive, get no timer.
                if (priority == DispatcherPriority.Invalid || priority == 0)
                    continue;

                var stats = new GroupFactory();
                var timer = new DispatcherTimer(priority, this._dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(10),
                    IsEnabled = true,
                    Tag = stats
                };
                timer.Tick += this.MyTick;
                _stats.Add(priority, stats);
            }
        }

        /// <summary>
        /// DispatcherTimer ticks run on the dispatcher thread. A sender that is not a
        /// DispatcherTimer, or whose Tag is not a GroupFactory, is ignored.
        /// </summary>
        private void MyTick(object sender, EventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DispatcherTest.MyTick");
                DispatcherTimer timer = sender as DispatcherTimer;
                if (timer != null)
                {
                    GroupFactory stats = timer.Tag as GroupFactory;
                    if (stats != null)
                        stats.AddTimestamp(Stopwatch.GetTimestamp());
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void ShowStats()
        {
            foreach (var kvp in this._stats)
            {
                Console.WriteLine("{0} {1}", kvp.Key, kvp.Value);
            }
        }
        private void ClearStats()
        {
            foreach (var kvp in this._stats)
            {
                kvp.Value.Reset();
            }
        }


        private class GroupFactory
        {
            /// <summary>
            /// Number of recent gaps kept for the rolling average.
            /// </summary>
            private const int SIZE = 100;
            private long _lastTimestamp;
            private long _sum;
            private int _count;

            private long _min = long.MaxValue;
            private long _max = long.MinValue;
            private Queue<long> _recent = new Queue<long>();

            public GroupFactory()
            {
            }

            public long Max
            {
                get { return this._max; }
            }

            public void AddTimestamp(long timestamp)
            {
                // Zero means no tick has been seen yet, so the first tick only sets the baseline.
                // For example, ticks at 1000, 1100 and 1250 give gaps of 100 and 150, so the
                // minimum is 100 and the maximum is 150.
                if (this._lastTimestamp != 0)
                {
                    long dt = timestamp - this._lastTimestamp;
                    if (dt < this._min)
                        this._min = dt;
                    if (dt > this._max)
                        this._max = dt;
                    this._sum += dt;
                    ++this._count;
                    this._recent.Enqueue(dt);
                    if (this._recent.Count > SIZE)
                        this._recent.Dequeue();
                }
                this._lastTimestamp = timestamp;
            }

            /// <summary>
            /// _lastTimestamp and the rolling window are left as they are. The next tick therefore
            /// still yields a gap, and the rolling average keeps its earlier gaps.
            /// </summary>
            public void Reset()
            {
                this._min = long.MaxValue;
                this._max = long.MinValue;
                this._sum = 0;
                this._count = 0;
            }

            public override string ToString()
            {
                // Before any gap is recorded, the minimum and maximum still hold long.MaxValue and
                // long.MinValue and are converted unchanged. Both averages use integer division
                // and show 0 when there is nothing to average.
                return "Min:" + this._min.TimestampTicksToMilliseconds()
                    + "  Max:" + this._max.TimestampTicksToMilliseconds()
                    + "  Lifetime average:" + (this._count == 0 ? 0 : this._sum / this._count).TimestampTicksToMilliseconds()
                    + "  Rolling average:" + (this._recent.Count == 0 ? 0 : this._recent.Sum() / this._recent.Count).TimestampTicksToMilliseconds();
            }
        }
    }
}
