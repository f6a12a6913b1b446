/*
 * Defines a per-tap real-valued control on a BitmapType block, with a default of 0 and -99.9 and
 * 99.9 given to the base constructor. Its knob, built over suffixed FeedbackLegends, passes -25
 * and 25 instead of NaN in the two positions after the scale type. Offset snapshot storage and
 * offset-relative grouping complete it. UpdateHardware traces the value and calls IncreaseProcess
 * for the zero-based tap.
 */
using System.Diagnostics;
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class PathLayout : RealGenericFunction
    {
        public PathLayout(
            string name,
            int regular,
            AssignerRegularity regularity,
            int index,
            BitmapType block,
            string legendSuffix)
            : base(defaultValue, -99.9, 99.9, double.NaN, double.NaN, false)
        {
            this.block = block;

            // Bare first legend, then each legend with the suffix; an empty legend array throws on
            // taps[0].
            string[] taps = StandardLegends.FeedbackLegends;
            var legends = new string[taps.Length + 1];
            legends[0] = taps[0];
            for (int i = 0; i < taps.Length; i++)
            {
                legends[i + 1] = $"{taps[i]}{legendSuffix}";
            }

            var functionSelect = new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Scaled32, legends, this, false, ScaleType.Linear, -25, 25, 1, DisplayUnits.Absolute, KnobGenericAssignerFunction.LinkBehaviour.BehaveLikeControl, false, false);
            var storageFunctionSelect = new OffsetRealSnapshotStorageGenericStorage(this, this.block.AutoSection);
            var masterSlaveFunctionSelect = new OffsetRelativeMasterSlaveGenericGrouping(this);

            SetFunctions(functionSelect, storageFunctionSelect, masterSlaveFunctionSelect);

            // Index 1 gives tap 0.
            tapIndex = index - 1;
        }
        
        private readonly BitmapType block;
        private readonly int tapIndex;

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        protected override void UpdateHardware()
        {
            BitmapType.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiTapDelayFeedbackFunction: Update Hardware called with value {0}",  CurrentRealValue.RealValue);
            block.IncreaseProcess(tapIndex);
        }
    }
}
