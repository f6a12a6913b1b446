/*
 * Defines the modulation-depth control for the DiskStream block. The control is a linear
 * percentage knob from 0 to 100 that starts at 50. Its value is kept in the owner's AutoSection
 * with offset snapshot storage and grouped through offset-relative master/slave grouping. Each
 * hardware update calls DiskStream.UpdateModDepth. That method scales the percentage into the
 * process's LFO depth, where 100 percent gives 0.5.
 */
#region Using directives

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable once CheckNamespace

namespace AudioServer
{
    internal class FlangerBandsplitModDepthFunction : RealGenericFunction
    {
        private DiskStream block;

        /// <summary>
        /// The default of 50 percent becomes an LFO depth of 0.25 after UpdateModDepth halves the
        /// fraction.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50);

        public FlangerBandsplitModDepthFunction(string name, int regular, AssignerRegularity regularity,
            int subIndex, DiskStream owner)
            : base(defaultValue, 0, 100, double.NaN, double.NaN, false)
        {
            block = owner;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                             DisplayAs.DisplayAsPercent, StandardLegends.ModDepthLegends, this, false, ScaleType.Linear, double.NaN,
                             double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent,
                             false, false, 1d),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void Configure()
        {
            // No configuration
        }

        protected override void UpdateHardware()
        {
            DiskStream.TraceLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "FlangerBandsplitModDepthFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The owner reads CurrentRealValue back itself under its lock, and writes nothing
            // while its DSP process is null.
            block.UpdateModDepth();
        }
    }
}
