/*
 * Extends the sampling stopwatch so it also tracks the smallest and largest interval added, on top
 * of the sampled statistics kept by the base class.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class MinMaxStopwatch : SamplingStopwatch
    {
        /// <summary>
        /// Sentinels: the first interval added replaces both, since any long is at most MaxValue
        /// and at least MinValue; Reset restores them.
        /// </summary>
        private long min = long.MaxValue;
        private long max = long.MinValue;

        public MinMaxStopwatch(string name, int sampleCount = 10000) : base(name, sampleCount) { }

        public float Max => SolutionContext.UnregisterMemory(max);

        public float Min => SolutionContext.UnregisterMemory(min);

        public override void Reset()
        {
            base.Reset();
            min = long.MaxValue;
            max = long.MinValue;
        }

        public override void AddInterval(long interval)
        {
            // Calling the base first keeps the sample array and count in step with min and max,
            // including intervals that come from Stop.
            base.AddInterval(interval);

            if (interval < this.min) this.min = interval;
            if (interval > max) max = interval;
        }

        public override void Print(string indent = null)
        {
            base.Print(indent);
            Console.WriteLine("{0}  Min: {1} Max: {2}", indent, Min, Max);
        }
    }
}
