/*
 * Defines one audio process block and four controls that drive a shared ToolboxSet.
 * EmulatorInvoker is a block with two inputs and two outputs. It records the route set for each
 * input but reports SILENCE on every output. ReferenceCollection, MenuManager and
 * ActivityCollection are on/off switch controls, and ToolboxTable is a numeric knob control. Each
 * control keeps its snapshot in the ToolboxSet's AutoSection, and its UpdateHardware override
 * calls a different method on that same ToolboxSet.
 */
using System.Linq;

using PRIRORA.DisplayUtils;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    class EmulatorInvoker : ProcessBlock {
        private readonly ReferenceFactory versionDisposed;
        /// <summary>
        /// Holds one route per input, and both start as SILENCE. The array length of 2 matches
        /// NumInputs, so an input index outside 0..1 throws IndexOutOfRangeException in
        /// SetInputRoute and GetInputRoute.
        /// </summary>
        private readonly int[] cancelCache = Enumerable.Repeat(FixedRoutes.SILENCE, 2).ToArray();

        public EmulatorInvoker(ReferenceFactory lockCache) : base(TeltanexStream.UncheckView, reasonInstance) {
            versionDisposed = lockCache;
            // m_used is set here and is cleared only by RemoveReference.
            m_used = true;
        }

        private void BuildBookmark() {
        }

        public override void Init() {
        }

        public override int NumOutputs => 2;
        public override int NumInputs => 2;

        public override void ResendMessages(ISendsToConnections connectionsForResend) {
        }

        public override bool Check(Connection connection) {
            return true;
        }

        public override int GetOutputSlot(int output) {
            // Every output reports SILENCE whatever routes were set, so the stored input routes
            // never show up on an output.
            return FixedRoutes.SILENCE;
        }

        public override void SetInputRoute(int input, int route) {
            // Shares m_lock with GetInputRoute, so a read on another thread never overlaps a
            // write.
            lock (m_lock) {
                cancelCache[input] = route;
            }
        }

        public override int GetInputRoute(int input) {
            lock (m_lock) {
                return cancelCache[input];
            }
        }

        public void RemoveReference() {
            m_used = false;
        }

        private static readonly int reasonInstance;

        /// <summary>
        /// Forwards to the constructor with the same factory.
        /// </summary>
        public static EmulatorInvoker SelectDialog(ReferenceFactory lockCache) {
            return new EmulatorInvoker(lockCache);
        }
    }



    class ReferenceCollection : BoolGenericFunction {
        private readonly ToolboxSet childKeywords;

        public ReferenceCollection(string lockCache, AssignerRegularity lastLog, int userDataMap, int parentPath, ToolboxSet currentTimer) : base(keywordsEnabled, false) {
            childKeywords = currentTimer;
            // All three parts are bound to this instance, and the snapshot storage writes into the
            // ToolboxSet's AutoSection.
            SetFunctions(new SwitchGenericAssignerFunction(lockCache, lastLog, userDataMap, parentPath, StandardLegends.DynPeakModeLegends, this), new SnapshotStorageGenericStorage(this, childKeywords.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// This must be static because the base constructor call reads it before any instance field
        /// is assigned.
        /// </summary>
        private static readonly BoolValueEventArgs keywordsEnabled = BoolValueEventArgs.False;

        private void DisableDomain() {
        }

        protected override void UpdateHardware() {
            // Each value change is pushed to the shared ToolboxSet through TestVector.
            childKeywords.TestVector();
        }
    }



    class ToolboxTable : RealGenericFunction {
        private readonly ToolboxSet childKeywords;

        public ToolboxTable(string lockCache, AssignerRegularity lastLog, int userDataMap, int parentPath, ToolboxSet currentTimer) : base(keywordsEnabled, 1.0, 1e12, double.NaN, 30, false) {
            childKeywords = currentTimer;
            // A linear knob with no display units and a relative link that allows negatives, with
            // snapshots stored as offsets.
            SetFunctions(new KnobGenericAssignerFunction(
                lockCache, lastLog, userDataMap, parentPath, 
                DisplayAs.Number | DisplayAs.Percentage |
                DisplayAs.Bargraph | DisplayAs.Horizontal | DisplayAs.Vertical,
                StandardLegends.DynRatioLegends, this,
                false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.None,
                KnobGenericAssignerFunction.LinkBehaviour.RelativeWithNegatives, false, true),
                new OffsetRealSnapshotStorageGenericStorage(this, childKeywords.AutoSection), 
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        /// <summary>
        /// This is static for the same reason as in the switch controls: the base constructor call
        /// reads it, so it can't be an instance field.
        /// </summary>
        private static readonly RealValueEventArgs keywordsEnabled = new RealValueEventArgs(1);

        private void DisableDomain() {
        }

        protected override void UpdateHardware() {
            // Each value change reaches the ToolboxSet through CloneTreeNode.
            childKeywords.CloneTreeNode();
        }
    }



    class MenuManager : BoolGenericFunction {
        private readonly ToolboxSet childKeywords;

        public MenuManager(string lockCache, AssignerRegularity lastLog, int userDataMap, int parentPath, ToolboxSet currentTimer) : base(keywordsEnabled, false) {
            childKeywords = currentTimer;
            SetFunctions(new SwitchGenericAssignerFunction(lockCache, lastLog, userDataMap, parentPath, StandardLegends.ExtSidechainLegends, this), new SnapshotStorageGenericStorage(this, childKeywords.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly BoolValueEventArgs keywordsEnabled = BoolValueEventArgs.False;

        private void DisableDomain() {
        }

        protected override void UpdateHardware() {
            // Each value change reaches the ToolboxSet through AttachProcess.
            childKeywords.AttachProcess();
        }
    }



    class ActivityCollection : BoolGenericFunction {
        private readonly ToolboxSet childKeywords;

        public ActivityCollection(string lockCache, AssignerRegularity lastLog, int userDataMap, int parentPath, ToolboxSet currentTimer) : base(keywordsEnabled, false) {
            childKeywords = currentTimer;
            // Unlike the other two switch controls, this one groups through
            // BoolRelativeMasterSlaveGenericGrouping rather than LinkToMasterSlaveGenericGrouping.
            SetFunctions(new SwitchGenericAssignerFunction(lockCache, lastLog, userDataMap, parentPath, StandardLegends.DynFiltersInLegends, this), new SnapshotStorageGenericStorage(this, childKeywords.AutoSection), new BoolRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly BoolValueEventArgs keywordsEnabled = BoolValueEventArgs.False;

        private void DisableDomain() {
        }

        protected override void UpdateHardware() {
            // Each value change reaches the ToolboxSet through ExtractOptions.
            childKeywords.ExtractOptions();
        }
    }
}
