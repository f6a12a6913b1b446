using System;
using PRIRORA.MeterSlotsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Base class for tiles that show the highest or lowest level of all sources.
    /// </summary>
    public abstract class OutlineScopeServerLayout : PackageInvokerServerLayout
    {
        /// <summary>
        /// nextPropStore selects the highest level and syncObjectCache the lowest.
        /// </summary>
        public enum ImageContextServerLayout
        {
            nextPropStore,
            syncObjectCache
        }

        /// <summary>
        /// The level, in decibels, used when the signal is zero.
        /// </summary>
        private const double silenceLevel = -1000;

        // Indicates whether to show the highest or lowest level on this tile.
        private readonly ImageContextServerLayout selection;

        /// <summary>
        /// Initializes the tile.
        /// </summary>
        /// <param name="id">The ID of the tile.</param>
        /// <param name="regularity">The assigner regularity of the tile.</param>
        /// <param name="x">The X position of the tile.</param>
        /// <param name="y">The Y position of the tile.</param>
        /// <param name="settings">The tile settings.</param>
        /// <param name="display">The display on which this tile shows its value.</param>
        /// <param name="selection">Whether to show the highest or the lowest level of multiple sources.</param>
        protected OutlineScopeServerLayout(string id, AssignerRegularity regularity, int x, int y, ConditionServerLayout settings, EditorInvokerServerLayout display, ImageContextServerLayout selection)
            : base(id, regularity, x, y, settings, display)
        {
            this.selection = selection;
        }

        /// <summary>
        /// Event handler for data sources.
        /// </summary>
        public override void ListActivator()
        {
            // Display no data if the output is invalid or there is no meter data.
            if (this.cancelCache == null || this.cancelCache.MeterEntries == null || this.cancelCache.MeterEntries.Count == 0 || this.filterPosition != OutputValidity.ValidData)
            {
                this.managerCount.UncheckMethod();
                return;
            }

            // Find the highest or lowest level.
            double? level = null;
            foreach (MeterEntry entry in this.cancelCache.MeterEntries)
            {
                double linear = AspectLayoutServerLayout.DeployIcon(entry);

                // Give up if any source is invalid or negative.
                if (double.IsNaN(linear) || linear < 0.0)
                {
                    level = null;
                    break;
                }
                double entryLevel = linear > 0.0
                    ? 20.0 * Math.Log10(linear)
                    : silenceLevel;
                if (level == null)
                {
                    level = entryLevel;
                }
                else
                {
                    level = selection == ImageContextServerLayout.nextPropStore
                        ? Math.Max((double)level, entryLevel)
                        : Math.Min((double)level, entryLevel);
                }
            }

            // The value is null only after an invalid source, since the list is known to be
            // non-empty here.
            if (null == level)
            {
                this.managerCount.UncheckMethod();
                return;
            }

            this.managerCount.GenerateDockingPane((double)level);
        }
    }
}
