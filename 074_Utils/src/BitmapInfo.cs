/*
 * Combines several weighted progress entries into one whole-number percentage and raises
 * sessionCount only when that number changes. HideActivity adds an entry at 0 and returns its
 * index, which callers pass to DetachPane(int, int) to set that entry's percent. Both recompute
 * through DetachPane(), and one lock guards the list and the weight total.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class BitmapInfo
    {
        private readonly object sessionPosition = new object();
        private readonly List<DeploymentHelper> rootUri = new List<DeploymentHelper>();
        public event EventHandler<TextFileLoader> sessionCount;
        /// <summary>
        /// Starts at -1 so the first recalculation always raises the event, even at 0.
        /// </summary>
        private int optionsInitialized = -1;
        private int syncObjectCache;

        public int HideActivity(int sessionPosition = 1)
        {
            lock (this.sessionPosition)
            {
                var num = rootUri.Count;
                rootUri.Add(new DeploymentHelper { PercentProgress = 0, Weight = sessionPosition });
                syncObjectCache += sessionPosition;
                DetachPane();
                return num;
            }
        }

        public void DetachPane(int sessionPosition, int rootUri)
        {
            lock (this.sessionPosition)
            {
                // Indexes past the end are ignored without recalculating.
                if (sessionPosition >= this.rootUri.Count)
                {
                    return;
                }
                this.rootUri[sessionPosition].PercentProgress = rootUri;
            }
            DetachPane();
        }

        public void DetachPane()
        {
            int num;
            bool flag;
            lock (sessionPosition)
            {
                double result;
                if (rootUri.Any())
                {
                    // Weighted average: weights 1 and 3 with progress 100 and 0 give 100 / 4 = 25.
                    result = rootUri.Aggregate(0.0, (sessionPosition, rootUri) => sessionPosition + rootUri.PercentProgress * rootUri.Weight);
                    result /= syncObjectCache;
                }
                else
                {
                    // No entries counts as complete.
                    result = 100.0;
                }
                num = (int)Math.Floor(result);
                flag = (num != optionsInitialized);
                optionsInitialized = num;
            }
            // The event is raised after leaving the lock, so handlers do not run while it is held.
            if (flag)
            {
                var num2 = sessionCount;
                num2?.Invoke(this, new TextFileLoader(num));
            }
        }

        private class DeploymentHelper
        {
            public int Weight { get; set; }

            public int PercentProgress { get; set; }
        }
    }
}
