/*
 * Defines the wet/dry mix control for the DiskStream block. The control is a linear percentage
 * knob from 0 to 100 that starts at 100. Its value is kept in the owner's AutoSection with offset
 * snapshot storage and uses offset-relative master/slave grouping. On each hardware update it
 * calls DiskStream.UpdateMix. That method divides the value by 100 and also recomputes the
 * crossover coefficients for the current sample rate.
 */
#region Using directives

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable once CheckNamespace

namespace AudioServer
{
    internal class FlangerBandsplitMixFunction : RealGenericFunction
    {
        private DiskStream block;

        /// <summary>
        /// A default of 100 percent becomes a mix of 1.0 in UpdateMix.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

        public FlangerBandsplitMixFunction(string name, int regular, AssignerRegularity regularity, int subIndex,
            DiskStream owner)
            : base(defaultValue, 0, 100, double.NaN, double.NaN, false)
        {
            block = owner;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                             DisplayAs.DisplayAsPercent, StandardLegends.FxMixLegends, this, false, ScaleType.Linear,
                             double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown,
                             KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d),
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
                "FlangerBandsplitMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            // UpdateMix also rewrites all seven crossover coefficients, not just the mix.
            block.UpdateMix();
        }
    }
}
