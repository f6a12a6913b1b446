/*
 * Combines several weighted steps into one overall percentage and raises ProgressChanged only when
 * that whole-number percentage changes. Steps are registered with AddStep, which returns the index
 * used later with SetStepProgress. Every change recomputes the weighted average. All shared state
 * is guarded by syncRoot, while the event is raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class ProgressAggregator
    {
        private readonly object                       syncRoot = new object();
        private readonly List<Step> steps = new List<Step>();
        /// <summary>
        /// Running sum of all step weights; it is the divisor of the weighted average.
        /// </summary>
        private          int                          totalWeight;
        /// <summary>
        /// Starts at -1 so that the first computed value, even 0, always differs and raises the
        /// event.
        /// </summary>
        private          int                          lastPercent = -1;

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        private class Step
        {
            public int Weight { get; set; }
            public int        PercentProgress { get; set; }
        }

        public int AddStep(int weighting = 1)
        {
            int result;
            lock (syncRoot)
            {
                // The index is the step's position in the list, so indices are assigned 0, 1, 2 in
                // call order.
                result = steps.Count;
                steps.Add( new Step
                {
                    PercentProgress = 0,
                    Weight = weighting
                } );

                totalWeight += weighting;
                // A new step starts at 0 percent, so adding one can lower the overall figure and
                // fire an event.
                UpdateProgress();
            }

            return result;
        }

        public void SetStepProgress( int stepNum, int percent )
        {
            lock (syncRoot)
            {
                // Indices past the end are ignored; a negative index still reaches the list and
                // throws.
                if( stepNum >= steps.Count )
                    return;

                // The percent is stored unclamped, so values above 100 or below 0 skew the
                // average.
                steps[stepNum].PercentProgress = percent;
            }

            UpdateProgress();
        }

        public void UpdateProgress()
        {
            int      percentResult;
            bool     sendEvent;

            lock (syncRoot)
            {
                if (steps.Any( ))
                {
                    // Weights 1 and 3 at 100 and 50 percent give (100 + 150) / 4 = 62.5, floored
                    // to 62.
                    double sum = steps.Aggregate( 0.0, AddWeightedProgress );
                    sum /= totalWeight;
                    percentResult = (int)Math.Floor( sum );
                } 
                else
                {
                    // With no steps registered the aggregate counts as finished.
                    percentResult = 100;
                }

                sendEvent     = ( percentResult != lastPercent );
                lastPercent          = percentResult;
            }

            // Raising the event outside the lock keeps handlers from running while syncRoot is
            // held.
            if( sendEvent )
            {
                var handler = ProgressChanged;
                handler?.Invoke( this, new ProgressEventArgs( percentProgress: percentResult ) );
            }
        }

        private static double AddWeightedProgress(double valueSoFar, Step value)
        {
            return valueSoFar + value.PercentProgress * value.Weight;
        }
    }
}
