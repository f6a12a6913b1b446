/*
 * Measures how regularly a WPF Dispatcher services work at each priority. It runs one 10 ms
 * DispatcherTimer per usable DispatcherPriority and records the real gap between successive ticks
 * of each. Every timer carries its own IntervalStats in Tag, so the shared MyTick handler needs no
 * lookup. The constructor also registers Show and Clear commands on the given command level, which
 * print or reset the per-priority stats held in priorityToStatsMap.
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
        /// <summary>
        /// Accumulates gaps between successive Stopwatch timestamps: lifetime min, max, sum and
        /// count, plus the last 100 gaps for a rolling average.
        /// </summary>
        private class IntervalStats
        {
            private long min = long.MaxValue;
            private long max = long.MinValue;
            private long total;
            private int count;
            private const int SamplesForRollingAverage = 100; 
            private Queue<long> recentSamples = new Queue<long>();
            long mPreviousTimestamp;
            public void Sample(long curTimestamp)
            {
                // A zero previous timestamp marks the first sample, which only seeds
                // mPreviousTimestamp; e.g. timestamps 1000, 1250, 1400 yield gaps 250 and 150, so
                // min 150, max 250, total 400, count 2.
                if (this.mPreviousTimestamp != 0)
                {
                    long deltaCounts = curTimestamp - this.mPreviousTimestamp;
                    if (deltaCounts < this.min)
                        this.min = deltaCounts;
                    if (deltaCounts > this.max)
                        this.max = deltaCounts;
                    this.total += deltaCounts;
                    this.count++;
                    recentSamples.Enqueue(deltaCounts);
                    // Keeps the queue at no more than 100 gaps by dropping the oldest once the
                    // 101st arrives.
                    if (this.recentSamples.Count > SamplesForRollingAverage)
                        this.recentSamples.Dequeue();
                }
                this.mPreviousTimestamp = curTimestamp;
            }
            public void Reset()
            {
                this.min = long.MaxValue;
                this.max = long.MinValue;
                this.total = 0;
                this.count = 0;
            }
            public long Max => this.max;
            public override string ToString()
            {
                // With no gaps yet, each figure reports 0 instead of the long.MaxValue or
                // long.MinValue sentinels or a division by zero; averages use integer division
                // before conversion to milliseconds.
                return
                    $"Min:{(this.count == 0 ? 0 : this.min).TimestampTicksToMilliseconds()}" +
                    $"  Max:{(this.count == 0 ? 0 : this.max).TimestampTicksToMilliseconds()}" +
                    $"  Lifetime average:{(this.count == 0 ? 0 : this.total / this.count).TimestampTicksToMilliseconds()}" +
                    $"  Rolling average:{(this.recentSamples.Count == 0 ? 0 : this.recentSamples.Sum() / this.recentSamples.Count).TimestampTicksToMilliseconds()}";
            }
        }
        private readonly Dispatcher dispatcher;
        private readonly Dictionary<DispatcherPriority, IntervalStats> priorityToStatsMap = new Dictionary<DispatcherPriority, IntervalStats>();
        public DispatcherLatencyTest(CmdLevel testLevel, Dispatcher dispatcher, int threadId = 0)
        {
            this.dispatcher = dispatcher;
            testLevel.AddCmd(new Cmd("Show", "Show useful stats from Dispatcher latency test", this.ShowResults));
            testLevel.AddCmd(new Cmd("Clear", "Clear (reset) Dispatcher latency test stats", this.ClearResults));
            this.MyInit();
        }
        private void MyInit()
        {
            // With no dispatcher, no timers are made and the map stays empty, so Show prints
            // nothing and Clear does nothing.
            if (this.dispatcher == null)
                return;
            foreach (DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
            {
                // Invalid is not a schedulable priority, and work queued at Inactive is held
                // without being processed, so neither would yield ticks.
                if (priority == DispatcherPriority.Invalid ||
                    priority == DispatcherPriority.Inactive)
                    continue;
                var stats = new IntervalStats();
                // Setting IsEnabled in the initializer starts the timer at once, and Tag ties the
                // timer to the stats object that MyTick updates.
                var t = new DispatcherTimer(priority, this.dispatcher) { Interval = TimeSpan.FromMilliseconds(10), IsEnabled = true, Tag = stats };
                t.Tick += this.MyTick;
            
                this.priorityToStatsMap.Add(priority, stats);
            }
        }
        private void MyTick(object sender, EventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DispatcherTest.MyTick");
                // These guards ignore any sender that is not a DispatcherTimer carrying
                // IntervalStats.
                if (!(sender is DispatcherTimer timer)) return;
                if (!(timer.Tag is IntervalStats osds)) return;
                osds.Sample(Stopwatch.GetTimestamp());
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        private void ShowResults()
        {
            foreach (var entry in this.priorityToStatsMap)
            {
                Console.WriteLine("{0} {1}", entry.Key, entry.Value);
            }
        }
        private void ClearResults()
        {
            foreach (var entry in this.priorityToStatsMap)
            {
                entry.Value.Reset();
            }
        }
    }
}
