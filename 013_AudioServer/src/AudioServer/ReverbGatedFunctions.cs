/*
 * Defines the four controls that feed OutlineEditor's gated reverb. Each is a real-valued generic
 * function with its own default and range. Each has a knob assigner whose display mode (time, gain
 * or plain real) and legends suit the parameter, snapshot storage tied to the owner's AutoSection,
 * and relative grouping. UpdateHardware logs through OutlineEditor's trace source and calls the
 * owner's updater for that parameter, which reads the value back and converts it.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Gate-time control with range 10 to 2000 and default 120, shown as a time; the owner writes
    /// it to GateTime as 10^(v / 100).
    /// </summary>
    class BuilderInfo : RealGenericFunction
    {
        private OutlineEditor block;

        /// <summary>
        /// The base receives the default value followed by the lower and upper bounds.
        /// </summary>
        public BuilderInfo(string name, int number, AssignerRegularity regularity, int index, OutlineEditor owner) : base(DefaultValue, 10, 2000)
        {
            block = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsTime, StandardLegends.ReverbGateTimeLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            OutlineEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedGateTimeFunction: Update Hardware called with value {0}", CurrentRealValue);
            block.HideContext();
        }
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(120);
    }

    /// <summary>
    /// Release control with range 50 to 500 and default 120, shown as a time; its default maps to
    /// about 15.85.
    /// </summary>
    class TeltanexToken : RealGenericFunction
    {
        private OutlineEditor block;

        public TeltanexToken(string name, int number, AssignerRegularity regularity, int index, OutlineEditor owner) : base(DefaultValue, 50, 500)
        {
            block = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsTime, StandardLegends.DynReleaseLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            OutlineEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedGateReleaseTimeFunction: Update Hardware called with value {0}", CurrentRealValue);
            // ChangeCondition is OutlineEditor's release updater and converts with 10^(v / 100).
            block.ChangeCondition();
        }
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(120);
    }

    /// <summary>
    /// Threshold control with range -60 to 0 and default -30, shown as a gain. The owner writes 0
    /// at exactly -60 and 10^((v − 60) / 60) elsewhere.
    /// </summary>
    class TeltanexSet : RealGenericFunction
    {
        private OutlineEditor block;

        public TeltanexSet(string name, int number, AssignerRegularity regularity, int index, OutlineEditor owner) : base(DefaultValue, -60, 0)
        {
            block = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsGain, StandardLegends.DynThresholdLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            OutlineEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedGateThresholdFunction: Update Hardware called with value {0}", CurrentRealValue);
            block.DisableNode();
        }
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(-30.0);
    }

    /// <summary>
    /// Mix control with range 0 to 100 and default 100.
    /// </summary>
    class WindowSerializer : RealGenericFunction
    {
        private OutlineEditor block;

        public WindowSerializer(string name, int number, AssignerRegularity regularity, int index, OutlineEditor owner) : base(DefaultValue, 0, 100)
        {
            block = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsReal, StandardLegends.FxMixLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            OutlineEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            // This calls OutlineEditor's RebuildPartition, which shares its name with
            // ContextInvoker's mix updater but writes to the gated process.
            block.RebuildPartition();
        }
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100.0);
    }

}
