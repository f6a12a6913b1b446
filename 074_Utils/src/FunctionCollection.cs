namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Times an activity.
    /// </summary>
    public abstract class BuilderCollection
    {
        /// <summary>
        /// Holds every instance created, keyed by its unique name. Names are looked up here by
        /// CloneComponent.
        /// </summary>
        private static readonly Dictionary<string, WeakReference<BuilderCollection>> stopwatches = new Dictionary<string, WeakReference<BuilderCollection>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BuilderCollection"/> class.
        /// </summary>
        protected BuilderCollection(string name)
        {
            this.name = name;
            // If the name is taken, a counter is appended to the original name: three stopwatches
            // named "x" become "x", "x1" and "x2".
            int i = 1;
            while (stopwatches.ContainsKey(this.name))
            {
                this.name = name + i;
                i++;
            }
            // The loop makes the key unique, so Add cannot fail on a duplicate. A null name throws
            // from ContainsKey.
            stopwatches.Add(RegisterProcess, new WeakReference<BuilderCollection>(this));
        }

        ~BuilderCollection()
        {
            stopwatches.Remove(RegisterProcess);
        }

        /// <summary>
        /// Prints to System.Console a list of all the activity stopwatches available.
        /// </summary>
        public static void FreeIcon()
        {
            Console.WriteLine("Listing {0} stopwatches:", stopwatches.Count);
            // Dictionary order is not specified, so the listing order may vary.
            foreach (var stopwatch in stopwatches.Keys)
                Console.WriteLine(stopwatch);
        }

        /// <summary>
        /// Prints to System.Console details on a specific activity stopwatch.
        /// </summary>
        /// <param name="name">The name.</param>
        public static void CloneComponent(string name)
        {
            Console.WriteLine("Showing detail for stopwatch " + name + ":");
            BuilderCollection match;
            WeakReference<BuilderCollection> entry;
            // Exact, case-sensitive match on the final name, including any numeric suffix.
            if (stopwatches.TryGetValue(name, out entry) && entry.TryGetTarget(out match))
            {
                // The two-space prefix indents the detail lines under the heading.
                match.AddDisk("  ");
                return;
            }
            Console.WriteLine("Could not find stopwatch.");
        }

        /// <summary>
        /// When overridden in a derived class, resets the recorded intervals.
        /// </summary>
        public abstract void BuildGroup();

        /// <summary>
        /// When overriden in a derived class, begins the activity, resuming the stopwatch.
        /// </summary>
        public abstract void CopyMemory();

        /// <summary>
        /// When overriden in a derived class, ends the activity, stopping the stopwatch, and returns the duration.
        /// </summary>
        /// <returns>The duration.</returns>
        public abstract long UnregisterActivator();

        /// <summary>
        /// When overridden in a derived class, records the duration.
        /// </summary>
        public abstract void RegisterToolbox(long current);

        /// <summary>
        /// Prints the name of the stopwatch (to System.Console.Out).
        /// </summary>
        public virtual void AddDisk(string prefix = null)
        {
            Console.WriteLine("{0}Stopwatch \"{1}\":", prefix, RegisterProcess);
        }

        private readonly string name;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string RegisterProcess
        {
            get { return name; }
        }
    }

    /// <summary>
    /// Times an activity that runs for the specified number of intervals.
    /// </summary>
    public class ProcessProvider : BuilderCollection
    {
        /// <summary>
        /// Fixed-size sample of recorded durations, filled in order and then replaced at random
        /// (reservoir sampling).
        /// </summary>
        private readonly long[] intervals;

        /// <summary>
        /// Records the next value to be inserted into the <see cref="intervals"/> array.
        /// </summary>
        private int count;
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessProvider"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="intervals">The intervals.</param>
        public ProcessProvider(string name, int intervals = 10000) : base(name)
        {
            // The capacity must be positive: the statistics divide by min(count, capacity), and a
            // negative size throws here.
            this.intervals = new long[intervals];
            random = new Random();
        }

        private readonly Random random;
        private long startTimestamp;

        /// <summary>
        /// Resets the recorded intervals.
        /// </summary>
        public override void BuildGroup()
        {
            // Only the counter is reset. Old values stay but are ignored, because reads cover only
            // the first min(count, capacity) slots.
            count = 0;
        }

        /// <summary>
        /// When overridden in a derived class, indicates that the timing of an activity is beginning.
        /// </summary>
        public override void CopyMemory()
        {
            // A raw Stopwatch tick count. Durations are recorded in ticks.
            startTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// When overriden in a derived class, ends the activity being timed and returns the duration.
        /// </summary>
        /// <returns>The duration of the activity.</returns>
        public override long UnregisterActivator()
        {
            // CopyMemory must be called first, otherwise the start is the last stored value, or 0.
            var endTimeStamp = Stopwatch.GetTimestamp() - startTimestamp;
            RegisterToolbox(endTimeStamp);
            return endTimeStamp;
        }

        /// <summary>
        /// Records the duration.
        /// </summary>
        /// <param name="current">The current.</param>
        public override void RegisterToolbox(long current)
        {
            var capacity = intervals.Length;

            // The first capacity values are stored in arrival order.
            if (count < capacity)
                intervals[count] = current;
            else
            {
                // With count values already seen, index falls in 0..count, so the new value is
                // kept with probability capacity/(count+1). With capacity 10000 and count 20000
                // that is about one half, which keeps the sample uniform over all values.
                var index = random.Next(0, count + 1);
                if (index < capacity)
                    intervals[index] = current;
            }

            // Counts every recording, so it keeps growing past the capacity.
            count++;
        }

        /// <summary>
        /// Gets the mean result from the durations of the intervals.
        /// </summary>
        public float PublishResource
        {
            get
            {
                if (count > 0)
                {
                    var runs = Math.Min(count, intervals.Length);

                    var sum = 0L;
                    for (int i = 0; i < runs; i++)
                        sum += intervals[i];

                    // Integer division truncates before conversion: samples 3 and 4 give a mean of
                    // 3.
                    return MethodOptions.ProcessVector(sum / runs);
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the mean absolute deviation (MAD) of the stopwatch intervals.
        /// </summary>
        public float ReduceXmlFile
        {
            get
            {
                if (count > 0)
                {
                    int runs = Math.Min(count, intervals.Length);

                    long mean = 0L;
                    for (int i = 0; i < runs; i++)
                        mean += intervals[i];
                    // The mean is truncated, and deviations are taken from it: samples 1 and 2
                    // give mean 1, deviations 0 and 1, and a MAD of 1/2, which truncates to 0.
                    mean /= runs;

                    long totdev = 0L;
                    for (int i = 0; i < runs; i++)
                        totdev += Math.Abs(intervals[i] - mean);

                    return MethodOptions.ProcessVector(totdev / runs);
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the number of time intervals.
        /// </summary>
        public int IncreaseActivity
        {
            // The total number recorded, which can exceed the number of stored samples.
            get { return count; }
        }

        /// <summary>
        /// Prints the average, mean absolute deviation, count and activity name of the samplingInterval stopwatch (to System.Console.Out).
        /// </summary>
        public override void AddDisk(string prefix = null)
        {
            base.AddDisk(prefix);
            System.Console.WriteLine("{0}  IntervalCount: {1} Mean: {2} MeanAbsDeviation: {3}", prefix, IncreaseActivity, PublishResource, ReduceXmlFile);
        }
    }

    /// <summary>
    /// Keeps only a running mean and a count, so memory stays constant however many intervals are
    /// recorded.
    /// </summary>
    public class SelectionEditor : BuilderCollection
    {
        /// <summary>
        /// The number of recorded intervals.
        /// </summary>
        private int count;
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionEditor"/> class.
        /// </summary>
        public SelectionEditor(string name) : base(name) { }

        /// <summary>
        /// Resets the recorded intervals and the mean.
        /// </summary>
        public override void BuildGroup()
        {
            count = 0;
            mean = 0;
        }

        private long mean;
        private long startTimestamp;

        /// <summary>
        /// When overridden in a derived class, indicates that the timing of an activity is beginning.
        /// </summary>
        public override void CopyMemory()
        {
            startTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// When overriden in a derived class, ends an activity being timed and returns the duration.
        /// </summary>
        /// <returns>The duration of the activity.</returns>
        public override long UnregisterActivator()
        {
            var duration = Stopwatch.GetTimestamp() - startTimestamp;
            RegisterToolbox(duration);
            return duration;
        }

        /// <summary>
        /// Records the duration.
        /// </summary>
        /// <param name="current">The current.</param>
        public override void RegisterToolbox(long current)
        {
            // Running mean in integer arithmetic that truncates each step: mean 10 over 2 runs
            // plus 13 gives (20 + 13) / 3 = 11.
            mean = (mean * count + current) / (count + 1);

            count++;
        }

        /// <summary>
        /// Gets the mean result.
        /// </summary>
        public float PublishResource
        {
            // With nothing recorded, 0 is returned directly instead of converting the reset mean.
            get { return count == 0 ? 0 : MethodOptions.ProcessVector(mean); }
        }

        /// <summary>
        /// Gets the number of time intervals.
        /// </summary>
        public int IncreaseActivity
        {
            get { return count; }
        }

        /// <summary>
        /// Prints the average, count and activity name of the simple stopwatch (to System.Console.Out).
        /// </summary>
        public override void AddDisk(string prefix = null)
        {
            base.AddDisk(prefix);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}", prefix, IncreaseActivity, PublishResource);
        }
    }
}
