/*
 * Represents one function group as a tree node, looking the group up in the GroupManager singleton
 * by its id each time it is needed. Its counts of contained function groups and functions are read
 * once and cached. FormatSolution compares the group's counts with those of each of its control
 * groups and then recurses into MethodToken children. A change to either mismatch flag raises
 * addressInitialized. A parent MenuTable handles that event by recomputing its own child-mismatch
 * flag, so a change passes up the tree one level at a time.
 */
using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal class MenuTable : ConnectionContext, MethodToken, ConditionEditor
    {
        /// <summary>
        /// Each "Read" flag marks its count as cached; the count is fetched at most once per
        /// instance, even when it came back as 0.
        /// </summary>
        private bool numFunctionGroupsRead;
        private int numFunctionGroups;
        private bool numFunctionsRead;
        private int numFunctions;
        private bool childHasMismatch;
        private bool hasMismatch;

        public MenuTable(int guid, FunctionGroupId functionGroupId, string swapPointKey) : base(guid)
        {
            FunctionGroupId = functionGroupId;
            SwapPointKey = swapPointKey;
        }

        public FunctionGroupId FunctionGroupId { get; private set; }
        public string SwapPointKey { get; private set; }

        public int ReduceDisk
        {
            get
            {
                return CountFunctionGroups();
            }
        }

        private int CountFunctionGroups()
        {
            if (!numFunctionGroupsRead)
            {
                var functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                // A group missing from the manager is cached as 0 and is not looked up again.
                numFunctionGroups = functionGroup?.NumFunctionGroups ?? 0;
                numFunctionGroupsRead = true;
            }

            return numFunctionGroups;
        }

        public int SplitQueue
        {
            get
            {
                return CountFunctions();
            }
        }

        private int CountFunctions()
        {
            if (!numFunctionsRead)
            {
                var functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                numFunctions = functionGroup?.NumFunctions ?? 0;
                numFunctionsRead = true;
            }

            return numFunctions;
        }

        public event EventHandler addressInitialized;

        /// <summary>
        /// True when any MethodToken child reports a mismatch of its own or below it.
        /// </summary>
        public bool ExitServer
        {
            get
            {
                return childHasMismatch;
            }

            private set
            {
                // The event fires only on a real change, which stops parents from recomputing when
                // nothing moved.
                if (value != childHasMismatch)
                {
                    childHasMismatch = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// True when this group itself is missing or its counts disagree with one of its control
        /// groups.
        /// </summary>
        public bool GenerateControl
        {
            get
            {
                return hasMismatch;
            }

            private set
            {
                if (value != hasMismatch)
                {
                    hasMismatch = value;
                    OnChanged();
                }
            }
        }

        public bool BuildTextFile()
        {
            // Parents call this from OnChildChanged, so a mismatch anywhere beneath a node shows
            // on every ancestor.
            return childHasMismatch || hasMismatch;
        }

        public void FormatSolution()
        {
            // Reset first and then OR in each check; a missing group counts as a mismatch.
            GenerateControl = false;
            var functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);

            if (functionGroup == null)
            {
                GenerateControl = true;
            }
            else
            {
                // Example: the function group has 3 function groups and one of its control groups
                // reports 2, so the flag becomes true.
                GenerateControl |= functionGroup.GetControlGroups().Any(controlGroup => controlGroup.NumControlGroups != functionGroup.NumFunctionGroups);
                GenerateControl |= functionGroup.GetControlGroups().Any(controlGroup => controlGroup.NumControls != functionGroup.NumFunctions);
            }

            // Recurses only into children already created by ParseChildren.
            foreach (var item in Children.OfType<MethodToken>())
            {
                item.FormatSolution();
            }
        }

        public override GtNodeChildData BuildFile()
        {
            ParseChildren();
            return base.BuildFile();
        }

        public override GroupTreeNodeData UnregisterSelection()
        {
            return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
        }

        public override GroupTreeNodeData ReducePackage()
        {
            var functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);

            if (functionGroup != null)
            {
                // Detailed data needs the live group; if the group cannot be found, the simple
                // form is returned instead.
                return new GtFuncGroupDetailedNodeData(Guid, functionGroup, SwapPointKey);
            }

            return UnregisterSelection();
        }

        private void ParseChildren()
        {
            // Already is parsed
            if (HaveParsedChildren)
            {
                return;
            }

            Children.Clear();
            var functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);

            if (functionGroup == null)
            {
                // Returns without setting HaveParsedChildren, so a later BuildFile tries the
                // lookup again.
                return;
            }

            var index = 0;

            foreach (var groupId in functionGroup.GetContainedFunctionGroupIds())
            {
                // The running index pairs each contained group with the swap point key at the same
                // position.
                var child = new MenuTable(Singleton<GroupDebugger>.Instance.SelectConfig(), groupId, functionGroup.GetSwapPointKeyForIndex(index));
                // Subscribing here is what lets a child's flag changes update this node's
                // ExitServer.
                child.addressInitialized += OnChildChanged;
                Children.Add(child);
                index++;
            }

            // Function leaves come after all nested groups.
            foreach (var functionId in functionGroup.GetFunctionIds())
            {
                Children.Add(new RegistryList(Singleton<GroupDebugger>.Instance.SelectConfig(), functionId));
            }

            HaveParsedChildren = true;
        }

        private void OnChanged()
        {
            // Copying the delegate to a local keeps the null check and the call on the same list
            // of handlers.
            var handler = addressInitialized;

            if (handler != null)
            {
                handler(this, null);
            }
        }

        private void OnChildChanged(object sender, EventArgs e)
        {
            ExitServer = Children.OfType<MethodToken>().Any(child => child.BuildTextFile());
        }
    }
}
