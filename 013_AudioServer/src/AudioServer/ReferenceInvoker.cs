/*
 * Provides the gain-range selector of the graphic EQ block: an enum function over
 * GraphicEQGainRange that defaults to dB12. It is shown as a switch under the three names in
 * nextUri, stored in snapshots and linked to a master. When the hardware is refreshed it calls the
 * owner's LoadFunction. That method turns the selected range into symmetric dB limits and applies
 * them to every band gain slider.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
    class ReferenceInvoker : EnumGenericFunction<GraphicEQGainRange>
    {
        private readonly WindowStream valuesToken;

        private static readonly EnumValueEventArgs<GraphicEQGainRange> lockMap = EnumValueEventArgs<GraphicEQGainRange>.GetEnumValueEventArgs(GraphicEQGainRange.dB12);
        /// <summary>
        /// Name variants for the assigner, ordered from shortest to longest.
        /// </summary>
        private static readonly string[] nextUri = {"GRng", "GainRnge", "Gain Range"};

        public ReferenceInvoker(string nameToken, AssignerRegularity reasonCount,
            Int32 syncObjectLength, Int32 activeKeywords, WindowStream activeNames)
            : base(lockMap, null, false)
        {
            valuesToken = activeNames;

            SetFunctions(new EnumGenericAssignerFunction<GraphicEQGainRange>(nameToken, reasonCount, syncObjectLength,
                activeKeywords, nextUri, this, DisplayAs.DisplayAsSwitch),
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        // refresh non-slider controllers to make sure that any target control (switch) has the right value to start with
        protected override void UpdateHardware()
        {
            PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MEQGainRangeFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
                
            // comm. locked when called
            valuesToken.LoadFunction();
        }
    }
}
