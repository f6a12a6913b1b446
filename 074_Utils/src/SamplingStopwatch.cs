/*
 * Records interval durations into a fixed-size sample array and computes the mean and mean
 * absolute deviation over it. Until the array fills, every interval is stored in order. After
 * that, reservoir sampling keeps a uniform random subset of all intervals seen, so memory stays
 * fixed however long timing runs. Start and Stop measure one interval in Stopwatch ticks and feed
 * it to AddInterval, which can also be called directly.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public class SamplingStopwatch : StopwatchBase
    {
        private readonly long[] samples;
        private int intervalCount;
        private readonly Random random;
        private long startTimestamp;

        public SamplingStopwatch(string name, int sampleCount = 10000) : base(name)
        {
            // Allocated once; its length bounds memory and how many intervals the statistics draw
            // on.
            samples = new long[sampleCount];
            random = new Random();
        }

        public override void Reset()
        {
            // Only the count is cleared. Old samples stay in the array but are ignored, because
            // reads stop at intervalCount and new intervals overwrite slots from index 0.
            intervalCount = 0;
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
            int sampleCount = samples.Length;
            if (intervalCount < sampleCount)
            {
                samples[intervalCount] = interval;
            }
            else
            {
                // Reservoir step: with intervalCount earlier intervals, the new one takes a slot
                // with probability sampleCount / (intervalCount + 1). For example, with 10000
                // slots the 20000th interval (intervalCount 19999) replaces a random slot when i
                // falls in 0..9999, which is half of the 20000 outcomes.
                int i = random.Next(0, intervalCount + 1);
                if (i < sampleCount)
                {
                    samples[i] = interval;
                }
            }

            intervalCount++;
        }

        public float Mean
        {
            get
            {
                if (intervalCount > 0)
                {
                    // Before the array fills, only the first intervalCount slots hold data.
                    int count = Math.Min(intervalCount, samples.Length);
                    long mean = 0;
                    for (int i = 0; i < count; i++)
                    {
                        mean += samples[i];
                    }
                    // Integer division: samples 3 and 4 give 7 / 2 = 3 before the conversion.
                    return SolutionContext.UnregisterMemory(mean / count);
                }
                return 0;
            }
        }

        public float MeanAbsDeviation
        {
            get
            {
                if (intervalCount > 0)
                {
                    int count = Math.Min(intervalCount, samples.Length);
                    long mean = 0;
                    for (int i = 0; i < count; i++)
                    {
                        mean += samples[i];
                    }
                    // The mean is truncated to a whole tick before the deviations are taken from
                    // it.
                    mean /= count;
                    long devsum = 0;
                    for (int i = 0; i < count; i++)
                    {
                        devsum += Math.Abs(samples[i] - mean);
                    }
                    return SolutionContext.UnregisterMemory(devsum / count);
                }
                return 0;
            }
        }

        public int IntervalCount => intervalCount;

        public override void Print(string indent = null)
        {
            base.Print(indent);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2} MeanAbsDeviation: {3}",
                indent, IntervalCount, Mean, MeanAbsDeviation);
        }
    }
}
