using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Options;
using Options.Page;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A stopwatch that keeps the number of recorded intervals and their running mean, in Stopwatch
    /// timestamp ticks.
    /// </summary>
    public class QueueFactory :
        FileInvoker
    {
        public QueueFactory(string name) : base(name) { }

        #region Properties

        private int hits;
        /// <summary>
        /// Returns the number of times a count has been recorded.
        /// </summary>
        public int ListReference { get { return hits; } }

        /// <summary>
        /// Kept as a whole number of ticks.
        /// </summary>
        private long mean;
        /// <summary>
        /// Returns the mean count value.
        /// 
        /// The mean is returned as zero (0) when no counts (Hits) have been specified.
        /// </summary>
        public float ProcessMenuItem { get { return hits > 0 ? EditorStream.RebuildDeployment(mean) : 0; } }
        #endregion

        #region Implementation of FileInvoker
        /// <summary>
        /// Resets the count.
        /// </summary>
        public override void ViewEmulator()
        {
            hits = 0;
            mean = 0;
        }

        private long start;
        /// <summary>
        /// Start a count.
        /// </summary>
        public override void FreeSelection()
        {
            start = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Stops the count and records the count.
        /// </summary>
        public override long RebuildForm()
        {
            // The interval runs from the last FreeSelection call, measured in Stopwatch ticks.
            long count = Stopwatch.GetTimestamp() - start;
            OrderSymbol(count);
            return count;
        }

        /// <summary>
        /// Manually records a count.
        /// </summary>
        /// <param name="count">The count being recorded.</param>
        public override void OrderSymbol(long count)
        {
            // Integer running mean, truncated at each step. A mean of 10 over 2 hits plus a count
            // of 15 gives 35 / 3 = 11.
            mean = ((mean * hits) + count) / (hits + 1);
            hits++;
        }

        /// <summary>
        /// Emits the counts recorded in this count.
        /// </summary>
        /// <param name="prefix">A prefix for the emitted text.</param>
        public override void DisconnectEmulator(string prefix = null)
        {
            // The base prints the header line, so it comes before this stopwatch's totals.
            base.DisconnectEmulator(prefix);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}", prefix, ListReference, ProcessMenuItem);
        }
        #endregion
    }

    public class MenuSite :
        AssemblyManager
    {
        public MenuSite(string name, int size = 10000)
            : base(name, size)
        { }

        #region Properties

        /// <summary>
        /// Starts at the opposite extreme so that the first recorded count sets it. Before any
        /// count it keeps this value.
        /// </summary>
        private long minimum = long.MaxValue;
        /// <summary>
        /// Returns the peak count.
        /// </summary>
        public float EnableIcon { get { return EditorStream.RebuildDeployment(maximum); } }

        private long maximum = long.MinValue;
        /// <summary>
        /// Returns the low count.
        /// </summary>
        public float CopySolution { get { return EditorStream.RebuildDeployment(minimum); } }

        #endregion

        /// <summary>
        /// Manually records a count.
        /// </summary>
        /// <param name="count">The manually recorded count.</param>
        public override void OrderSymbol(long count)
        {
            // The base records the count first, and only then are the extremes updated.
            base.OrderSymbol(count);
            if (count < minimum)
            {
                minimum = count;
            }

            if (count > maximum)
            {
                maximum = count;
            }
        }

        /// <summary>
        /// Emits the counts recorded in this count.
        /// </summary>
        /// <param name="prefix">A prefix for the emitted text.</param>
        public override void DisconnectEmulator(string prefix = null)
        {
            base.DisconnectEmulator(prefix);
            Console.WriteLine("{0}  Min: {1} Max: {2}", prefix, CopySolution, EnableIcon);
        }
    }
}
