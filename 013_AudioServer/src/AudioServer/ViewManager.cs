/*
 * A 0 to 100 knob function for the chorus high tone, created and stored by a ResourceStream block.
 * It uses short labels, snapshot storage in the block's AutoSection and relative grouping. When
 * its value goes to hardware, it calls ChangeIcon on the block, which builds peaking-filter taps
 * centred at 7000 Hz.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    internal class ViewManager : RealGenericFunction
    {
        private static readonly String[] nextUri = new[] { "HiTn", "Hi Tone" };

        /// <summary>
        /// The default of 50 is the centre of the range, which ChangeIcon treats as 0 dB and
        /// answers with flat taps.
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(50.0);

        private ResourceStream reasonInitialized;

        public ViewManager(string nameToken, int reasonCount,
            AssignerRegularity syncObjectLength, int activeKeywords, ResourceStream activeNames)
            : base(optionsToken, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.reasonInitialized = activeNames;
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
                    DisplayAs.DisplayAsReal, nextUri, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            ResourceStream.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "ChorusGuitarToneHighFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            this.reasonInitialized.ChangeIcon();
        }
    }
}
