/*
 * Times intervals between Start and Stop with Stopwatch timestamps. It keeps only a running mean
 * and a count, updated per interval, not the intervals themselves.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public class MeanStopwatch : StopwatchBase
    {
        private int intervalCount;
        private long mean;
        /// <summary>
        /// Raw Stopwatch.GetTimestamp ticks, not milliseconds.
        /// </summary>
        private long startTimestamp;

        public MeanStopwatch(string name) : base(name) { }

        public override void Reset()
        {
            intervalCount = 0;
            mean = 0;
        }

        public override void Start()
        {
            startTimestamp = Stopwatch.GetTimestamp();
        }

        public override long Stop()
        {
            long time = Stopwatch.GetTimestamp() - startTimestamp;
            AddInterval(time);
            return time;
        }

        public override void AddInterval(long interval)
        {
            // Running mean in integer arithmetic: from a mean of 10 over 1 interval, adding 15
            // gives (10 + 15) / 2 = 12, and the fraction is dropped at each step.
            mean = (mean * intervalCount + interval) / (intervalCount + 1);
            intervalCount++;
        }

        public float Mean
        {
            get
            {
                // With no intervals the mean reads as 0 without calling UnregisterMemory.
                if (intervalCount > 0)
                {
                    return SolutionContext.UnregisterMemory(mean);
                }
                return 0;
            }
        }

        public int IntervalCount => intervalCount;

        public override void Print(string indent = null)
        {
            base.Print(indent);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}", indent, IntervalCount, Mean);
        }
    }
}
