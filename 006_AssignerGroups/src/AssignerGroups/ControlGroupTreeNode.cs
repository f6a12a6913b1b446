/*
 * Defines tree nodes for the control group view, all built on ConditionLayout: one for a single
 * control, one for a single control group, and one for a set of groups shown as one entry. Child
 * nodes are built lazily when ConnectForm is called, and HaveParsedChildren stops them from being
 * built again. A group node lists its contained groups and then its controls, looked up through
 * GroupManager. A multi-group node splits its groups by the first attribute that differs among
 * name, regularity, regular and index, and nests further multi-group nodes for values still shared
 * by several groups. RebuildDisk returns data built from the node's Guid and its identifying
 * values.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Class that represents a single control
    /// </summary>
    internal class FileQueue: ConditionLayout
    {
        private NetworkControlId networkControlId;

        public FileQueue(int nodeId, NetworkControlId controlId) : base(nodeId)
        {
            NetworkControlId = controlId;
        }

        public NetworkControlId NetworkControlId
        {
            get
            {
                return networkControlId;
            }
            private set
            {
                networkControlId = value;
            }
        }

        /// <summary>
        /// The returned data carries only the node Guid and the control id.
        /// </summary>
        public override GroupTreeNodeData RebuildDisk()
        {
            return new GtContSimpleNodeData(Guid, NetworkControlId);
        }
    }

    /// <summary>
    /// Class that represents one control group node in the control group
    /// view.
    /// </summary>
    internal class DirectoryTree : ConditionLayout
    {            
        private ControlGroupId controlGroupId;

        public DirectoryTree(int nodeId, ControlGroupId controlGroupId)
            : base(nodeId)
        {
            ControlGroupId = controlGroupId;
        }

        public ControlGroupId ControlGroupId
        {
            get
            {
                return controlGroupId;
            }
            private set
            {
                controlGroupId = value;
            }
        }

        /// <summary>
        /// The children are built before the base call, so the base implementation runs with the
        /// child list already filled in.
        /// </summary>
        public override GtNodeChildData ConnectForm()
        {
            EnsureChildren();
            return base.ConnectForm();
        }

        public override GroupTreeNodeData RebuildDisk()
        {
            return new GtContGroupSimpleNodeData(Guid, ControlGroupId);
        }
        /// <summary>
        /// The children are built once. Contained groups come first and then controls, each in the
        /// order the group returns them.
        /// </summary>
        private void EnsureChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }
            // The list is cleared before the lookup, so a group that can no longer be found leaves
            // this node with no children.
            Children.Clear();

            ControlGroup cgp = Singleton<GroupManager>.Instance.FindControlGroup(ControlGroupId);

            // This return leaves HaveParsedChildren unset, so the next ConnectForm clears the list
            // and tries the lookup again.
            if (cgp == null)
            {
                return;
            }

            //and each of its contained control groups
            foreach (ControlGroupId childCgId in cgp.GetContainedControlGroupIds())
            {
                /*Create a new cg node as a child of this one*/
                Children.Add(new DirectoryTree(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), childCgId));
            }

            // Each child, group or control, gets its node id from a separate
            // AllocateAssistantAndClearServer call.
            foreach (NetworkControlId controlId in cgp.GetControlIds())
            {
                Children.Add(new FileQueue(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), controlId));
            }

            HaveParsedChildren = true;
        }
    }

    /// <summary>
    /// A compound node that contains groups
    /// </summary>
    internal class ClientStack : ConditionLayout
    {
        /// <summary>
        /// These are the groups this node stands for. The name and the three sets below summarise
        /// their attributes for RebuildDisk.
        /// </summary>
        private System.Collections.Generic.List<ControlGroupId> controlGroupIds;
        private string name;
        /// <summary>
        /// This set and the two below hold one value when every group agrees on it, and otherwise
        /// every distinct value. All three stay null when there are no groups.
        /// </summary>
        private System.Collections.Generic.HashSet<AssignerRegularity> regularities;
        private System.Collections.Generic.HashSet<int> regulars;
        private System.Collections.Generic.HashSet<int> indices;

        public ClientStack(int nodeId, System.Collections.Generic.IEnumerable<ControlGroupId> controlGroupIds)
            : base(nodeId)
        {
            Initialise(controlGroupIds);
        }

        public System.Collections.Generic.List<ControlGroupId> ControlGroupIds
        {
            get
            {
                return controlGroupIds;
            }
            private set
            {
                controlGroupIds = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                name = value;
            }
        }

        public System.Collections.Generic.HashSet<AssignerRegularity> Regularities
        {
            get
            {
                return regularities;
            }
            private set
            {
                regularities = value;
            }
        }

        public System.Collections.Generic.HashSet<int> Regulars
        {
            get
            {
                return regulars;
            }
            private set
            {
                regulars = value;
            }
        }
        public System.Collections.Generic.HashSet<int> Indices
        {
            get
            {
                return indices;
            }
            private set
            {
                indices = value;
            }
        }

        /// <summary>
        /// Children are created on first connection rather than in the constructor, so nested nodes
        /// are only built for branches that are actually connected.
        /// </summary>
        public override GtNodeChildData ConnectForm()
        {
            EnsureChildren();
            return base.ConnectForm();
        }

        public override GroupTreeNodeData RebuildDisk()
        {
            // Name is a real group name only when every group shares it. Otherwise it is one of
            // the placeholder strings set in Initialise.
            return new GtContGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        /// <summary>
        /// Sets which attribute EnsureChildren splits the groups on. None means no split, and no
        /// children are created.
        /// </summary>
        private enum ExpandMode
        {
            None,
            ByName,
            ByRegularity,
            ByRegular,
            ByIndex
        }
        
        private ExpandMode expandMode;
        private ExpandMode Expansion
        {
            get
            {
                return expandMode;
            }
            set
            {
                expandMode = value;
            }
        }

        /// <summary>
        /// The attributes are checked in the order name, regularity, regular, index, and Expansion
        /// takes the first one that differs. Later checks only fill their sets. For example, three
        /// groups with the same name, regularities R1, R1 and R2, and equal regular and index
        /// values give that name, Regularities {R1, R2}, single-value Regulars and Indices, and
        /// ByRegularity.
        /// </summary>
        private void Initialise(System.Collections.Generic.IEnumerable<ControlGroupId> ids)
        {
            ControlGroupIds = System.Linq.Enumerable.ToList(ids);
            Expansion = ExpandMode.None;

            // With no groups, the name is a placeholder, Expansion stays None, and the three sets
            // stay null, so RebuildDisk passes null sets.
            if (ControlGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }

            // The first group is the reference, and each All call compares every group against it.
            var controlGroup = System.Linq.Enumerable.First(ControlGroupIds);
            if (System.Linq.Enumerable.All(ControlGroupIds, g => g.Name == controlGroup.Name))
            {
                Name = controlGroup.Name;
            }
            else
            {
                Name = "*multiple*";
                Expansion = ExpandMode.ByName;
            }

            if (System.Linq.Enumerable.All(ControlGroupIds, g => g.Regularity == controlGroup.Regularity))
            {
                Regularities = new System.Collections.Generic.HashSet<AssignerRegularity> { controlGroup.Regularity };
            }
            else
            {
                Regularities = new System.Collections.Generic.HashSet<AssignerRegularity>(System.Linq.Enumerable.Select(ControlGroupIds, g => g.Regularity));
                // The check for None keeps an earlier, higher-priority split choice from being
                // overwritten.
                if (Expansion == ExpandMode.None)
                {
                    Expansion = ExpandMode.ByRegularity;
                }
            }

            if (System.Linq.Enumerable.All(ControlGroupIds, g => g.Regular == controlGroup.Regular))
            {
                Regulars = new System.Collections.Generic.HashSet<int> { controlGroup.Regular };
            }
            else
            {
                Regulars = new System.Collections.Generic.HashSet<int>(System.Linq.Enumerable.Select(ControlGroupIds, g => g.Regular));
                if (Expansion == ExpandMode.None)
                {
                    Expansion = ExpandMode.ByRegular;
                }
            }

            if (System.Linq.Enumerable.All(ControlGroupIds, g => g.Index == controlGroup.Index))
            {
                Indices = new System.Collections.Generic.HashSet<int> { controlGroup.Index };
            }
            else
            {
                Indices = new System.Collections.Generic.HashSet<int>(System.Linq.Enumerable.Select(ControlGroupIds, g => g.Index));
                if (Expansion == ExpandMode.None)
                {
                    Expansion = ExpandMode.ByIndex;
                }
            }
        }

        /// <summary>
        /// For name, regularity or regular, each distinct value, in sorted order, becomes one
        /// child. A value held by one group gives a plain group node. A value held by several
        /// groups gives a nested ClientStack, whose own Initialise finds that attribute equal and
        /// picks a later one. For example, if names differ across groups A with R1, A with R2 and B
        /// with R1, the children are a ClientStack for both A groups, which later splits by
        /// regularity, and a group node for B.
        /// </summary>
        private void EnsureChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }
            // ExpandMode.None has no case, so the child list is left untouched, but the flag is
            // still set below.
            switch (Expansion)
            {
            case ExpandMode.ByName:
                Children.Clear();

                // The HashSet removes repeated values, and the sort then orders the children by
                // ascending name.
                var names = System.Linq.Enumerable.ToList(new System.Collections.Generic.HashSet<string>(
                    System.Linq.Enumerable.Select(ControlGroupIds, g => g.Name)));
                names.Sort();

                // GroupsWithName is passed as the selector, so each sublist holds the groups with
                // that name, in their original order.
                foreach (var sublist in System.Linq.Enumerable.Select(names, GroupsWithName))
                {
                    if (sublist.Count == 1)
                    {
                        Children.Add(new DirectoryTree(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), sublist[0]));
                    }
                    else
                    {
                        Children.Add(new ClientStack(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), sublist));
                    }
                }
                break;
            case ExpandMode.ByRegularity:
                Children.Clear();

                var regularityList = System.Linq.Enumerable.ToList(new System.Collections.Generic.HashSet<AssignerRegularity>(
                    System.Linq.Enumerable.Select(ControlGroupIds, g => g.Regularity)));
                // AssignerRegularity values are sorted with their default comparer.
                regularityList.Sort();

                foreach (var sublist in System.Linq.Enumerable.Select(regularityList, GroupsWithRegularity))
                {
                    if (sublist.Count == 1)
                    {
                        Children.Add(new DirectoryTree(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), sublist[0]));
                    }
                    else
                    {
                        Children.Add(new ClientStack(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), sublist));
                    }
                }
                break;
            case ExpandMode.ByRegular:
                Children.Clear();

                var regularList = System.Linq.Enumerable.ToList(new System.Collections.Generic.HashSet<int>(
                    System.Linq.Enumerable.Select(ControlGroupIds, g => g.Regular)));
                regularList.Sort();

                foreach (var sublist in System.Linq.Enumerable.Select(regularList, GroupsWithRegular))
                {
                    if (sublist.Count == 1)
                    {
                        Children.Add(new DirectoryTree(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), sublist[0]));
                    }
                    else
                    {
                        Children.Add(new ClientStack(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), sublist));
                    }
                }
                break;
            // This case is reached only when name, regularity and regular all agree. Every group
            // then becomes a plain group node, ordered by index and never nested.
            case ExpandMode.ByIndex:
                {
                    Children.Clear();

                    // The SortedList enumerates in ascending key order, so the children follow the
                    // groups' Index values.
                    var sortedList = new System.Collections.Generic.SortedList<int, ControlGroupId>(ControlGroupIds.Count);
                    foreach (var controlGroupId in ControlGroupIds)
                    {
                        sortedList.Add(controlGroupId.Index, controlGroupId);
                    }

                    foreach (var pair in sortedList)
                    {
                        Children.Add(new DirectoryTree(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), pair.Value));
                    }
                    break;
                }
            }
            HaveParsedChildren = true;
        }

        /// <summary>
        /// This helper and the two below keep the original order of ControlGroupIds while filtering
        /// it.
        /// </summary>
        private System.Collections.Generic.List<ControlGroupId> GroupsWithName(string groupName)
        {
            return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(ControlGroupIds, x => x.Name == groupName));
        }

        private System.Collections.Generic.List<ControlGroupId> GroupsWithRegularity(AssignerRegularity regularity)
        {
            return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(ControlGroupIds, x => x.Regularity == regularity));
        }

        private System.Collections.Generic.List<ControlGroupId> GroupsWithRegular(int regular)
        {
            return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(ControlGroupIds, x => x.Regular == regular));
        }
    }
}
