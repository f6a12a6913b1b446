namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class StoreDesigner
    {
        private int totalWeight;
        private readonly object syncRoot = new object();
        private readonly List<ActionInfo> actions = new List<ActionInfo>();
        private int lastPercent = -1;
        public StoreDesigner()
        {
        }

        public event EventHandler<PaneProvider> lastId;

        /// <summary>
        /// Joins a new action to the in progress pool.
        /// </summary>
        /// <param name="weight">weight of the action.</param>
        /// <returns>action handle.</returns>
        public int JoinMemory(int weight = 1)
        {
            int handle;
            lock (syncRoot)
            {
                // Handles are list indexes; actions are never removed, so they stay valid.
                handle = actions.Count;
                actions.Add(new ActionInfo { PercentProgress = 0, Weight = weight });
                totalWeight += weight;
            }
            UpdateDirectory();
            return handle;
        }

        /// <summary>
        /// Updates the progress of an action with a specific handle.
        /// </summary>
        /// <param name="handle">The handle of the action.</param>
        /// <param name="percentProgress">Percent progress.</param>
        public void UpdateDirectory(int handle, int percentProgress)
        {
            lock (syncRoot)
            {
                // Unknown higher handles are ignored; a negative handle throws.
                if (handle >= actions.Count)
                {
                    return;
                }
                actions[handle].PercentProgress = percentProgress;
            }
            UpdateDirectory();
        }

        /// <summary>
        /// Fires event to notify percent progress.
        /// </summary>
        public void UpdateDirectory()
        {
            int percent;
            bool changed;
            lock (syncRoot)
            {
                // Weighted mean; weights 1 and 3 at 100% and 0% give (100+0)/4 = 25. With no
                // actions it reports 100; a zero total weight gives NaN or infinity.
                double weightedPercent = actions.Any() ?
                        actions.Aggregate(0.0, (sum, item) => sum + (item.PercentProgress * item.Weight)) / totalWeight : 100;
                percent = (int)Math.Floor(weightedPercent);
                // The event fires only when the whole-number percent changes.
                changed = percent != lastPercent;
                lastPercent = percent;
            }

            if (changed)
            {
                // Raised outside the lock so handlers can call back into the tracker.
                EventHandler<PaneProvider> handler = lastId;
                if (handler != null)
                {
                    handler(this, new PaneProvider(percent));
                }
            }
        }

        /// <summary>
        /// action info
        /// </summary>
        private class ActionInfo
        {
            private int weight;
            private int percentProgress;
            /// <summary>
            /// Gets or sets the weight.
            /// </summary>
            /// <value>
            /// The weight.
            /// </value>
            public int Weight
            {
                get
                {
                    return weight;
                }
                set
                {
                    weight = value;
                }
            }

            /// <summary>
            /// Gets or sets the percent progress.
            /// </summary>
            /// <value>
            /// The percent progress.
            /// </value>
            public int PercentProgress
            {
                get
                {
                    return percentProgress;
                }
                set
                {
                    percentProgress = value;
                }
            }
        }
    }
}
