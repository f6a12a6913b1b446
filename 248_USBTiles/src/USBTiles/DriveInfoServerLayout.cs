using System;
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// This tile displays the peak level with meter ballistics and the average level.
    /// </summary>
    public class DriveInfoServerLayout : PackageInvokerServerLayout
    {
        // The meter display type whose ballistics move the displayed peak.
        private const MeterDisplayType ballisticsType = MeterDisplayType.Medium;

        // The displayed peak level, in decibels.
        private double displayedPeak;

        // Indicates whether the limit has been exceeded by any source on this tile.
        private bool limitExceeded;

        // Timestamp of the last update, used to scale the ballistics.
        private long lastTimestamp;

        /// <summary>
        /// The lowest peak level shown, as a linear value.
        /// </summary>
        private readonly double minimumPeak;

        /// <summary>
        /// The highest peak level shown, as a linear value.
        /// </summary>
        private readonly double maximumPeak;

        /// <summary>
        /// The level, in decibels, shown when there is no signal.
        /// </summary>
        private readonly double floorLevel;

        /// <summary>
        /// Initializes the tile.
        /// </summary>
        /// <param name="id">The ID of the tile.</param>
        /// <param name="regularity">The assigner regularity of the tile.</param>
        /// <param name="x">The X position of the tile.</param>
        /// <param name="y">The Y position of the tile.</param>
        /// <param name="settings">The tile settings.</param>
        /// <param name="display">The display on which this tile shows its value.</param>
        public DriveInfoServerLayout(string id, AssignerRegularity regularity, int x, int y, ConditionServerLayout settings, EditorInvokerServerLayout display)
            : base(id, regularity, x, y, settings, display)
        {
            // This converts decibels to a linear value as 10^(dB/20). For example, -60 dB gives
            // 0.001 and 0 dB gives 1.
            minimumPeak = Math.Pow(10.0, 0.05 * settings.DeployIcon);
            maximumPeak = Math.Pow(10.0, 0.05 * settings.PrintStub);
            this.floorLevel = settings.DisconnectAspect;
            this.displayedPeak = this.floorLevel;
            this.limitExceeded = false;
        }

        /// <summary>
        /// Stores the meter information and resets the displayed peak.
        /// </summary>
        /// <param name="e">The arguments provided when preparing this screen tile.</param>
        public override void Prepare(PrepareEventArgs e)
        {
            base.Prepare(e);
            // Each prepare restarts the displayed peak from the floor level.
            this.displayedPeak = this.floorLevel;
        }

        /// <summary>
        /// Event handler for data sources.
        /// </summary>
        public override void ListActivator()
        {
            // Display no data if the output is invalid or there is no meter data.
            if (this.cancelCache == null || this.filterPosition != OutputValidity.ValidData)
            {
                this.managerCount.UncheckMethod();
                return;
            }

            // Both values start at the floor, so nothing shown ever goes below it.
            double peak = this.floorLevel; // Highest peak of all sources.
            double average = this.floorLevel; // Highest average of all sources.

            this.limitExceeded = false;

            // Compute the peak and average levels of each source.
            foreach (MeterEntry entry in this.cancelCache.MeterEntries)
            {
                double[] values = AspectLayoutServerLayout.PrintStub(entry);

                double entryPeak; // The peak level of this source, in decibels.
                // Log10 of zero or a negative number is not finite, so such readings and NaN use
                // the floor level.
                if (double.IsNaN(values[0]) || values[0] <= 0.0)
                {
                    entryPeak = this.floorLevel;
                }
                else
                {
                    double linearPeak = values[0];

                    // Limit to the displayed range.
                    if (linearPeak < minimumPeak)
                    {
                        // Going just below the minimum puts the value slightly under the lowest
                        // level. With a -60 dB minimum it is about -60.0000087 dB.
                        linearPeak = minimumPeak - 1e-9; // Just below the lowest.
                    }
                    else if (linearPeak > maximumPeak)
                    {
                        linearPeak = maximumPeak;
                    }

                    entryPeak = 20.0 * Math.Log10(linearPeak);
                }

                double entryAverage; // The average level of this source, in decibels.
                // Unlike the peak, the average is not limited to the displayed range.
                if (double.IsNaN(values[1]) || values[1] <= 0.0)
                {
                    entryAverage = this.floorLevel;
                }
                else
                {
                    entryAverage = 20.0 * Math.Log10(values[1]);
                }

                peak = Math.Max(peak, entryPeak);
                average = Math.Max(average, entryAverage);
                // Once one source is over the limit, the remaining sources are not checked. The
                // flag is reset on every call.
                if (!this.limitExceeded)
                {
                    this.limitExceeded = AspectLayoutServerLayout.DisconnectAspect(entry);
                }
            }

            // Move the displayed peak towards the new peak at the rate given by the ballistics.
            long now = Stopwatch.GetTimestamp();
            // On the first call lastTimestamp is 0, so the elapsed time is large. The clamps below
            // then bring the displayed peak straight to the new peak.
            double elapsedSeconds = (double)(now - this.lastTimestamp) / Stopwatch.Frequency;
            this.lastTimestamp = now;
            bool rising = peak >= this.displayedPeak;
            // The ballistics give a rate per second that depends on direction and the current
            // level. Multiplying by the elapsed seconds turns it into a step.
            double step = ImageScopeServerLayout.CloseFunction(rising, this.displayedPeak, ballisticsType);
            step *= elapsedSeconds;

            if (rising)
            {
                // These clamps keep the step from passing the target. The Max branch assumes a
                // falling step is negative.
                step = Math.Min(step, peak - this.displayedPeak);
            }
            else
            {
                step = Math.Max(step, peak - this.displayedPeak);
            }
            this.displayedPeak += step;
            this.managerCount.GenerateDockingPane(this.displayedPeak, average, this.limitExceeded);
        }
    }
}
