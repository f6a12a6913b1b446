/*
 * Builds the nodes of a debug tree over assigner groups: function groups, control groups, their
 * functions and controls, and sets of control group ids. Child nodes are created with an int from
 * Singleton<GroupDebugger>.Instance.RebuildContext(), which goes to the DiskInfo base, and each
 * node reports itself through ToggleWindow and, for some, CleanTemplate. Nodes with children fill
 * them on their first InsertTextFile call, look the group up through
 * Singleton<GroupManager>.Instance, and set HaveParsedChildren once that is done. Function group
 * nodes also keep two flags, and a change in either raises previousCategory, which the parent
 * handles to refresh its own flag, so changes move up the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    /// <summary>
    /// Leaf node for a single function. It builds no children and gives both a simple and a
    /// detailed node data from the same id.
    /// </summary>
    class ToolboxFactory : DiskInfo
    {
        public ToolboxFactory(int queryHeader, NetworkFunctionId currentKeywords)
            : base(queryHeader)
        {
            NetworkFunctionId = currentKeywords;
        }

        public NetworkFunctionId NetworkFunctionId
        {
            get;
            private set;
        }

        public override GroupTreeNodeData ToggleWindow()
        {
            return new GtFuncSimpleNodeData(Guid, NetworkFunctionId);
        }

        public override GroupTreeNodeData CleanTemplate()
        {
            return new GtFuncDetailedNodeData(Guid, NetworkFunctionId);
        }
    }

    /// <summary>
    /// Leaf node for a single control, and only the simple node data is overridden here.
    /// </summary>
    class BitmapLayout : DiskInfo
    {
        public BitmapLayout(int queryHeader, NetworkControlId currentKeywords)
            : base(queryHeader)
        {
            NetworkControlId = currentKeywords;
        }

        public NetworkControlId NetworkControlId
        {
            get;
            private set;
        }

        public override GroupTreeNodeData ToggleWindow()
        {
            return new GtContSimpleNodeData(Guid, NetworkControlId);
        }
    }
    
    /// <summary>
    /// Node for one control group whose children are its nested control groups followed by its
    /// controls.
    /// </summary>
    class PathManager : DiskInfo
    {
        public PathManager(int queryHeader, ControlGroupId currentKeywords)
            : base(queryHeader)
        {
            ControlGroupId = currentKeywords;
        }

        public ControlGroupId ControlGroupId
        {
            get;
            private set;
        }

        /// <summary>
        /// Children are built before the base call so that the base result reflects them.
        /// </summary>
        public override GtNodeChildData InsertTextFile()
        {
            PrintCommand();
            return base.InsertTextFile();
        }

        public override GroupTreeNodeData ToggleWindow()
        {
            return new GtContGroupSimpleNodeData(Guid, ControlGroupId);
        }

        void PrintCommand()
        {
            // Children are built only once per node, and later expansions reuse them.
            if (HaveParsedChildren)
            {
                return;
            }
            // Clearing first keeps a retry after a failed lookup from adding children twice.
            this.Children.Clear();

            ControlGroup controlGroup = Singleton<GroupManager>.Instance.FindControlGroup(ControlGroupId);
            // When the group is not found the node stays empty and HaveParsedChildren remains
            // false, so the next expansion looks it up again.
            if (controlGroup == null)
            {
                return;
            }

            // Nested groups are added before controls, each in the order the group returns them.
            foreach (ControlGroupId childId in controlGroup.GetContainedControlGroupIds())
            {
                this.Children.Add(new PathManager(Singleton<GroupDebugger>.Instance.RebuildContext(), childId));
            }

            foreach (ControlId childId in controlGroup.GetControlIds())
            {
                this.Children.Add(new BitmapLayout(Singleton<GroupDebugger>.Instance.RebuildContext(), new NetworkControlId(childId, null)));
            }

            HaveParsedChildren = true;
        }
    }
    
    /// <summary>
    /// Node for a set of control group ids. It splits them into children by the first of Name,
    /// Regularity, Regular and Index that differs among them.
    /// </summary>
    class ViewStack : DiskInfo
    {
        public ViewStack(int queryHeader, IEnumerable<ControlGroupId> currentKeywords)
            : base(queryHeader)
        {
            SearchConnection(currentKeywords);
        }

        public List<ControlGroupId> ControlGroupIds
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Distinct values of each field across the ids, where a single element means every id
        /// shares it. They are left unset when the id list is empty.
        /// </summary>
        public HashSet<AssignerRegularity> Regularities
        {
            get;
            private set;
        }

        public HashSet<int> Regulars
        {
            get;
            private set;
        }

        public HashSet<int> Indices
        {
            get;
            private set;
        }

        public override GtNodeChildData InsertTextFile()
        {
            PrintCommand();
            return base.InsertTextFile();
        }

        public override GroupTreeNodeData ToggleWindow()
        {
            return new GtContGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        /// <summary>
        /// Selects the field PrintCommand splits on, and the queryHeader value means no split.
        /// </summary>
        enum GroupList
        {
            queryHeader,
            currentKeywords,
            firstUserData,
            timerMap,
            nodeLength
        }

        /// <summary>
        /// Copies the ids into a list, then computes Name and the three value sets, and records in
        /// UnfoldPoint the first field, in the order name, regularity, regular, index, that not all
        /// ids share. Later checks change UnfoldPoint only while it is still queryHeader, so an
        /// earlier differing field wins even when later ones differ too.
        /// </summary>
        void SearchConnection(IEnumerable<ControlGroupId> queryHeader)
        {
            ControlGroupIds = queryHeader.ToList();
            UnfoldPoint = GroupList.queryHeader;

            // With no ids the name is "*none*", UnfoldPoint stays queryHeader and the three sets
            // stay unset.
            if (ControlGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }

            ControlGroupId first = ControlGroupIds.First();

            // For names A, A, B this picks "*multiple*" and a split by name. For A, A, A the name
            // is A and the later fields decide the split.
            if (ControlGroupIds.All(tid => tid.Name == first.Name))
            {
                Name = first.Name;
            }
            else
            {
                Name = "*multiple*";
                UnfoldPoint = GroupList.currentKeywords;
            }

            if (ControlGroupIds.All(tid => tid.Regularity == first.Regularity))
            {
                Regularities = new HashSet<AssignerRegularity>() { first.Regularity };
            }
            else
            {
                Regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select(tid => tid.Regularity));

                if (UnfoldPoint == GroupList.queryHeader)
                {
                    UnfoldPoint = GroupList.firstUserData;
                }
            }

            if (ControlGroupIds.All(tid => tid.Regular == first.Regular))
            {
                Regulars = new HashSet<int>() { first.Regular };
            }
            else
            {
                Regulars = new HashSet<int>(ControlGroupIds.Select(tid => tid.Regular));

                if (UnfoldPoint == GroupList.queryHeader)
                {
                    UnfoldPoint = GroupList.timerMap;
                }
            }

            if (ControlGroupIds.All(tid => tid.Index == first.Index))
            {
                Indices = new HashSet<int>() { first.Index };
            }
            else
            {
                Indices = new HashSet<int>(ControlGroupIds.Select(tid => tid.Index));

                if (UnfoldPoint == GroupList.queryHeader)
                {
                    UnfoldPoint = GroupList.nodeLength;
                }
            }
        }

        /// <summary>
        /// Builds children once, based on UnfoldPoint. For a field split, the distinct values are
        /// sorted and each value selects its matching ids. A group of one becomes a PathManager,
        /// and a larger group becomes a nested ViewStack, which then splits on a later field
        /// because this one is shared inside it. With UnfoldPoint at queryHeader no case runs and
        /// no children are added.
        /// </summary>
        void PrintCommand()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            GroupList groupList = UnfoldPoint;
            switch (groupList)
            {
                case GroupList.currentKeywords:
                    {
                        this.Children.Clear();
                        List<string> keys = new HashSet<string>(
                            ControlGroupIds.Select(tid => tid.Name)).ToList();
                        keys.Sort();
                        // For names B, A, B the keys sort to A, B, which gives a PathManager for
                        // the single A id and a ViewStack for the two B ids.
                        List<List<ControlGroupId>> result = keys.Select(ConnectFunction).ToList();
                        foreach (List<ControlGroupId> cg in result)
                        {
                            if (cg.Count == 1)
                            {
                                this.Children.Add(
                                    new PathManager(Singleton<GroupDebugger>.Instance.RebuildContext(), cg[0]));
                            }
                            else
                            {
                                this.Children.Add(
                                    new ViewStack(Singleton<GroupDebugger>.Instance.RebuildContext(), cg));
                            }
                        }
                    }
                    break;

                case GroupList.firstUserData:
                    {
                        this.Children.Clear();
                        List<AssignerRegularity> keys = new HashSet<AssignerRegularity>(
                            ControlGroupIds.Select(tid => tid.Regularity)).ToList();
                        keys.Sort();
                        List<List<ControlGroupId>> result = keys.Select(ToggleControl).ToList();
                        foreach (List<ControlGroupId> cg in result)
                        {
                            if (cg.Count == 1)
                            {
                                this.Children.Add(
                                    new PathManager(Singleton<GroupDebugger>.Instance.RebuildContext(), cg[0]));
                            }
                            else
                            {
                                this.Children.Add(
                                    new ViewStack(Singleton<GroupDebugger>.Instance.RebuildContext(), cg));
                            }
                        }
                    }
                    break;

                case GroupList.timerMap:
                    {
                        this.Children.Clear();
                        List<int> keys = new HashSet<int>(
                            ControlGroupIds.Select(tid => tid.Regular)).ToList();
                        keys.Sort();
                        List<List<ControlGroupId>> result = keys.Select(UpdateServer).ToList();
                        foreach (List<ControlGroupId> cg in result)
                        {
                            if (cg.Count == 1)
                            {
                                this.Children.Add(
                                    new PathManager(Singleton<GroupDebugger>.Instance.RebuildContext(), cg[0]));
                            }
                            else
                            {
                                this.Children.Add(
                                    new ViewStack(Singleton<GroupDebugger>.Instance.RebuildContext(), cg));
                            }
                        }
                    }
                    break;

                case GroupList.nodeLength:
                    {
                        this.Children.Clear();
                        // This case is reached only when name, regularity and regular all match,
                        // so each id becomes its own PathManager, ordered by Index. SortedList.Add
                        // throws ArgumentException if two ids share an Index.
                        SortedList<int, ControlGroupId> result = 
                            new SortedList<int, ControlGroupId>(ControlGroupIds.Count);
                        foreach (ControlGroupId cg in ControlGroupIds)
                        {
                            result.Add(cg.Index, cg);
                        }
                        foreach (KeyValuePair<int, ControlGroupId> cg in result)
                        {
                            this.Children.Add(
                                new PathManager(Singleton<GroupDebugger>.Instance.RebuildContext(), cg.Value));
                        }
                    }
                    break;
            }
            // This is set after any case, including when none applied, so the switch runs once per
            // node.
            HaveParsedChildren = true;
        }

        /// <summary>
        /// Each of these helpers returns, in list order, the ids whose field equals the given key.
        /// </summary>
        List<ControlGroupId> ConnectFunction(string queryHeader)
        {
            return ControlGroupIds.Where(tid => tid.Name == queryHeader).ToList();
        }

        List<ControlGroupId> ToggleControl(AssignerRegularity queryHeader)
        {
            return ControlGroupIds.Where(tid => tid.Regularity == queryHeader).ToList();
        }

        List<ControlGroupId> UpdateServer(int queryHeader)
        {
            return ControlGroupIds.Where(tid => tid.Regular == queryHeader).ToList();
        }

        GroupList UnfoldPoint { get; set; }
    }

    /// <summary>
    /// Node for one function group. Its children are nested function group nodes and function
    /// leaves, and it keeps flags that reach its parent through previousCategory.
    /// </summary>
    class WindowInvoker : DiskInfo, ReferenceService, ToolboxTable
    {
        public WindowInvoker(int queryHeader, FunctionGroupId currentKeywords, string firstUserData)
            : base(queryHeader)
        {
            FunctionGroupId = currentKeywords;
            SwapPointKey = firstUserData;
        }

        public FunctionGroupId FunctionGroupId
        {
            get;
            private set;
        }

        public string SwapPointKey
        {
            get;
            private set;
        }

        /// <summary>
        /// Count of nested function groups. It is looked up on first read and cached, and it is 0
        /// if the group was not found at that time.
        /// </summary>
        public int ExtractControl
        {
            get
            {
                return NavigateForm();
            }
        }

        /// <summary>
        /// The cache is never reset here, so every later read returns the first value.
        /// </summary>
        int NavigateForm()
        {
            if (!categoryHeader)
            {
                FunctionGroup functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                lastCancel = (functionGroup != null)
                            ? functionGroup.NumFunctionGroups
                            : 0;
                categoryHeader = true;
            }
            return lastCancel;
        }

        /// <summary>
        /// categoryHeader marks whether lastCancel already holds the cached count.
        /// </summary>
        bool categoryHeader;
        int lastCancel;

        /// <summary>
        /// Uses the same caching as ExtractControl, for the number of functions in the group.
        /// </summary>
        public int ReplaceAddin
        {
            get
            {
                return DisableOutline();
            }
        }

        int DisableOutline()
        {
            if (!generatorToken)
            {
                FunctionGroup functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                childKeywords = (functionGroup != null)
                    ? functionGroup.NumFunctions
                    : 0;
                generatorToken = true;
            }
            return childKeywords;
        }

        /// <summary>
        /// generatorToken marks whether childKeywords already holds the cached count.
        /// </summary>
        bool generatorToken;
        int childKeywords;

        /// <summary>
        /// Raised whenever ReplacePage or SplitStub changes value. A parent WindowInvoker
        /// subscribes to it for each nested group child it builds.
        /// </summary>
        public event EventHandler previousCategory;

        /// <summary>
        /// lockLength backs ReplacePage, which is set from the children. variableMap backs
        /// SplitStub, which is set from this node's own check.
        /// </summary>
        bool lockLength;
        bool variableMap;

        public bool ReplacePage
        {
            get
            {
                return lockLength;
            }
            private set
            {
                // Only a real change raises the event, so assigning the same value again does not
                // walk up the tree.
                if (value != lockLength)
                {
                    lockLength = value;
                    FormatProject();
                }
            }
        }

        public bool SplitStub
        {
            get
            {
                return variableMap;
            }
            private set
            {
                if (value != variableMap)
                {
                    variableMap = value;
                    FormatProject();
                }
            }
        }

        /// <summary>
        /// True when this node is flagged, or when ReplacePage shows that a subscribed child
        /// reported a flag.
        /// </summary>
        public bool ExitConfig()
        {
            return lockLength || variableMap;
        }

        /// <summary>
        /// Recomputes this node's mismatch flag, then recurses into children that are already
        /// built. Children that have not been expanded are not checked. The result starts at false
        /// and is assigned to SplitStub once, so a mismatch cleared since the last run stops being flagged.
        /// </summary>
        public void EditPartition()
        {
            // A function group that cannot be found counts as a mismatch.
            bool mismatch = false;
            FunctionGroup functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (functionGroup == null)
            {
                mismatch = true;
            }
            else
            {
                // Every contained control group must have as many nested groups as the function
                // group has nested function groups, and as many controls as it has functions. For
                // example, a function group with 3 functions and a control group with 2 controls
                // is flagged.
                mismatch |= functionGroup.GetControlGroups()
                    .Any(cg => cg.NumControlGroups != functionGroup.NumFunctionGroups);
                mismatch |= functionGroup.GetControlGroups()
                    .Any(cg => cg.NumControls != functionGroup.NumFunctions);
            }
            // The assignment may raise previousCategory, so the parent's ReplacePage is refreshed
            // before the children here are visited.
            SplitStub = mismatch;

            foreach(ReferenceService child in this.Children.OfType<ReferenceService>())
            {
                child.EditPartition();
            }
        }

        /// <summary>
        /// Children are built first so the base call sees them.
        /// </summary>
        public override GtNodeChildData InsertTextFile()
        {
            PrintCommand();
            return base.InsertTextFile();
        }

        public override GroupTreeNodeData ToggleWindow()
        {
            return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
        }

        /// <summary>
        /// Falls back to the simple node data when the group cannot be found.
        /// </summary>
        public override GroupTreeNodeData CleanTemplate()
        {
            FunctionGroup functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (functionGroup != null)
            {
                return new GtFuncGroupDetailedNodeData(Guid, functionGroup, SwapPointKey);
            }

            return ToggleWindow();
        }

        /// <summary>
        /// Uses the same once-only build as PathManager, and a failed lookup leaves
        /// HaveParsedChildren false so a later expansion retries.
        /// </summary>
        void PrintCommand()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            this.Children.Clear();

            FunctionGroup functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (functionGroup == null)
            {
                return;
            }

            // i counts nested groups so each child gets the swap point key at its own position in
            // the enumeration.
            int i = 0;
            foreach (FunctionGroupId childId in functionGroup.GetContainedFunctionGroupIds())
            {
                WindowInvoker child = new WindowInvoker(Singleton<GroupDebugger>.Instance.RebuildContext(), childId, functionGroup.GetSwapPointKeyForIndex(i));
                // Subscribing lets a change in the child's flags recompute this node's
                // ReplacePage.
                child.previousCategory += QuoteDockingPane;
                this.Children.Add(child);
                i++;
            }

            foreach (FunctionId childId in functionGroup.GetFunctionIds())
            {
                // Function leaves get an id with every argument after the first set to null, and
                // they are not subscribed to.
                this.Children.Add(new ToolboxFactory(Singleton<GroupDebugger>.Instance.RebuildContext(), new NetworkFunctionId(childId, null, null, null, null, null)));
            }

            HaveParsedChildren = true;
        }

        /// <summary>
        /// Copying the delegate to a local before the null check means a handler removed in between
        /// cannot cause a call on null. Null is passed as the event arguments.
        /// </summary>
        void FormatProject()
        {
            EventHandler handler = previousCategory;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        /// <summary>
        /// Handles a subscribed child's previousCategory. ReplacePage becomes true when any
        /// ReferenceService child reports a flag through ExitConfig, and its setter raises this
        /// node's own event if the value changes, so the result moves up one level per node.
        /// </summary>
        void QuoteDockingPane(object queryHeader, EventArgs currentKeywords)
        {
            this.ReplacePage = this.Children.OfType<ReferenceService>()
                .Any(child => child.ExitConfig());
        }
    }
}
