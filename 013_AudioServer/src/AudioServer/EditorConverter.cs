/*
 * Selects the EQ gain range from the GraphicEQGainRange values, starting at TwelveDecibel. The
 * constructor wires an enum assigner shown as a list box with three legends, snapshot storage in
 * the PathDictionary's AutoSection, and link-to grouping. UpdateHardware traces the chosen value
 * and calls DeployPage on the stored PathDictionary.
 */
using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OptionsUtils;
using PRIRORA.Project;

namespace AudioServer
{
    // Represents the gain range selector of the EQ
    internal class EditorConverter : EnumGenericFunction<GraphicEQGainRange>
    {
        /// <summary>
        /// A static start value shared by every instance.
        /// </summary>
        private static readonly EnumValueEventArgs<GraphicEQGainRange> containerToken = new EnumValueEventArgs<GraphicEQGainRange>(GraphicEQGainRange.TwelveDecibel);

        /// <summary>
        /// Three legend strings given to the list-box assigner.
        /// </summary>
        private static readonly string[] childSession = new string[] { "GRng", "GainRnge", "Gain Range" };

        private readonly PathDictionary captionDisposed;

        public EditorConverter(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, PathDictionary nodeLength)
            : base(containerToken, null, false)
        {
            // Stored for UpdateHardware. Its AutoSection also backs snapshot storage.
            captionDisposed = nodeLength;

            SetFunctions(new EnumGenericAssignerFunction<GraphicEQGainRange>(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this, DisplayAs.ListBox),
                new SnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        /// <summary>
        /// Updates the hardware with the new group state.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Logs the enum value at Verbose level before calling the hardware.
            TeltanexFactory.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "MEQGainRangeFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            captionDisposed.DeployPage();
        }
    }
}
