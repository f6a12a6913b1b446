using System;
using System.Collections.Generic;
using System.Linq;


namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Aggregates progress reported from multiple threads and reports a total progress value.
    /// </summary>
    public class ProgressAggregator
    {
        /// <summary>
        /// The total weight is the sum of all reporter weights. A total of zero, with reporters
        /// present, makes the division give NaN or infinity.
        /// </summary>
        private int _totalWeight = 0;
        private readonly object _syncLock = new object();
        private readonly List<ReporterEntry> _reporters = new List<ReporterEntry>();
        private int _previousRoundedTotalProgress = -1;

        /// <summary>
        /// Raised when the weighted total progress, rounded down to a whole percentage, changes.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Adds a reporter with the given weight to the aggregation.
        /// </summary>
        /// <param name="weight">The weight of this object when computing it's portion of the
        /// total progress reported by this container.</param>
        /// <returns>The index used by the reporter when reporting its progress.</returns>
        public int AddReporter(int weight = 1)
        {
            lock (_syncLock)
            {
                int index = _reporters.Count;
                _reporters.Add(new ReporterEntry() { PercentProgress = 0, Weight = weight });
                _totalWeight += weight;
                // The total is recomputed inside the lock; the Monitor is reentrant, so the nested
                // lock is allowed. The event can therefore fire while the lock is held.
                UpdateTotalProgress();
                return index;
            }
        }

        /// <summary>
        /// Report the progress of a single thread.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="percentProgress">Percent progress of a single thread.</param>
        public void ReportProgress(int index, int percentProgress)
        {
            lock (_syncLock)
            {
                // Unknown indexes are ignored. A negative index is not checked and throws.
                if (index >= _reporters.Count)
                    return;
                _reporters[index].PercentProgress = percentProgress;
            }
            UpdateTotalProgress();
        }

        /// <summary>
        /// Calculate the total progress percentage over every active report and fire it
        /// if it differs from the last total progress value reported.
        /// </summary>
        public void UpdateTotalProgress()
        {
            int roundedTotalProgress;
            bool progressChanged;

            lock (_syncLock)
            {
                double totalProgress;
                if (_reporters.Any())
                {
                    // Worked example: weights 1 and 3 at 100% and 20% give (100 + 60) / 4 = 40%.
                    totalProgress = _reporters.Aggregate(0.0, (sum, p) => sum + p.PercentProgress * p.Weight);
                    totalProgress = totalProgress / _totalWeight;
                }
                else
                {
                    // With no reporters, progress counts as complete.
                    totalProgress = 100;
                }
                roundedTotalProgress = (int)Math.Floor(totalProgress);
                progressChanged = roundedTotalProgress != _previousRoundedTotalProgress;
                // Starting at -1 means the first update always fires, even at 0%.
                _previousRoundedTotalProgress = roundedTotalProgress;
            }
            if (progressChanged)
            {
                var handler = ProgressChanged;
                handler?.Invoke(this, new ProgressEventArgs(roundedTotalProgress));
            }
        }

        private class ReporterEntry
        {
            public int Weight { get; set; }
            public int PercentProgress { get; set; }
        }
    }
}
