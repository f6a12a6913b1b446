/*
 * Groups a set of function group ids into a tree that is built only when first needed. The
 * constructor stores the ids and derives a display name and the sets of distinct regularity,
 * regular and index values. It also picks the first of those fields whose values differ as the
 * grouping mode. On first demand, BuildChildren splits the ids by that field: a single id becomes
 * a leaf ServerDesigner, and several ids become a nested ResourceScope that repeats the split on
 * the next differing field. Every child's change event is wired to OnChildChanged, so a flag set
 * anywhere below travels upward through ExitGroup and RaiseChanged, and AddTemplate walks the tree
 * downward to recompute the flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;


namespace AssignerGroups.Debugger
{
    internal class ResourceScope : ToolboxProvider, BookmarkSettings, ActivityDesigner
    {
        #region fields

        /// <summary>
        /// The ids this scope covers, copied into a list by Initialize; every split and summary
        /// below reads from it.
        /// </summary>
        private List<FunctionGroupId> functionGroupIds;
        private string name;
        /// <summary>
        /// The distinct values seen across the ids. These three sets stay null when the scope is
        /// built from an empty id sequence, because Initialize returns before filling them.
        /// </summary>
        private HashSet<AssignerRegularity> regularities;
        private HashSet<int> regulars;
        private HashSet<int> indices;

        private bool detachActionCached;                                  // to not search every time we need to get these values again
        /// <summary>
        /// Holds the cached majority value. It is computed once from the children and not
        /// recomputed afterwards, even if the children change.
        /// </summary>
        private int detachAction;

        private bool disconnectFunctionCached;
        private int disconnectFunction;

        /// <summary>
        /// Set by AddTemplate when this scope's direct children disagree on either value.
        /// </summary>
        private bool viewActivator;
        /// <summary>
        /// True while any child reports ToggleDirectory, which covers flags raised anywhere deeper
        /// in the tree.
        /// </summary>
        private bool exitGroup;

        #endregion


        #region enum

        private enum GroupingMode { None, ByName, ByRegularity, ByRegular, ByIndex }           // how child is grouped into childData

        #endregion


        #region constructor

        /// <summary>
        /// The id is handed to the base class, and the ids are enumerated once, inside Initialize.
        /// </summary>
        public ResourceScope(int id, IEnumerable<FunctionGroupId> ids) : base(id)
        {
            Initialize(ids);
        }

        #endregion


        #region properties

        public List<FunctionGroupId> FunctionGroupIds
        {
            get => functionGroupIds;
            private set => functionGroupIds = value;
        }

        public string Name
        {
            get => name;
            private set => name = value;
        }

        public HashSet<AssignerRegularity> Regularities
        {
            get => regularities;
            private set => regularities = value;
        }

        public HashSet<int> Regulars
        {
            get => regulars;
            private set => regulars = value;
        }

        public HashSet<int> Indices
        {
            get => indices;
            private set => indices = value;
        }


        public int DetachAction
        {
            get => GetDetachAction();
        }

        /// <summary>
        /// Returns the most common DetachAction among the direct children, or 0 when there are
        /// none. GroupBy keeps first-seen order and OrderByDescending is stable, so a tie goes to
        /// the value that appears first. For example, children 3, 5, 5, 3 form two groups of count
        /// 2, and 3 wins.
        /// </summary>
        private int GetDetachAction()
        {
            if (!detachActionCached)
            {
                // Children must exist before they can be counted; otherwise an unbuilt scope would
                // always report 0.
                BuildChildren();
                var children = Children.OfType<ActivityDesigner>().ToList();
                if (children.Count > 0)
                {
                    var groups = children.Select(child => child.DetachAction).GroupBy(value => value).OrderByDescending(group => group.Count());
                    detachAction = groups.First().Key;
                }
                else
                    detachAction = 0;
                detachActionCached = true;
            }

            return detachAction;
        }

        public int DisconnectFunction
        {
            get => GetDisconnectFunction();
        }

        /// <summary>
        /// Computed the same way as GetDetachAction: the majority value across the direct children,
        /// ties going to the first seen, and 0 when the scope has no children.
        /// </summary>
        private int GetDisconnectFunction()
        {
            if (!disconnectFunctionCached)
            {
                BuildChildren();
                var children = Children.OfType<ActivityDesigner>().ToList();
                if (children.Count > 0)
                {
                    var groups = children.Select(child => child.DisconnectFunction).GroupBy(value => value).OrderByDescending(group => group.Count());
                    disconnectFunction = groups.First().Key;
                }
                else
                    disconnectFunction = 0;
                disconnectFunctionCached = true;
            }

            return disconnectFunction;
        }

        /// <summary>
        /// Raised with a null EventArgs through RaiseChanged whenever ViewActivator or ExitGroup
        /// actually changes value; a parent scope subscribes to it in BuildChildren.
        /// </summary>
        public event EventHandler nameInstance;
    
        public bool ViewActivator
        {
            get => viewActivator;
            set
            {
                // Raising only on a real change keeps the upward propagation from firing
                // repeatedly when a value is set again.
                if (value != viewActivator)
                {
                    viewActivator = value;
                    RaiseChanged();
                }
            }
        }

        public bool ExitGroup
        {
            get => exitGroup;
            private set
            {
                if (value != exitGroup)
                {
                    exitGroup = value;
                    RaiseChanged();
                }
            }
        }


        /// <summary>
        /// True if this scope itself shows a mismatch or any descendant does; OnChildChanged of the
        /// parent reads this.
        /// </summary>
        public bool ToggleDirectory()
        {
            return viewActivator || exitGroup;
        }


        /// <summary>
        /// Recomputes the mismatch flag for this level, then asks each child that is a
        /// BookmarkSettings to do the same, so one call on the root refreshes the whole subtree.
        /// </summary>
        public void AddTemplate()
        {
            // Start from false so a disagreement found earlier does not stick. The result is
            // assigned once, so the setter raises a change only if it differs from the previous one.
            bool mismatch = false;

            BuildChildren();
            var children = Children.OfType<ActivityDesigner>().ToList();
            // With zero or one child there is nothing to compare, so the mismatch flag stays
            // false.
            if (children.Count > 1)
            {
                int firstDetachAction = children[0].DetachAction;
                // For a nested scope, DetachAction is that scope's majority value, so a
                // disagreement hidden inside a subgroup is caught by the child's own AddTemplate
                // call instead.
                mismatch |= children.Any(child => child.DetachAction != firstDetachAction);
                int firstDisconnectFunction = children[0].DisconnectFunction;
                mismatch |= children.Any(child => child.DisconnectFunction != firstDisconnectFunction);
            }
            ViewActivator = mismatch;

            // The recursion runs after this level's flag is set; children that change their flags
            // raise nameInstance, which updates ExitGroup here through OnChildChanged.
            foreach (BookmarkSettings child in Children.OfType<BookmarkSettings>())
                child.AddTemplate();
        }

        #endregion


        #region protectedOverrideMethods

        /// <summary>
        /// Builds the children first so that the base implementation works on a filled Children
        /// collection rather than an empty one.
        /// </summary>
        public override GtNodeChildData DeploySymbol()
        {
            BuildChildren();
            return base.DeploySymbol();
        }

        /// <summary>
        /// Packs the summary shown for this node. For an empty scope the three sets passed here are
        /// null.
        /// </summary>
        public override GroupTreeNodeData EditSymbol()
        {
            return new GtFuncGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        #endregion


        #region privateMethods

        /// <summary>
        /// The grouping field is chosen in fixed priority: name, then regularity, then regular,
        /// then index, taking the first that varies. For example, ids named A, A, B give the name
        /// "*multiple*" and ByName, while the other sets are still collected. If all four fields
        /// agree, the mode stays None and no children are ever built.
        /// </summary>
        private void Initialize(IEnumerable<FunctionGroupId> ids)
        {
            FunctionGroupIds = ids.ToList();
            Grouping = GroupingMode.None;
            if (FunctionGroupIds.Count == 0)
            {
                // An empty scope keeps mode None and leaves the value sets unset.
                Name = "*none*";
                return;
            }

            var first = FunctionGroupIds.First();
            if (FunctionGroupIds.All(id => id.Name == first.Name))
                Name = first.Name;
            else
            {
                Name = "*multiple*";
                Grouping = GroupingMode.ByName;
            }

            if (FunctionGroupIds.All(id => id.Regularity == first.Regularity))
                Regularities = new HashSet<AssignerRegularity> { first.Regularity };
            else
            {
                Regularities = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(id => id.Regularity));
                if (Grouping == GroupingMode.None)
                    Grouping = GroupingMode.ByRegularity;
            }

            if (FunctionGroupIds.All(id => id.Regular == first.Regular))
                Regulars = new HashSet<int> { first.Regular };
            else
            {
                Regulars = new HashSet<int>(FunctionGroupIds.Select(id => id.Regular));
                if (Grouping == GroupingMode.None)
                    Grouping = GroupingMode.ByRegular;
            }

            if (FunctionGroupIds.All(id => id.Index == first.Index))
                Indices = new HashSet<int> { first.Index };
            else
            {
                Indices = new HashSet<int>(FunctionGroupIds.Select(id => id.Index));
                if (Grouping == GroupingMode.None)
                    Grouping = GroupingMode.ByIndex;
            }
        }


        /// <summary>
        /// Runs at most once per scope because of the HaveParsedChildren guard, so later calls are
        /// cheap. Mode None adds nothing but still marks the children as parsed.
        /// </summary>
        private void BuildChildren()
        {
            if (HaveParsedChildren)
                return;

            switch (Grouping)
            {
                case GroupingMode.ByName:
                    {
                        // Clearing first ensures that the rebuilt list holds only the groups
                        // derived below.
                        Children.Clear();

                        // Names are deduplicated and sorted so that each child appears once and in
                        // alphabetical order. For example, ids named B, A, A give a nested scope
                        // for the two A ids followed by a ServerDesigner for B.
                        var distinctNames = new HashSet<string>(FunctionGroupIds.Select(id => id.Name));
                        var sortedNames = distinctNames.ToList();
                        sortedNames.Sort();

                        var groups = sortedNames.Select(GetIdsByName);
                        foreach (List<FunctionGroupId> group in groups)
                            if (group.Count == 1)
                            {
                                ServerDesigner serverDesigner = new ServerDesigner(GroupDebugger.Instance.GetNextGuid(), group[0], string.Empty);
                                serverDesigner.nameInstance += OnChildChanged;
                                Children.Add(serverDesigner);
                            }
                            else
                            {
                                // A nested scope gets a fresh guid and runs Initialize on its
                                // subset; because its names now all match, it falls through to the
                                // next differing field.
                                ResourceScope resourceScope = new ResourceScope(GroupDebugger.Instance.GetNextGuid(), group);
                                resourceScope.nameInstance += OnChildChanged;
                                Children.Add(resourceScope);
                            }
                    }
                    break;

                case GroupingMode.ByRegularity:
                    {
                        Children.Clear();

                        // Uses the same pattern as the name case, keyed on regularity and sorted
                        // with the default comparer of AssignerRegularity.
                        var distinctRegularities = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(id => id.Regularity));
                        var sortedRegularities = distinctRegularities.ToList();
                        sortedRegularities.Sort();

                        var groups = sortedRegularities.Select(GetIdsByRegularity);
                        foreach (List<FunctionGroupId> group in groups)
                            if (group.Count == 1)
                            {
                                ServerDesigner serverDesigner = new ServerDesigner(GroupDebugger.Instance.GetNextGuid(), group[0], string.Empty);
                                serverDesigner.nameInstance += OnChildChanged;
                                Children.Add(serverDesigner);
                            }
                            else
                            {
                                ResourceScope resourceScope = new ResourceScope(GroupDebugger.Instance.GetNextGuid(), group);
                                resourceScope.nameInstance += OnChildChanged;
                                Children.Add(resourceScope);
                            }
                    }
                    break;

                case GroupingMode.ByRegular:
                    {
                        Children.Clear();

                        // Regular values are sorted in ascending numeric order before grouping.
                        var distinctRegulars = new HashSet<int>(FunctionGroupIds.Select(id => id.Regular));
                        var sortedRegulars = distinctRegulars.ToList();
                        sortedRegulars.Sort();

                        var groups = sortedRegulars.Select(GetIdsByRegular);
                        foreach (List<FunctionGroupId> group in groups)
                            if (group.Count == 1)
                            {
                                ServerDesigner serverDesigner = new ServerDesigner(GroupDebugger.Instance.GetNextGuid(), group[0], string.Empty);
                                serverDesigner.nameInstance += OnChildChanged;
                                Children.Add(serverDesigner);
                            }
                            else
                            {
                                ResourceScope resourceScope = new ResourceScope(GroupDebugger.Instance.GetNextGuid(), group);
                                resourceScope.nameInstance += OnChildChanged;
                                Children.Add(resourceScope);
                            }
                    }
                    break;

                // Reached only when name, regularity and regular all agree, so every id becomes
                // its own leaf, ordered by ascending Index through the SortedList.
                case GroupingMode.ByIndex:
                    {
                        Children.Clear();

                        var sortedIds = new SortedList<int, FunctionGroupId>(FunctionGroupIds.Count);
                        foreach (FunctionGroupId fgId in FunctionGroupIds)
                            sortedIds.Add(fgId.Index, fgId);
                        foreach (var entry in sortedIds)
                        {
                            ServerDesigner serverDesigner = new ServerDesigner(GroupDebugger.Instance.GetNextGuid(), entry.Value, string.Empty);
                            serverDesigner.nameInstance += OnChildChanged;
                            Children.Add(serverDesigner);
                        }
                    }
                    break;
            }

            HaveParsedChildren = true;
        }


        /// <summary>
        /// Recomputes ExitGroup from all children, not just the sender, so the flag clears once no
        /// child reports a mismatch any longer.
        /// </summary>
        private void OnChildChanged(object sender, EventArgs e)
        {
            ExitGroup = Children.OfType<BookmarkSettings>().Any(child => child.ToggleDirectory());
        }


        /// <summary>
        /// Raises the change event with null arguments; subscribers must not rely on the EventArgs.
        /// </summary>
        private void RaiseChanged()
        {
            nameInstance?.Invoke(this, null);
        }

        private GroupingMode Grouping
        {
            get => grouping;
            set { grouping = value; }
        }

        /// <summary>
        /// Set only during Initialize and read by BuildChildren to decide how the ids are split.
        /// </summary>
        private GroupingMode grouping;


        /// <summary>
        /// These helpers return every id matching the key, in original list order; BuildChildren
        /// calls them once per distinct key, so each id lands in exactly one group.
        /// </summary>
        private List<FunctionGroupId> GetIdsByName(string name)
        {
            return FunctionGroupIds.Where(id => id.Name == name).ToList();
        }

        private List<FunctionGroupId> GetIdsByRegularity(AssignerRegularity regularity)
        {
            return FunctionGroupIds.Where(id => id.Regularity == regularity).ToList();
        }

        private List<FunctionGroupId> GetIdsByRegular(int regular)
        {
            return FunctionGroupIds.Where(id => id.Regular == regular).ToList();
        }

        #endregion
    }
}
