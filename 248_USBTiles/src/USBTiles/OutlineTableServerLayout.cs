using System;
using PRIRORA.MeterSlotsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// A tile that displays the lowest level of all sources, at most zero decibels.
    /// </summary>
    public class OutlineTableServerLayout : PackageInvokerServerLayout
    {
        /// <summary>
        /// Zero decibels.
        /// </summary>
        private const double zeroLevel = 0;

        // The level, in decibels, used when the signal is zero.
        private const double silenceLevel = -1000;

        /// <summary>
        /// Initializes the tile.
        /// </summary>
        /// <param name="id">The ID of the tile.</param>
        /// <param name="regularity">The assigner regularity of the tile.</param>
        /// <param name="x">The X position of the tile.</param>
        /// <param name="y">The Y position of the tile.</param>
        /// <param name="settings">The tile settings.</param>
        /// <param name="display">The display on which this tile shows its value.</param>
        public OutlineTableServerLayout(string id, AssignerRegularity regularity, int x, int y, ConditionServerLayout settings, EditorInvokerServerLayout display)
            : base(id, regularity, x, y, settings, display)
        {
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

            // Get the lowest level.
            double? lowest = 0;
            bool invalid = false; // Whether any source has an invalid level.
            foreach (MeterEntry entry in this.cancelCache.MeterEntries)
            {
                double linear = AspectLayoutServerLayout.DeployIcon(entry);
                // NaN, negative values and exactly 9.0 are treated as invalid.
                if (double.IsNaN(linear) || linear == 9.0 || linear < 0.0)
                {
                    // Invalid level, so display no data.
                    invalid = true;
                    // The loop keeps scanning, but any invalid source blanks the tile afterwards.
                    continue;
                }
                double entryLevel = linear > 0.0
                    ? 20.0 * Math.Log10(linear)
                    : silenceLevel; // Used when the signal is zero.
                lowest = Math.Min((double)lowest, entryLevel);
            }
            if (invalid)
            {
                this.managerCount.UncheckMethod();
                return;
            }
            // An empty list of entries shows 0 dB.
            this.managerCount.GenerateDockingPane((double)lowest);
        }
    }
}
