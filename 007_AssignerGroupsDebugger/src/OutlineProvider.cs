/*
 * Represents a tree node that covers a set of function group ids and splits it into child nodes on
 * demand. At construction the ids are reduced to a display name and to sets of distinct
 * Regularity, Regular and Index values, and the first of those four fields whose values differ
 * decides how children are grouped. Children are built lazily: a value held by one id becomes a
 * ConnectionHelper leaf, and a value held by several becomes a nested OutlineProvider over that
 * subset. Each child's parentLog is wired to OnChildChanged, so flag changes bubble up the tree,
 * while AddSelection and DetachDockingPane summarise the children by majority.
 */
namespace AssignerGroups.Debugger
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerGroups;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    
    
    internal class OutlineProvider : PackageStream, ProjectDesigner, ResourceConverter
    {
        /// <summary>
        /// Own list of the ids passed to the constructor, made with ToList in Initialize.
        /// </summary>
        private List<PRIRORA.NetworkTypes.FunctionGroupId> functionGroupIds;

        private string name;

        /// <summary>
        /// Distinct values of each field across the ids; all three stay null when the id list is
        /// empty, because Initialize returns before filling them.
        /// </summary>
        private HashSet<PRIRORA.NetworkTypes.AssignerRegularity> regularities;

        private HashSet<int> regulars;

        private HashSet<int> indices;

        /// <summary>
        /// Cache flags: once one is set, its value field is returned on every later read without
        /// looking at the children again.
        /// </summary>
        private bool addSelectionComputed;

        private int addSelectionValue;

        private bool detachDockingPaneComputed;

        private int detachDockingPaneValue;

        /// <summary>
        /// Set by FreeContext when direct children disagree; RegisterResource instead reflects
        /// flags reported by descendants through OnChildChanged.
        /// </summary>
        private bool freeServer;

        private bool registerResource;
        
        private GroupingMode grouping;

        public OutlineProvider(int nodeId, IEnumerable<PRIRORA.NetworkTypes.FunctionGroupId> ids)
            : base(nodeId)
        {
            this.Initialize(ids);
        }

        public List<PRIRORA.NetworkTypes.FunctionGroupId> FunctionGroupIds
        {
            get
            {
                return this.functionGroupIds;
            }

            private set
            {
                this.functionGroupIds = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            private set
            {
                this.name = value;
            }
        }

        public HashSet<PRIRORA.NetworkTypes.AssignerRegularity> Regularities
        {
            get
            {
                return this.regularities;
            }

            private set
            {
                this.regularities = value;
            }
        }

        public HashSet<int> Regulars
        {
            get
            {
                return this.regulars;
            }

            private set
            {
                this.regulars = value;
            }
        }

        public HashSet<int> Indices
        {
            get
            {
                return this.indices;
            }

            private set
            {
                this.indices = value;
            }
        }

        public int AddSelection
        {
            get { return this.ComputeAddSelection(); }
        }

        /// <summary>
        /// Returns the most common AddSelection among children that are ResourceConverter,
        /// including nested OutlineProvider nodes, which report their own majority. GroupBy keeps
        /// first-seen order and the descending sort is stable, so a tie goes to the value met
        /// first: children 3, 5, 3, 5 give 3, and 3, 5, 5 give 5. With no such children the result
        /// is 0.
        /// </summary>
        private int ComputeAddSelection()
        {
            if (!this.addSelectionComputed)
            {
                // Builds the children if they are not yet parsed, so reading the property can
                // create the whole subtree below this node.
                this.EnsureChildren();
                var children = this.Children.OfType<ResourceConverter>().ToList();
                if (children.Count > 0)
                {
                    var childIdGroups =
                        from child in children
                        group child.AddSelection by child.AddSelection into g
                        orderby g.Count() descending
                        select g;
                    this.addSelectionValue = childIdGroups.First().Key;
                }
                else
                {
                    this.addSelectionValue = 0;
                }

                this.addSelectionComputed = true;
            }

            return this.addSelectionValue;
        }

        public int DetachDockingPane
        {
            get { return this.ComputeDetachDockingPane(); }
        }

        /// <summary>
        /// Same majority rule as ComputeAddSelection, applied to DetachDockingPane, with its own
        /// cache and 0 when there are no children.
        /// </summary>
        private int ComputeDetachDockingPane()
        {
            if (!this.detachDockingPaneComputed)
            {
                this.EnsureChildren();
                var children = this.Children.OfType<ResourceConverter>().ToList();
                if (children.Count > 0)
                {
                    var groups =
                        from child in children
                        group child.DetachDockingPane by child.DetachDockingPane into g
                        orderby g.Count() descending
                        select g;
                    this.detachDockingPaneValue = groups.First().Key;
                }
                else
                {
                    this.detachDockingPaneValue = 0;
                }

                this.detachDockingPaneComputed = true;
            }

            return this.detachDockingPaneValue;
        }

        public event EventHandler parentLog;

        public bool FreeServer
        {
            get
            {
                return this.freeServer;
            }

            // Raises parentLog only when the value actually changes, so repeated writes of the
            // same value stay silent.
            set
            {
                if (value != this.freeServer)
                {
                    this.freeServer = value;
                    this.RaiseChanged();
                }
            }
        }

        public bool RegisterResource
        {
            get
            {
                return this.registerResource;
            }

            // Written only by OnChildChanged; a change raises parentLog, which lets the parent
            // recompute its own value.
            private set
            {
                if (value != this.registerResource)
                {
                    this.registerResource = value;
                    this.RaiseChanged();
                }
            }
        }
        
        /// <summary>
        /// True when this node, or any node reporting upward through OnChildChanged, is flagged.
        /// </summary>
        public bool LoadPath()
        {
            return this.freeServer || this.registerResource;
        }

        /// <summary>
        /// Clears FreeServer, then sets it again if two or more ResourceConverter children differ
        /// from the first child in AddSelection or DetachDockingPane; with zero or one child it
        /// stays false. A value that was true and ends true raises parentLog twice, once for each
        /// change. The call then recurses into every ProjectDesigner child, so the whole subtree is
        /// re-evaluated top down.
        /// </summary>
        public void FreeContext()
        {
            this.FreeServer = false;
            this.EnsureChildren();
            var children = this.Children.OfType<ResourceConverter>().ToList();
            if (children.Count > 1)
            {
                var first = children[0].AddSelection;
                // Each |= goes through the FreeServer setter, so only a switch from false to true
                // raises an event.
                this.FreeServer |= children.Any((child) => child.AddSelection != first);
                var idText = children[0].DetachDockingPane;
                this.FreeServer |= children.Any((child) => child.DetachDockingPane != idText);
            }

            foreach (var child in this.Children.OfType<ProjectDesigner>())
            {
                child.FreeContext();
            }
        }

        public override GtNodeChildData CloseActivator()
        {
            // The children must exist before the base class builds the child data.
            this.EnsureChildren();
            return base.CloseActivator();
        }

        /// <summary>
        /// The sets passed here are null for a node built from an empty id list.
        /// </summary>
        public override GroupTreeNodeData AttachSolution()
        {
            return new GtFuncGroupsSimpleNodeData(this.Guid, this.Name, this.Regularities, this.Regulars, this.Indices);
        }

        /// <summary>
        /// Checks Name, Regularity, Regular and Index in that order. Grouping takes the first field
        /// not shared by all ids, and later differing fields only widen their sets. Example: ids
        /// with one name but Regularities A and B and Indices 1 and 2 take the name of the first id
        /// and get Grouping ByRegularity. A single id, or ids equal in all four fields, leave
        /// Grouping None and so get no children.
        /// </summary>
        private void Initialize(IEnumerable<PRIRORA.NetworkTypes.FunctionGroupId> ids)
        {
            this.FunctionGroupIds = ids.ToList();
            this.Grouping = GroupingMode.None;

            if (this.FunctionGroupIds.Count == 0)
            {
                // Empty input ends here with Grouping None, so EnsureChildren adds nothing.
                this.Name = "*none*";
                return;
            }

            var first = this.FunctionGroupIds.First();

            if (this.FunctionGroupIds.All((id) => id.Name == first.Name))
            {
                this.Name = first.Name;
            }
            else
            {
                this.Name = "*multiple*";
                this.Grouping = GroupingMode.ByName;
            }

            if (this.FunctionGroupIds.All((id) => id.Regularity == first.Regularity))
            {
                this.Regularities = new HashSet<PRIRORA.NetworkTypes.AssignerRegularity> { first.Regularity };
            }
            else
            {
                this.Regularities = new HashSet<PRIRORA.NetworkTypes.AssignerRegularity>(this.FunctionGroupIds.Select(id => id.Regularity));
                if (this.Grouping == GroupingMode.None)
                {
                    this.Grouping = GroupingMode.ByRegularity;
                }
            }

            if (this.FunctionGroupIds.All((id) => id.Regular == first.Regular))
            {
                this.Regulars = new HashSet<int> { first.Regular };
            }
            else
            {
                this.Regulars = new HashSet<int>(this.FunctionGroupIds.Select(id => id.Regular));
                if (this.Grouping == GroupingMode.None)
                {
                    this.Grouping = GroupingMode.ByRegular;
                }
            }

            if (this.FunctionGroupIds.All((id) => id.Index == first.Index))
            {
                this.Indices = new HashSet<int> { first.Index };
            }
            else
            {
                this.Indices = new HashSet<int>(this.FunctionGroupIds.Select((id) => id.Index));
                if (this.Grouping == GroupingMode.None)
                {
                    this.Grouping = GroupingMode.ByIndex;
                }
            }
        }

        /// <summary>
        /// Builds the child list according to the grouping mode, clearing it first. In the three
        /// value modes the distinct values are sorted, and the ids matching each value form one
        /// child. A nested OutlineProvider receives ids that all share the split field, so its own
        /// Initialize moves on to a later field. In None mode the list is left as it is.
        /// </summary>
        private void EnsureChildren()
        {
            if (this.HaveParsedChildren)
            {
                return;
            }

            switch (this.Grouping)
            {
                case GroupingMode.ByName:
                    this.Children.Clear();

                    var nodesbyName = new HashSet<string>(this.FunctionGroupIds.Select(id => id.Name));
                    var nodesbyNameList = nodesbyName.ToList();
                    nodesbyNameList.Sort();
                    foreach (var assignerIds in nodesbyNameList.Select(this.GetIdsByName))
                    {
                        if (assignerIds.Count == 1)
                        {
                            // The node id for every new child comes from ShowClient on the shared
                            // GroupDebugger.
                            var childClient = new ConnectionHelper(
                                Singleton<GroupDebugger>.Instance.ShowClient(),
                                assignerIds[0],
                                string.Empty);
                            childClient.parentLog += this.OnChildChanged;
                            this.Children.Add(childClient);
                        }
                        else
                        {
                            // Several ids with this name become a subtree that regroups them by
                            // the next differing field.
                            var functionGroupser = new OutlineProvider(
                                Singleton<GroupDebugger>.Instance.ShowClient(),
                                assignerIds);
                            functionGroupser.parentLog += this.OnChildChanged;
                            this.Children.Add(functionGroupser);
                        }
                    }

                    break;

                case GroupingMode.ByRegularity:
                    this.Children.Clear();
                    var nodesbyRegularity = new HashSet<PRIRORA.NetworkTypes.AssignerRegularity>(this.FunctionGroupIds.Select(id => id.Regularity));
                    var nodesbyRegularityList = nodesbyRegularity.ToList();
                    nodesbyRegularityList.Sort();
                    foreach (var assignerIds in nodesbyRegularityList.Select(this.GetIdsByRegularity))
                    {
                        if (assignerIds.Count == 1)
                        {
                            var childClient = new ConnectionHelper(
                                Singleton<GroupDebugger>.Instance.ShowClient(),
                                assignerIds[0],
                                string.Empty);
                            childClient.parentLog += this.OnChildChanged;
                            this.Children.Add(childClient);
                        }
                        else
                        {
                            var functionGroupser = new OutlineProvider(
                                Singleton<GroupDebugger>.Instance.ShowClient(),
                                assignerIds);
                            functionGroupser.parentLog += this.OnChildChanged;
                            this.Children.Add(functionGroupser);
                        }
                    }

                    break;

                case GroupingMode.ByRegular:
                    this.Children.Clear();
                    var nodesbyRegular = new HashSet<int>(this.FunctionGroupIds.Select(id => id.Regular));
                    var nodesbyRegularList = nodesbyRegular.ToList();
                    nodesbyRegularList.Sort();
                    foreach (var assignerIds in nodesbyRegularList.Select(this.GetIdsByRegular))
                    {
                        if (assignerIds.Count == 1)
                        {
                            var childClient = new ConnectionHelper(
                                Singleton<GroupDebugger>.Instance.ShowClient(),
                                assignerIds[0],
                                string.Empty);
                            childClient.parentLog += this.OnChildChanged;
                            this.Children.Add(childClient);
                        }
                        else
                        {
                            var functionGroupser = new OutlineProvider(
                                Singleton<GroupDebugger>.Instance.ShowClient(),
                                assignerIds);
                            functionGroupser.parentLog += this.OnChildChanged;
                            this.Children.Add(functionGroupser);
                        }
                    }

                    break;

                case GroupingMode.ByIndex:
                    this.Children.Clear();
                    // In this mode every id becomes its own leaf, ordered by Index; SortedList.Add
                    // throws ArgumentException if two ids share an Index, for example indices 1, 1
                    // and 2.
                    var sortedFunctionGroup = new SortedList<int, PRIRORA.NetworkTypes.FunctionGroupId>(this.FunctionGroupIds.Count);
                    foreach (var child in this.FunctionGroupIds)
                    {
                        sortedFunctionGroup.Add(child.Index, child);
                    }

                    foreach (var child in sortedFunctionGroup)
                    {
                        var childClient = new ConnectionHelper(
                            Singleton<GroupDebugger>.Instance.ShowClient(),
                            child.Value,
                            string.Empty);
                        childClient.parentLog += this.OnChildChanged;
                        this.Children.Add(childClient);
                    }

                    break;
            }
        }

        /// <summary>
        /// Any child event recomputes RegisterResource from all ProjectDesigner children, not just
        /// the sender; only a change raises this node's event and passes it further up.
        /// </summary>
        private void OnChildChanged(object sender, EventArgs e)
        {
            this.RegisterResource = this.Children.OfType<ProjectDesigner>().Any((child) => child.LoadPath());
        }

        private void RaiseChanged()
        {
            // The handler is copied to a local first, so it cannot become null between the check
            // and the call; listeners receive null EventArgs.
            EventHandler updated = this.parentLog;
            if (updated != null)
            {
                updated(this, null);
            }
        }
        private GroupingMode Grouping
        {
            get
            {
                return this.grouping;
            }

            set
            {
                this.grouping = value;
            }
        }

        /// <summary>
        /// Each lookup scans all ids, so building the children costs one pass per distinct value.
        /// </summary>
        private List<PRIRORA.NetworkTypes.FunctionGroupId> GetIdsByName(string groupName)
        {
            return this.FunctionGroupIds.Where(id => id.Name == groupName).ToList();
        }

        private List<PRIRORA.NetworkTypes.FunctionGroupId> GetIdsByRegularity(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            return this.FunctionGroupIds.Where(id => id.Regularity == regularity).ToList();
        }

        private List<PRIRORA.NetworkTypes.FunctionGroupId> GetIdsByRegular(int regular)
        {
            return this.FunctionGroupIds.Where(id => id.Regular == regular).ToList();
        }

        /// <summary>
        /// Only one mode applies per node; the declaration order is not used, and the priority
        /// comes from the order of checks in Initialize.
        /// </summary>
        private enum GroupingMode
        {
            None,
            ByName,
            ByRegularity,
            ByRegular,
            ByIndex,
        }
    }
}
