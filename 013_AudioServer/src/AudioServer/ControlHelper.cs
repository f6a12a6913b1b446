/*
 * Defines a per-tap real-valued control on a BitmapType block, with a default of 200 and 20 and
 * 16000 given to the base constructor. It is shown on a logarithmic Scaled16 knob. It uses
 * factor-based snapshot storage and factor-relative grouping where the linear tap controls use the
 * offset variants. The constructor builds suffixed legends from FreqLegends and registers the
 * three functions. UpdateHardware traces the value and calls EditDialog with the zero-based tap.
 */
using System.Diagnostics;
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class ControlHelper : RealGenericFunction
    {
        public ControlHelper(
            string name,
            int regular,
            AssignerRegularity regularity,
            int index,
            BitmapType block,
            string legendSuffix)
            : base(defaultValue, 20, 16000, double.NaN, double.NaN, false)
        {
            this.block = block;

            // Same legend scheme: ranges[0] appears once without and once with the suffix, so a
            // three-entry list yields four legends.
            string[] ranges = StandardLegends.FreqLegends;
            var legends = new string[ranges.Length + 1];
            legends[0] = ranges[0];
            for (int i = 0; i < ranges.Length; i++)
            {
                legends[i + 1] = $"{ranges[i]}{legendSuffix}";
            }

            var functionSelect = new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Scaled16, legends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 0.4, DisplayUnits.Absolute, KnobGenericAssignerFunction.LinkBehaviour.BehaveLikeControl, false, false);
            // Factor variants pair with the logarithmic scale chosen for the knob above.
            var storageFunctionSelect = new FactorRealSnapshotStorageGenericStorage(this, this.block.AutoSection);
            var masterSlaveFunctionSelect = new FactorRelativeMasterSlaveGenericGrouping(this);

            SetFunctions(functionSelect, storageFunctionSelect, masterSlaveFunctionSelect);

            // Index 1 maps to tap 0; the block methods receive the zero-based number.
            tapIndex = index - 1;
        }
        
        private readonly BitmapType block;
        private readonly int tapIndex;

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(200);

        protected override void UpdateHardware()
        {
            BitmapType.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiTapDelayFilterFrequencyFunction: Update Hardware called with value {0}",  CurrentRealValue.RealValue);
            block.EditDialog(tapIndex);
        }
    }
}
