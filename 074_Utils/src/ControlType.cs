/*
 * Combines the progress of several weighted participants into one overall percentage and raises
 * propStoreMap whenever the floored value changes. A caller registers each participant with
 * CloneOptions, keeps the returned index, and reports through CopyComponent(index, percent). Both
 * paths end in the parameterless CopyComponent, which recomputes the total under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class ControlType
    {
        private class Participant
        {
            public int Weight { get; set; }
            public int PercentProgress { get; set; }
        }

        public event EventHandler<ServerQueue> propStoreMap;

        private int totalWeight = 0;
        private readonly object syncRoot = new object();
        private readonly List<Participant> participants = new List<Participant>();
        /// <summary>
        /// Starts at -1 so the first recomputation always raises the event, even when the result is
        /// 0.
        /// </summary>
        private int lastProgress = -1;

        public int CloneOptions(int weight = 1)
        {
            lock (syncRoot)
            {
                var returnValue = participants.Count;
                participants.Add(new Participant { PercentProgress = 0, Weight = weight });

                totalWeight += weight;

                // A new participant starts at 0 percent and can lower the overall value, so the
                // value is recomputed at once.
                CopyComponent();

                return returnValue;
            }
        }

        /// <summary>
        /// Called when a participant reports progress
        /// </summary>
        /// <param name="index">Index of the participant</param>
        /// <param name="percentProgress">Percent progress of the participant</param>
        public void CopyComponent(int index, int percentProgress)
        {
            lock (syncRoot)
            {
                // An index that was never handed out is ignored.
                if (index >= participants.Count)
                    return;

                participants[index].PercentProgress = percentProgress;
            }

            CopyComponent();
        }

        /// <summary>
        /// Recalculates the overall progress and notifies listeners when it changes
        /// </summary>
        public void CopyComponent()
        {
            int newProgress;
            bool notify;
            lock (syncRoot)
            {
                double weightedSum;

                // With no participants the overall progress counts as 100.
                if (participants.Any())
                {
                    // This is a weighted mean: weights 1 and 3 at 50 and 100 percent give (50 +
                    // 300) / 4 = 87.5, which is floored to 87.
                    weightedSum = participants.Aggregate(0.0, (current, x) => current + x.PercentProgress * x.Weight);
                    weightedSum /= totalWeight;
                }
                else
                    weightedSum = 100.0;

                newProgress = (int)Math.Floor(weightedSum);

                notify = newProgress != lastProgress;
                lastProgress = newProgress;
            }

            if (notify)
            {
                // The event is raised after the lock is released, so handlers run without holding
                // syncRoot.
                propStoreMap?.Invoke(this, new ServerQueue(newProgress));
            }
        }
    }
}
