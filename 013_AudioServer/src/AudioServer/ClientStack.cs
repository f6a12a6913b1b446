/*
 * Defines a per-tap real-valued control on a BitmapType block, with a default of 0 and 0 and 100
 * given to the base constructor. The constructor derives the knob's legends from ModDepthLegends
 * plus a caller-given suffix. It then wires the knob, offset snapshot storage and offset-relative
 * grouping through SetFunctions, and turns the one-based index into a tap number. UpdateHardware
 * traces the value and calls InsertAction on the block for that tap.
 */
using System.Diagnostics;
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class ClientStack : RealGenericFunction
    {
        public ClientStack(
            string name,
            int regular,
            AssignerRegularity regularity,
            int index,
            BitmapType block,
            string legendSuffix)
            : base(defaultValue, 0, 100, double.NaN, double.NaN, false)
        {
            // Must be set before the storage below reads this.block.AutoSection, or that read
            // fails with a null reference.
            this.block = block;

            // Entry 0 is copied bare, then every entry gets the suffix, so N legends become N+1:
            // [A, B] with suffix "1" gives [A, A1, B1]. An empty legend array throws at
            // modulationDepths[0].
            string[] modulationDepths = StandardLegends.ModDepthLegends;
            var legends = new string[modulationDepths.Length + 1];
            legends[0] = modulationDepths[0];
            for (int i = 0; i < modulationDepths.Length; i++)
            {
                legends[i + 1] = $"{modulationDepths[i]}{legendSuffix}";
            }

            var functionSelect = new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Scaled32, legends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Absolute, KnobGenericAssignerFunction.LinkBehaviour.BehaveLikeControl, false, false);
            var storageFunctionSelect = new OffsetRealSnapshotStorageGenericStorage(this, this.block.AutoSection);
            var masterSlaveFunctionSelect = new OffsetRelativeMasterSlaveGenericGrouping(this);
            SetFunctions(functionSelect, storageFunctionSelect, masterSlaveFunctionSelect);

            // One-based index to zero-based tap: index 1 gives tap 0, and index 0 would give -1.
            tapIndex = index - 1;
        }
        
        private readonly BitmapType block;
        private readonly int tapIndex;

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        protected override void UpdateHardware()
        {
            BitmapType.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiTapDelayModDepthFunction: Update Hardware called with value {0}",  CurrentRealValue);
            block.InsertAction(tapIndex);
        }
    }
}
