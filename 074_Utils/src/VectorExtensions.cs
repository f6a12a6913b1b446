/*
 * Combines several progress sources into one weighted percentage. Each SubProgress registers a
 * slot with a weight in a ProgressAggregator when it is constructed. It then forwards its source's
 * ProgressEventArgs into that slot. The aggregator recomputes the weighted average under a lock
 * and raises ProgressChanged only when the whole-number percentage changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int percentProgress = 0) {
            PercentProgress = percentProgress;
        
        }

        public int PercentProgress {
            get; set;
        }

    }

    public class SubProgress
    {
        private readonly ProgressAggregator aggregator;
        private readonly int index;

        public SubProgress(ProgressAggregator aggregator, int weight = 1)
        {
            this.aggregator = aggregator;
            // Registering at construction fixes the slot index this instance updates; it also
            // recomputes progress, since the new slot starts at 0.
            this.index = this.aggregator.AddItem(weight);
        }

        /// <summary>
        /// The signature matches EventHandler&lt;ProgressEventArgs&gt;, so this method can be
        /// subscribed to a child's ProgressChanged.
        /// </summary>
        public void OnProgressChanged(object sender, ProgressEventArgs e)
        {
            this.aggregator.UpdateProgress(this.index, e.PercentProgress);
        }
        
    }

    public class ProgressAggregator
    {
        private int totalWeight;
        private readonly object syncRoot = new object();
        private readonly List<ProgressItem> items = new List<ProgressItem>();
        /// <summary>
        /// Last reported PercentProgress
        /// </summary>
        private int lastPercentage = -1;

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public int AddItem(int weight = 1)
        {
            lock (this.syncRoot)
            {
                int index = items.Count;
                items.Add(new ProgressItem { PercentProgress = 0, Weight = weight });
                totalWeight += weight;
                UpdateProgress();
                return index;
            }
        }

        public void UpdateProgress(int index, int percentProgress)
        {
            lock (this.syncRoot)
            {
                // Indices past the end are ignored; a negative index makes the List indexer throw.
                if (index >= this.items.Count)
                    return;

                this.items[index].PercentProgress = percentProgress;
            }

            // Recomputed after this lock is released; UpdateProgress takes the lock again itself.
            UpdateProgress();
        }

        public void UpdateProgress()
        {
            int percentage;
            bool changed;
            lock (this.syncRoot)
            {
                double aggregate;
                // With no items the aggregate is 100, so an empty aggregator reads as complete.
                if (items.Any())
                {
                    // Weighted average: weights 1 and 3 at 100% and 0% give (100 * 1 + 0 * 3) / 4
                    // = 25.
                    aggregate = items.Aggregate(0d, (current, item) => current + item.PercentProgress * item.Weight);
                    aggregate /= totalWeight;
                }
                else
                    aggregate = 100;

                // Floored, so 99.9 reports 99, and 100 is reached only when every weighted slot is
                // full.
                percentage = (int)Math.Floor(aggregate);
                changed = percentage != lastPercentage;
                lastPercentage = percentage;
            }

            // Raised only when the floored percentage differs from the last one computed.
            if (changed)
                this.ProgressChanged?.Invoke(this, new ProgressEventArgs(percentage));
        }

        private class ProgressItem
        {
            public int Weight { get; set; }
            public int PercentProgress { get; set; }

        }
    }
}
