/*
 * Defines three settings of the auto-BPM block as generic functions, each bound to a ServerQueue
 * passed in at construction. Each constructor fixes a default and bounds through the base
 * constructor. It then calls SetFunctions with three parts: a control-surface assigner, snapshot
 * storage on the block's AutoSection, and master/slave linking. Each UpdateHardware override calls
 * one method on the stored block and passes no value along. The block therefore has to read the
 * function's current value itself.
 */
#pragma warning disable 1591

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class SensitivityGenericFunction : RealGenericFunction
    {
        /// <summary>
        /// The default of 50 is the middle of the 0 to 100 bounds given to the base constructor,
        /// and the knob shows it as a percent.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(50d);

        private readonly ServerQueue block;

        public SensitivityGenericFunction(string name, AssignerRegularity regularity, int regular, int index, ServerQueue block)
            : base(DefaultValue, 0d, 100d, double.NaN, double.NaN, false)
        {
            this.block = block;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    name, regularity, regular, index,
                    DisplayAs.DisplayAsPercent,
                    PRIRORA.DisplayUtils.StandardLegends.SensitivityLegends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN, double.NaN, 1d,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Auto,
                    false, false, 1d),
                new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Only UnregisterPane on the block is called here, so anything that follows a sensitivity
        /// change has to happen inside that call.
        /// </summary>
        protected override void UpdateHardware()
        {
            block.UnregisterPane();
        }
    }

    internal class SignalTypeEnumGenericFunction : EnumGenericFunction<AutoBpmSignalType>
    {
        /// <summary>
        /// These are the legends for the enum assigner, shortest first, and the processing block
        /// builds its cycle switch from the same two strings.
        /// </summary>
        private static readonly string[] Legends = { "Type", "Signal Type" };
        /// <summary>
        /// Any value other than COMPLEX, this default included, makes the processing block's
        /// UpdateUseFreqDomain keep sensitivity valid and write false to UseFreqDomain.
        /// </summary>
        private static readonly EnumValueEventArgs<AutoBpmSignalType> DefaultValue =
            EnumValueEventArgs<AutoBpmSignalType>.GetEnumValueEventArgs(AutoBpmSignalType.SimplePercussive);

        private readonly ServerQueue block;

        public SignalTypeEnumGenericFunction(string name, AssignerRegularity regularity, int regular, int index, ServerQueue block)
            : base(DefaultValue, null, false)
        {
            this.block = block;
            SetFunctions(
                new EnumGenericAssignerFunction<AutoBpmSignalType>(name, regularity, regular, index, Legends, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // The change goes to the block's SortTeltanex without the new enum value, so that
            // method must read CurrentEnumValue itself.
            block.SortTeltanex();
        }
    }

    internal class SmoothingGenericFunction : RealGenericFunction
    {
        /// <summary>
        /// These are three legends of increasing length for the smoothing knob.
        /// </summary>
        private static readonly string[] Legends = { "Smth", "Smooth", "Smoothing" };
        /// <summary>
        /// This uses the same 0 to 100 percent scale as sensitivity; the processing block divides
        /// by 100 before writing, so the default 50 reaches the process as 0.5.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(50d);

        private readonly ServerQueue block;

        public SmoothingGenericFunction(string name, AssignerRegularity regularity, int regular, int index, ServerQueue block)
            : base(DefaultValue, 0d, 100d, double.NaN, double.NaN, false)
        {
            this.block = block;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    name, regularity, regular, index,
                    DisplayAs.DisplayAsPercent,
                    Legends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN, double.NaN, 1d,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Auto,
                    false, false, 1d),
                new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            block.OpenServer();
        }
    }
}
