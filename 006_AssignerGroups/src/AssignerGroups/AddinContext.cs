/*
 * Models a function-group node in the debugging tree and reads the group's live data from the
 * GroupManager singleton. Children are created only when child data is first requested through
 * AddDeployment: nested groups become further AddinContext nodes and functions become PackageTree
 * nodes. The counts of sub-groups and functions are looked up once and then cached. Two flags hold
 * the mismatch state: RebuildBookmark sets ListDirectory for this node, and HideDisk is recomputed
 * from the children whenever a child raises timerHeader, so a change in any descendant travels
 * upward through the chain of subscriptions.
 */
using System;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class AddinContext : OptionsScope, SelectionQueue, MemoryType
    {
        private FunctionGroupId reasonSet;
        private string currentCaption;
        /// <summary>
        /// True once filterSet holds a looked-up value; nothing resets it, so later changes to the
        /// group's sub-group count are not seen.
        /// </summary>
        private bool lastContainer;
        private int filterSet;
        private bool previousNames;
        private int wrapperHeader;
        private bool keywordsToken;
        private bool firstKeywords;

        #region Construction

        public AddinContext(int activeManager, FunctionGroupId wrapperSet, string outputDisposed) : base(activeManager)
        {
            FunctionGroupId = wrapperSet;
            SwapPointKey = outputDisposed;
        }

        #endregion
        
        public FunctionGroupId FunctionGroupId
        {
            get { return reasonSet; }
            private set { reasonSet = value; }
        }

        public string SwapPointKey
        {
            get { return currentCaption; }
            private set { currentCaption = value; }
        }

        public int GenerateImage
        {
            get
            {
                return InsertVector();
            }
        }

        /// <summary>
        /// Looks up the group on first use only; a group that cannot be found is cached as 0.
        /// </summary>
        private int InsertVector()
        {
            if (!lastContainer)
            {
                var activeManager = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                filterSet = activeManager != null ? activeManager.NumFunctionGroups : 0;
                lastContainer = true;
            }
            return filterSet;
        }

        public int DisposeRegistry
        {
            get
            {
                return NavigateSymbol();
            }
        }

        private int NavigateSymbol()
        {
            if (!previousNames)
            {
                var activeManager = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                wrapperHeader = activeManager != null ? activeManager.NumFunctions : 0;
                previousNames = true;
            }
            return wrapperHeader;
        }

        /// <summary>
        /// Raised with null args whenever HideDisk or ListDirectory actually changes; a parent node
        /// subscribes NavigateClient here.
        /// </summary>
        public event EventHandler timerHeader;

        public bool HideDisk
        {
            get { return keywordsToken; }
            private set
            {
                // Comparing before assigning stops unchanged values from raising timerHeader and
                // re-running the parent's recomputation.
                if (value != keywordsToken)
                {
                    keywordsToken = value;
                    ConnectFunction();
                }
            }
        }

        public bool ListDirectory
        {
            get { return firstKeywords; }
            private set
            {
                if (value != firstKeywords)
                {
                    firstKeywords = value;
                    ConnectFunction();
                }
            }
        }

        /// <summary>
        /// True when this node or any descendant reported a mismatch; parents read it from every
        /// child in NavigateClient.
        /// </summary>
        public bool RegisterAddin()
        {
            return HideDisk || ListDirectory;
        }

        public void RebuildBookmark()
        {
            // Update our state based on this FunctionGroup's state plus our children's states.
            ListDirectory = false;
            var activeManager = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (activeManager == null)
            {
                ListDirectory = true;
            }
            else
            {
                // Flags a mismatch when any control group's counts differ from this group's; for
                // example, 3 functions here against a control group with 2 controls sets
                // ListDirectory to true.
                ListDirectory |= activeManager.GetControlGroups().Any(controlGroup => controlGroup.NumControlGroups != activeManager.NumFunctionGroups);
                ListDirectory |= activeManager.GetControlGroups().Any(controlGroup => controlGroup.NumControls != activeManager.NumFunctions);
            }

            // Runs after this node's own flag is set, and only over children already created by
            // ReplaceDockingPane; any HideDisk change they cause reaches this node through
            // NavigateClient.
            foreach (var child in Children.OfType<SelectionQueue>())
            {
                child.RebuildBookmark();
            }
        }

        public override GtNodeChildData AddDeployment()
        {
            // Children must exist before the base class builds child data from them.
            ReplaceDockingPane();
            return base.AddDeployment();
        }

        public override GroupTreeNodeData FindDrive()
        {
            return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
        }

        public override GroupTreeNodeData PrintCommand()
        {
            var activeManager = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            return activeManager != null ? new GtFuncGroupDetailedNodeData(Guid, activeManager, SwapPointKey) : FindDrive();
        }

        private void ReplaceDockingPane()
        {
            // Builds children at most once; HaveParsedChildren stays false when the group is
            // missing, so a later call tries again.
            if (HaveParsedChildren)
            {
                return;
            }
            Children.Clear();

            var functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (functionGroup == null)
            {
                return;
            }

            int traceIndex = 0;
            foreach (var id in functionGroup.GetContainedFunctionGroupIds())
            {
                // Each nested group gets a fresh guid from PageInfo and the swap point key at the
                // same index as its id.
                var newChild = new AddinContext(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), id, functionGroup.GetSwapPointKeyForIndex(traceIndex));
                // This subscription is what links a child's flag changes to this node's HideDisk.
                newChild.timerHeader += NavigateClient;
                Children.Add(newChild);
                traceIndex++;
            }

            foreach (var id in functionGroup.GetFunctionIds())
            {
                Children.Add(new PackageTree(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), id));
            }

            HaveParsedChildren = true;
        }

        private void ConnectFunction()
        {
            EventHandler handler = timerHeader;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        private void NavigateClient(object activeManager, EventArgs e)
        {
            // Recomputes from every SelectionQueue child, not just the sender.
            HideDisk = Children.OfType<SelectionQueue>().Any(c => c.RegisterAddin());
        }
    }
}
