/*
 * Represents one function group as a debugger tree node that expands lazily. The first
 * CloseActivator call looks the group up in GroupManager and adds one ConnectionHelper per
 * contained function group and one StubSite per function. FreeContext sets FreeServer when any
 * control group of the group disagrees with its function-group or function counts, then passes the
 * same refresh down to child nodes. Each flag change raises parentLog. A parent ConnectionHelper
 * handles that by setting its RegisterResource to whether any child reports a flag through
 * LoadPath, so changes travel upward one node at a time.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterpLib;
using PRIRORA.OptionsLib;
using PRIRORA.SeverityLib;
using PRIRORA.NetworkTypes;

namespace AssignerGroups.Debugger {
    class ConnectionHelper : PackageStream, ProjectDesigner, ResourceConverter {
        /// <summary>
        /// logMap and childOutput cache the contained function-group count. No shown code clears
        /// logMap, so after the first read later changes in GroupManager are not picked up.
        /// </summary>
        private bool logMap;
        private int childOutput;
        /// <summary>
        /// syncObjectMap and reasonInitialized cache the function count in the same way.
        /// </summary>
        private bool syncObjectMap;
        private int reasonInitialized;
        private bool childLock;
        private bool fontInitialized;

        public ConnectionHelper(int parentUri, FunctionGroupId cancelAvailable, string containerDisposed)
            : base(parentUri) {
            FunctionGroupId = cancelAvailable;
            SwapPointKey = containerDisposed;
        }

        public FunctionGroupId FunctionGroupId { get; private set; }

        public string SwapPointKey { get; private set; }

        //-----------------------------------------------------------------------------
        //  Remaining contained function groups
        //

        public int  AddSelection 
		{
            get 
			{
                return LoadQueue();
            }
        }

        private int LoadQueue() {
            if (!logMap) {
                FunctionGroup vFunctionGroup = GroupManager.Instance.FindFunctionGroup(FunctionGroupId);
                // A group that cannot be found is cached as zero, and that zero is kept for the
                // life of the node.
                childOutput = vFunctionGroup != null ? vFunctionGroup.NumFunctionGroups : 0;
                logMap = true;
            }
            return childOutput;
        }

        //-----------------------------------------------------------------------------
        //  Remaining contained member functions
        //

        public int  DetachDockingPane 
		{
            get 
			{
                return EnableClient();
            }
        }

        private int EnableClient() {
            if (!syncObjectMap) {
                FunctionGroup vFunctionGroup = GroupManager.Instance.FindFunctionGroup(FunctionGroupId);
                reasonInitialized = vFunctionGroup != null ? vFunctionGroup.NumFunctions : 0;
                syncObjectMap = true;
            }
            return reasonInitialized;
        }

        public event EventHandler parentLog;

        public bool RegisterResource 
		{
            get 
			{
                return childLock;
            }

            private set 
			{
                // parentLog is raised only when the stored value actually changes, so assigning
                // the same value again does not notify the parent.
                if (value != childLock) 
				{
                    childLock = value;
                    SortGroup();
                }
            }
        }

        public bool FreeServer 
		{
            get 
			{
                return fontInitialized;
            }

            private set 
			{
                if (value != fontInitialized) 
				{
                    fontInitialized = value;
                    SortGroup();
                }
            }
        }

        /// <summary>
        /// True when this node's own check (FreeServer) or some child's report (RegisterResource)
        /// is set; a parent reads this through UpdateActivity.
        /// </summary>
        public bool LoadPath() {
            return childLock || fontInitialized;
        }

        public void FreeContext() {
            // Resetting first lets the OR assignments below start from false; every assignment
            // goes through the setter, so parentLog can fire while the value moves.
            FreeServer = false;

            FunctionGroup vFunctionGroup = GroupManager.Instance.FindFunctionGroup(FunctionGroupId);
            if (vFunctionGroup == null) {
                FreeServer = true; // Unknown; To be safe, assume something is pending.
            }
            else {
                // Flags the group when any control group's NumControlGroups differs from this
                // group's NumFunctionGroups, for example 2 against 3, or when any NumControls
                // differs from NumFunctions.
                FreeServer |= vFunctionGroup.GetControlGroups().Any(
                  x => x.NumControlGroups != vFunctionGroup.NumFunctionGroups);
                FreeServer |= vFunctionGroup.GetControlGroups().Any(
                  x => x.NumControls != vFunctionGroup.NumFunctions);
            }

            // Children exist only after SearchBookmark has run, so before the first expansion this
            // loop refreshes nothing; refreshed children can raise parentLog and, through
            // UpdateActivity, change RegisterResource here.
            foreach (ProjectDesigner vUpdatable in Children.OfType<ProjectDesigner>())
                vUpdatable.FreeContext();
        }

        /// <summary>
        /// Children are built before delegating to the base implementation.
        /// </summary>
        public override GtNodeChildData CloseActivator() {
            SearchBookmark();
            return base.CloseActivator();
        }

        public override GroupTreeNodeData AttachSolution() {
            return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
        }

        /// <summary>
        /// Falls back to the simple node data when the group is no longer found.
        /// </summary>
        public override GroupTreeNodeData ClearOptions() {
            FunctionGroup vFunctionGroup = GroupManager.Instance.FindFunctionGroup(FunctionGroupId);
            if (vFunctionGroup != null)
                return new GtFuncGroupDetailedNodeData(Guid, vFunctionGroup, SwapPointKey);
            else
                return AttachSolution();
        }

        private void SearchBookmark() {
            // HaveParsedChildren is set only at the end, so a failed lookup leaves it false with
            // an empty child list, and the next expansion tries again.
            if (HaveParsedChildren)
                return;

            Children.Clear();

            FunctionGroup vFunctionGroup = GroupManager.Instance.FindFunctionGroup(FunctionGroupId);
            if (vFunctionGroup == null) {
                return;
            }

            int vFn = 0;
            foreach (FunctionGroupId vFId in vFunctionGroup.GetContainedFunctionGroupIds()) {
                // vFn counts contained groups so each child receives the swap point key at its own
                // position in the group.
                ConnectionHelper vcFg = new ConnectionHelper(
                  GroupDebugger.Instance.ShowClient(), vFId, vFunctionGroup.GetSwapPointKeyForIndex(vFn));
                // The subscription lets a child's flag changes reach UpdateActivity; StubSite
                // children are added without one.
                vcFg.parentLog += UpdateActivity;
                Children.Add(vcFg);
                ++vFn;
            }
            foreach (NetworkFunctionId vFId in vFunctionGroup.GetFunctionIds()) {
                Children.Add(new StubSite(
                  GroupDebugger.Instance.ShowClient(), vFId));
            }

            HaveParsedChildren = true;
        }

        //-----------------------------------------------------------------------------
        //  Private member functions
        //

        private void SortGroup() {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list; handlers receive null EventArgs.
            EventHandler vHandler = parentLog;
            if (vHandler != null)
                vHandler(this, null);
        }

        //-----------------------------------------------------------------------------
        //  Event handlers
        //

        private void UpdateActivity(Object parentUri, EventArgs cancelAvailable) {
            // Recomputes from all children rather than from the sender, so one child clearing its
            // flag leaves RegisterResource true while another still reports one.
            RegisterResource = Children.OfType<ProjectDesigner>().Any(x => x.LoadPath());
        }
    }
}
