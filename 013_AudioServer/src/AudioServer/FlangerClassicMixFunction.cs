/*
 * Defines the mix control for the AddinContext block. The control is a linear percentage knob from
 * 0 to 100 that starts at 100. Its value is kept in the owner's AutoSection with offset snapshot
 * storage and uses offset-relative master/slave grouping, like the band-split mix control.
 * Whenever the hardware is updated, it logs CurrentRealValue and then calls the owner's
 * RebuildPartition. The owner is left to read the current value back from this function.
 */
#region Using directives

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable once CheckNamespace

namespace AudioServer
{
    internal class FlangerClassicMixFunction : RealGenericFunction
    {
        private AddinContext block;

        /// <summary>
        /// Starts at 100 percent on the 0–100 scale set by the base constructor.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

        public FlangerClassicMixFunction(string name, int regular, AssignerRegularity regularity, int subIndex,
            AddinContext owner)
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
            AddinContext.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "FlangerClassicMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The value itself is not passed; the owner has to read CurrentRealValue back from
            // this function.
            block.RebuildPartition();
        }
    }
}
