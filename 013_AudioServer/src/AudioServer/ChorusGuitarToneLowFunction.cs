/*
 * A 0 to 100 knob function for the chorus low tone that a ResourceStream block creates and stores
 * as one of its child functions. SetFunctions attaches three parts: a knob assigner with short
 * labels, snapshot storage bound to the block's AutoSection, and relative master-slave grouping.
 * When the value goes to hardware, the function traces it and asks the owning block to recompute
 * its low-shelf taps.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    internal class ChorusGuitarToneLowFunction : RealGenericFunction
    {
        private static readonly String[] nextUri = new[] { "LoTn", "Lo Tone" };

        /// <summary>
        /// The default of 50 is the centre of the knob, which RegisterStream maps to 0 dB, so the
        /// shelf starts flat.
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(50.0);

        private ResourceStream reasonInitialized;

        public ChorusGuitarToneLowFunction(string nameToken, int reasonCount,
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
                "ChorusGuitarToneLowFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            this.reasonInitialized.RegisterStream();
        }
    }
}
