/*
 * Defines a per-tap real-valued control on a BitmapType block, with a default of 20 and 0 and 100
 * given to the base constructor. It is displayed on a linear Scaled32 knob with suffixed
 * GainLegends. Construction matches the other linear tap controls: offset snapshot storage in the
 * block's AutoSection and offset-relative grouping, registered via SetFunctions, then the
 * one-based index converted to a tap. UpdateHardware traces the value and calls PublishConfig for
 * that tap.
 */
using System.Diagnostics;
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class DiskSet : RealGenericFunction
    {
        public DiskSet(
            string name,
            int regular,
            AssignerRegularity regularity,
            int index,
            BitmapType block,
            string legendSuffix)
            : base(defaultValue, 0, 100, double.NaN, double.NaN, false)
        {
            this.block = block;

            string[] gains = StandardLegends.GainLegends;
            var legends = new string[gains.Length + 1];
            // The bare first legend leads the list, followed by every legend with the suffix
            // appended.
            legends[0] = gains[0];
            for (int i = 0; i < gains.Length; i++)
            {
                legends[i + 1] = $"{gains[i]}{legendSuffix}";
            }

            var functionSelect = new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Scaled32, legends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Absolute, KnobGenericAssignerFunction.LinkBehaviour.BehaveLikeControl, false, false);
            var storageFunctionSelect = new OffsetRealSnapshotStorageGenericStorage(this, this.block.AutoSection);
            var masterSlaveFunctionSelect = new OffsetRelativeMasterSlaveGenericGrouping(this);
            SetFunctions(functionSelect, storageFunctionSelect, masterSlaveFunctionSelect);

            // Zero-based tap handed to PublishConfig; index 2 becomes tap 1.
            tapIndex = index - 1;
        }
        
        private readonly BitmapType block;
        private readonly int tapIndex;
        
        /// <summary>
        /// Static, so it exists before the base constructor call that receives it.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(20);

        protected override void UpdateHardware()
        {
            BitmapType.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiTapDelayGainFunction: Update Hardware called with value {0}",  CurrentRealValue.RealValue);
            block.PublishConfig(tapIndex);
        }
    }
}
