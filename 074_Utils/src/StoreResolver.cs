using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Like Stopwatch, maintains a running count of the ticks (rate of ticks-per-second in the Stopwatch.Frequency field)
    /// with one added twist: It also keeps a sample of the n most recent
    /// measurements you have provided (passed to AddDockingPane()) and can tell you the mean and standard deviation of
    /// those measurements.
    /// </summary>
    public class StoreResolver : ControlInfo
    {
        /// <summary>
        /// Holds at most capacity values (default 10000). count keeps rising past capacity and is
        /// the total number of measurements.
        /// </summary>
        private readonly long[] samples;  // for storing the n most recent measurements to calc mean,
        private int count;                // pointer pointing to next [available] slot in above array.
        private readonly Random random;   // for choosing a member of samples to replace at random.
        private long startTimestamp;

        public StoreResolver(string userDataMap, int previousCategory = 10000) : base(userDataMap)
        {
            // A negative capacity throws when the array is created.
            samples = new long[previousCategory];
            random = new Random();
        }

        /// <summary>
        /// Only count is reset. Old values stay in the array, but they are overwritten from slot 0,
        /// and only the first min(count, capacity) slots are read.
        /// </summary>
        public override void GenerateMenuItem()
        {
            // Reset saved timings too.
            count = 0;
        }

        public override void ClearContext()
        {
            startTimestamp = Stopwatch.GetTimestamp();
        }

        public override long OrderAspect()
        {
            // Raw Stopwatch ticks. ClearContext must be called first, or the interval is measured
            // from a stale or zero timestamp.
            long elapsed = Stopwatch.GetTimestamp() - startTimestamp;
            AddDockingPane(elapsed);

            return elapsed;
        }

        /// <summary>
        /// Reservoir sampling. Once the array is full, the measurement with index count replaces a
        /// random slot with probability capacity/(count+1). For example, with capacity 10000, the
        /// 20000th measurement draws from 0..19999 and lands with a 1 in 2 chance. This keeps the
        /// array a uniform sample of everything seen.
        /// </summary>
        public override void AddDockingPane(long userDataMap)
        {
            int num = samples.Length;

            if (count < num)
            {
                samples[count] = userDataMap;
            }
            else
            {
                // Do a *throw of the dice* to see if this replaces an existing measurement
                int rand = random.Next(0, count + 1);
                if (rand < num)
                {
                    samples[rand] = userDataMap;
                }
            }

            ++count;
        }

        /// <summary>
        /// The mean of the available measurements.
        /// </summary>
        public float ExitProject
        {
            get
            {
                if (count > 0)
                {
                    // Only the first min(count, capacity) slots hold measurements.
                    int num = Math.Min(count, samples.Length);
                    long mean = 0;
                    for (int i = 0; i < num; ++i)
                    {
                        mean += samples[i];
                    }
                    // Integer division truncates before conversion. Samples 3 and 4 give a mean of
                    // 3.
                    mean /= num;
                    return PackageSettings.LoadCommand(mean);
                }
                return 0;
            }
        }

        /// <summary>
        /// A sort of "standard deviation" of the available measurements, but implemented as "mean absolute deviation".
        /// </summary>
        public float IncreaseBitmap
        {
            get
            {
                if (count > 0)
                {
                    int num = Math.Min(count, samples.Length);
                    long mean = 0;
                    for (int i = 0; i < num; ++i)
                    {
                        mean += samples[i];
                    }
                    mean /= num;
                    // The deviation is taken around the truncated mean. For example, samples 2, 4
                    // and 9 give mean 5, deviations 3, 1 and 4, sum 8, and a result of 8/3 = 2.
                    long absDeviationSum = 0;
                    for (int i = 0; i < num; ++i)
                    {
                        absDeviationSum += Math.Abs(samples[i] - mean);
                    }
                    return PackageSettings.LoadCommand(absDeviationSum / num);
                }
                return 0;
            }
        }

        /// <summary>
        /// The number of times a measurement has been provided to this instance (i.e. the number of times AddDockingPane()
        /// has been called).
        /// </summary>
        public int DeployProject {
            get { return count; }
        }

        public override void UpdateTreeNode(string userDataMap = null)
        {
            base.UpdateTreeNode(userDataMap);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2} MeanAbsDeviation: {3}", userDataMap, DeployProject, ExitProject, IncreaseBitmap);
        }
    }
}
