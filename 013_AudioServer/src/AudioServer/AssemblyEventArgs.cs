/*
 * Defines the modulation-rate control for the DiskStream block. The control is a real-valued knob
 * shown as a frequency on a logarithmic scale, ranging from 0.01 to 10 and starting at 0.08. Its
 * value is kept in the owner's AutoSection snapshot storage and follows master/slave linking.
 * Whenever the hardware must be refreshed, it hands off to DiskStream.UpdateModRate, which turns
 * the rate into a per-sample LFO step.
 */
#region Using directives

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable once CheckNamespace

namespace AudioServer
{
    internal class AssemblyEventArgs : RealGenericFunction
    {
        private readonly DiskStream block;

        /// <summary>
        /// The initial rate is 0.08. At a 48000 Hz sample rate this gives an LFO step of about
        /// 1.67e-6 per sample in UpdateModRate.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.08);

        public AssemblyEventArgs(string name, int regular, AssignerRegularity regularity,
            int subIndex, DiskStream owner)
            : base(defaultValue, 0.01, 10.0, double.NaN, double.NaN, false)
        {
            block = owner;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                             DisplayAs.DisplayAsFreq, StandardLegends.ModRateLegends, this, false, ScaleType.Logarithmic, double.NaN,
                             double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent,
                             false, false, 1d),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private void Configure()
        {
            // No configuration
        }

        protected override void UpdateHardware()
        {
            DiskStream.TraceLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "FlangerBandsplitModRateFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The owner reads CurrentRealValue back itself and divides it by the current sample
            // rate, so only a notification is needed here.
            block.UpdateModRate();
        }
    }
}
