/*
 * A 0 to 100 knob function for the chorus mid tone, created and stored by a ResourceStream block.
 * It carries three short labels, keeps snapshots in the block's AutoSection and takes part in
 * relative grouping. Its hardware update calls the block's DisableDevice, which turns the value
 * into peaking-filter taps centred at 3000 Hz.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    internal class VectorService : RealGenericFunction
    {
        private static readonly String[] nextUri = new[] { "MdTn", "MidTone", "Mid Tone" };

        /// <summary>
        /// DisableDevice maps the default of 50 to 0 dB and then writes the flat taps [1,0,0,0,0].
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(50.0);

        private ResourceStream reasonInitialized;

        public VectorService(string nameToken, int reasonCount,
            AssignerRegularity syncObjectLength, int activeKeywords, ResourceStream activeNames)
            : base(optionsToken, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
                    DisplayAs.DisplayAsReal, nextUri, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));

            this.reasonInitialized = activeNames;
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            ResourceStream.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "ChorusGuitarToneMidFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            this.reasonInitialized.DisableDevice();
        }
    }
}
