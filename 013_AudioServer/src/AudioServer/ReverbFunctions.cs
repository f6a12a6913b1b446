/*
 * Defines the eight controls that feed ContextInvoker, one per reverb parameter. Each is a
 * real-valued generic function built with a default value and a range. Each wires up a knob
 * assigner with its own legends, snapshot storage tied to the owner's AutoSection, and relative
 * grouping. When the framework pushes a value to hardware, UpdateHardware logs through
 * ContextInvoker's shared trace source and calls the owner's matching updater. That updater reads
 * the value back and does the unit conversion, so the controls themselves convert nothing. The
 * non-partial classes keep the owner in a field named block, the partial ones in controlArgument.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Room-size control with range 0 to 100 and default 50, which the owner writes as 0.84.
    /// </summary>
    class FunctionProvider : RealGenericFunction
    {
        private ContextInvoker block;

        /// <summary>
        /// The knob assigner takes regularity before number, the reverse of this constructor's
        /// parameter order.
        /// </summary>
        public FunctionProvider(string name, int number, AssignerRegularity regularity, int index, ContextInvoker owner) : base(DefaultValue, 0, 100)
        {
            block = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsReal, StandardLegends.ReverbSizeLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            ContextInvoker.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenRoomSizeFunction: Update Hardware called with value {0}", CurrentRealValue);
            // Only the owner's room-size updater runs; it reads this control's value back through
            // the owner rather than receiving it.
            block.ShowResource();
        }
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(50.0);
    }
    partial class SelectionLoader : RealGenericFunction
    {
        /// <summary>
        /// Pre-delay control, default 1000 within MinPreDelay to MaxPreDelay. ContextInvoker passes
        /// its number as reasonCount and its regularity as syncObjectLength. The knob call below
        /// puts them back into its own regularity-then-number order.
        /// </summary>
        public SelectionLoader(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, ContextInvoker activeNames) : base(windowCount, MinPreDelay, MaxPreDelay)
        {
            controlArgument = activeNames;
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsReal, StandardLegends.ReverbPreDelayLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        private void DeployAssistant()
        {
        }
        protected override void UpdateHardware()
        {
            ContextInvoker.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenPreDelayFunction: Update Hardware called with value {0}", CurrentRealValue);
            // EnableProcess also reads the sample rate, so this same updater serves both knob
            // moves and sample-rate changes.
            controlArgument.EnableProcess();
        }
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(1000.0);
    }
    /// <summary>
    /// Mix control with range 0 to 100 and default 100, which the owner writes as 1.0.
    /// </summary>
    class AssistantScope : RealGenericFunction
    {
        private ContextInvoker block;

        public AssistantScope(string name, int number, AssignerRegularity regularity, int index, ContextInvoker owner) : base(DefaultValue, 0, 100)
        {
            block = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsReal, StandardLegends.FxMixLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            ContextInvoker.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            // Calls ContextInvoker's mix updater, which divides the value by 100.
            block.RebuildPartition();
        }
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100.0);
    }
    partial class ConnectionLoader : RealGenericFunction
    {
        /// <summary>
        /// Damping control with range 0 to 100 and default 100; its update calls RebuildAssistant.
        /// </summary>
        public ConnectionLoader(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, ContextInvoker activeNames) : base(windowCount, 0, 100)
        {
            controlArgument = activeNames;
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsReal, StandardLegends.ReverbDampingLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        private void DeployAssistant()
        {
        }
        protected override void UpdateHardware()
        {
            ContextInvoker.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenDampingFunction: Update Hardware called with value {0}", CurrentRealValue);
            controlArgument.RebuildAssistant();
        }
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(100.0);
    }
    /// <summary>
    /// Texture control with range 0 to 100 and default 0, which the owner's square law writes as 0.
    /// </summary>
    class TeltanexLayout : RealGenericFunction
    {
        private ContextInvoker block;

        public TeltanexLayout(string name, int number, AssignerRegularity regularity, int index, ContextInvoker owner) : base(DefaultValue, 0, 100)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsReal, StandardLegends.FxTextureLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
            block = owner;
        }
        protected override void UpdateHardware()
        {
            ContextInvoker.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenTextureFunction: Update Hardware called with value {0}", CurrentRealValue);
            // HidePath squares the fraction, so the DSP value grows slowly near the bottom of the
            // knob.
            block.HidePath();
        }
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
    }
    partial class StubInvoker : RealGenericFunction
    {
        /// <summary>
        /// Amount control with range 0 to 100 and default 100; IncreaseActivator cubes the fraction
        /// it derives from this value.
        /// </summary>
        public StubInvoker(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, ContextInvoker activeNames) : base(windowCount, 0, 100)
        {
            controlArgument = activeNames;
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsReal, StandardLegends.FxAmountLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        private void DeployAssistant()
        {
        }
        protected override void UpdateHardware()
        {
            ContextInvoker.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenAmountFunction: Update Hardware called with value {0}", CurrentRealValue);
            controlArgument.IncreaseActivator();
        }
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(100.0);
    }
    partial class MenuItemOptions : RealGenericFunction
    {
        /// <summary>
        /// HPF cutoff control with range 20 to 500, whose default 500 sits at the top of its range.
        /// </summary>
        public MenuItemOptions(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, ContextInvoker activeNames) : base(windowCount, 20, 500)
        {
            controlArgument = activeNames;
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsReal, StandardLegends.FreqLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        private void DeployAssistant()
        {
        }
        protected override void UpdateHardware()
        {
            ContextInvoker.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenHpfFreqFunction: Update Hardware called with value {0}", CurrentRealValue);
            // ShowView divides by the sample rate, so the DSP value written for one cutoff differs
            // between rates.
            controlArgument.ShowView();
        }
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(500);
    }
    partial class OutlineService : RealGenericFunction
    {
        /// <summary>
        /// LPF cutoff control with range 500 to 22000 and default 10000; its update calls
        /// ToggleView.
        /// </summary>
        public OutlineService(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, ContextInvoker activeNames) : base(windowCount, 500, 22000)
        {
            controlArgument = activeNames;
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsReal, StandardLegends.FreqLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        private void DeployAssistant()
        {
        }
        protected override void UpdateHardware()
        {
            ContextInvoker.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenLpfFreqFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The LPF range starts where the HPF range ends, at 500, so the two cutoffs can meet
            // but the lowpass cutoff can never be set below the highpass range.
            controlArgument.ToggleView();
        }
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(10000);
    }
}
