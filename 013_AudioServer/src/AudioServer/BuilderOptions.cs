/*
 * Holds the gain of one band as a real value that starts at 0, with -20 and 20 passed to the base
 * constructor. It stores a band index and a PathDictionary, and picks legends from an optional
 * caption. fontCount passes incoming real values, tagged with the band index, to CloseTeltanex.
 * ExitMenu sets grouped min and max bounds. UpdateHardware traces the value and calls
 * RegisterStream with the band index.
 */
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OptionsUtils;
using PRIRORA.Project;
using PRIRORA.Utils.Platform;

namespace AudioServer
{
    // Represents the gain controller for the Band involved
    internal class BuilderOptions : RealGenericFunction
    {
        /// <summary>
        /// The band index given at construction, read-only, used to tag values sent to the
        /// PathDictionary.
        /// </summary>
        public int DisconnectPage
        {
            get { return idCollection; }
        }

        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(0);

        private readonly PathDictionary captionDisposed;

        /// <summary>
        /// Fallback legend used when no caption is given.
        /// </summary>
        private static readonly string[] lockList = new[] { "Gain" };
        /// <summary>
        /// Templates whose {0} slot is filled by the caption passed to GetLegends.
        /// </summary>
        private static readonly FormattedLegendCache nextLock = new FormattedLegendCache(new[] { "Gain", "Gn {0}", "Gain {0}" });

        private readonly int idCollection;

        public BuilderOptions(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, int nodeLength, string nextReason, PathDictionary parentQuery)
            : base(currentCancel, -20, 20, double.NaN, double.NaN)
        {
            captionDisposed = parentQuery;
            idCollection = nodeLength;

            // A null or empty caption gives the fixed "Gain" legend. Any other caption goes
            // through the formatted templates.
            string[] legends = string.IsNullOrEmpty(nextReason) ? lockList : nextLock.GetLegends(nextReason);

            SetFunctions(new MenuSite(queryHeader, currentKeywords, firstUserData, timerMap,
                                      DisplayAs.Control, legends, this),
                         new OffsetRealSnapshotStorageGenericStorage(this, parentQuery.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        private void QuoteStream()
        {
        }

        /// <summary>
        /// Sets the band levels.
        /// </summary>
        internal void ExitMenu(double queryHeader, double currentKeywords)
        {
            // Set new min, max, no min or max
            SetGroupedMinMax(queryHeader, currentKeywords, null, null);
        }

        /// <summary>
        /// Passes a new gain value for this band to the hardware.
        /// </summary>
        /// <param name="queryHeader">New value to set</param>
        public void fontCount(ValueEventArgs queryHeader)
        {
            // Only real values are forwarded. Any other ValueEventArgs type fails the cast.
            var realValueEventArgs = queryHeader as RealValueEventArgs;
            if (realValueEventArgs == null)
            {
                // A non-real value is dropped silently, with no trace.
                return;
            }

            captionDisposed.CloseTeltanex(DisconnectPage, realValueEventArgs);
        }

        /// <summary>
        /// Updates the hardware with the new group state.
        /// </summary>
        protected override void UpdateHardware()
        {
            TeltanexFactory.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "MEQGainFunction: Update Hardware called with value {0}", CurrentRealValue);
            // Only the band index is passed here, not the current value.
            captionDisposed.RegisterStream(idCollection);
        }
    }
}
