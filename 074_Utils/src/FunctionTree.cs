/*
 * Stopwatch built on Stopwatch.GetTimestamp that keeps only a count and a running mean of interval
 * lengths in raw ticks. CleanContext marks the start, and UnregisterNode measures up to now and
 * folds that interval into the mean, so CleanContext must come first. SearchDeployment clears the
 * statistics.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public class FunctionTree : FunctionSerializer
    {
        private int intervalCount = 0;
        private long meanRawTicks = 0L;
        private long startTimestamp;
        
        public FunctionTree(string name) : base(name) {}

        public override void SearchDeployment()
        {
            intervalCount = 0;
            // startTimestamp is left as it is, so an interval already started can still be stopped
            // after a reset.
            meanRawTicks = 0L;
        }

        public override void CleanContext()
        {
            startTimestamp = Stopwatch.GetTimestamp();
        }

        public override long UnregisterNode()
        {
            long intervalRawTicks = Stopwatch.GetTimestamp() - startTimestamp;
            TestNetwork(intervalRawTicks);
            return intervalRawTicks;
        }


        public override void TestNetwork(long intervalRawTicks)
        {
            // This uses integer arithmetic: a mean of 10 over 2 intervals plus a new 13 gives (20
            // + 13) / 3 = 11, dropping the remainder.
            meanRawTicks = (meanRawTicks * intervalCount + intervalRawTicks) / (intervalCount + 1);
            intervalCount++;
        }


        /// <summary>
        /// Average of all prior time intervals timed by this item. In seconds.
        /// </summary>
        public float JoinControl
        {
            get
            {
                // With no intervals the mean is reported as 0 without conversion.
                if (intervalCount > 0)
                {
                    return OptionsOptions.RemoveImage(meanRawTicks);
                }

                return 0;
            }
        }

        /// <summary>
        /// The number of times a time interval has been measured by this item.
        /// </summary>
        public int ToggleReference
        {
            get
            {
                return intervalCount;
            }
        }

        public override void UnregisterResource(string indent = null)
        {
            base.UnregisterResource(indent);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}", indent, ToggleReference, JoinControl);
        }

    }
}
