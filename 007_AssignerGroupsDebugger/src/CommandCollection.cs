/*
 * Builds a tree node that gathers several ControlGroupIds and, when deployed, splits them into
 * child nodes. Initialise runs once from the constructor. It summarises the ids into Name and into
 * the Regularities, Regulars and Indices sets. It also picks the split key: the first attribute
 * whose values differ, checked in the order name, regularity, regular, index. DeploySolution then
 * calls ParseChildren, which makes one child per distinct value of that key. A value held by a
 * single id gets a ConditionScope; a value held by several gets a nested CommandCollection, which
 * splits again on the next attribute that differs.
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
    internal class CommandCollection : SolutionEventArgs
    {
        #region Private data
        /// <summary>
        /// The members after None follow the order in which Initialise checks the attributes. None
        /// means the list is empty or every id agrees on all four attributes.
        /// </summary>
        private enum SubgroupChoice      // The choices of subgroup
        {
            None,
            ByName,
            ByRegularity,
            ByRegular,
            ByIndex,
        };
        private SubgroupChoice _subgroupChoice;
        #endregion

        public CommandCollection(int id, IEnumerable<ControlGroupId> controlGroupIds) : base(id)
        {
            Initialise(controlGroupIds);
        }

        public List<ControlGroupId> ControlGroupIds { get; private set; }
        public string Name { get; private set; }
        public HashSet<AssignerRegularity> Regularities { get; private set; }
        public HashSet<int> Regulars { get; private set; }
        public HashSet<int> Indices { get; private set; }

        private SubgroupChoice Subgrouping
        {
            get { return _subgroupChoice; }
            set { _subgroupChoice = value; }
        }

        #region Overrides
        /// <summary>
        /// ParseChildren is only reached from here, so nested nodes are built when this node is
        /// first deployed rather than in the constructor. It runs before the base call so that
        /// Children is already filled.
        /// </summary>
        public override GtNodeChildData DeploySolution()
        {
            ParseChildren();
            return base.DeploySolution();
        }
        /// <summary>
        /// If the collection was created with no ids, Regularities, Regulars and Indices are still
        /// null here, because Initialise returns right after setting Name.
        /// </summary>
        public override GroupTreeNodeData ConnectConfig()
        {
            return new GtContGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }
        #endregion

        #region Private Methods

        private void Initialise(IEnumerable<ControlGroupId> controlGroupIds)
        {
            // The ids are copied into a list once, so the All and Select passes below read a fixed
            // sequence instead of enumerating the caller's source again.
            ControlGroupIds = controlGroupIds.ToList();

            Subgrouping = SubgroupChoice.None;
            // With no ids, only Name is set; the three sets stay null and Subgrouping stays None.
            if (ControlGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }

            // All same name?
            ControlGroupId reg0 = ControlGroupIds.First();
            // Each check compares every id with the first one. Example: names A, A, B fail the
            // test, so Name becomes *multiple* and the ids will be split by name.
            if (ControlGroupIds.All(c => c.Name == reg0.Name))
            {
                Name = reg0.Name;
            }
            else
            {
                Name = "*multiple*";
                Subgrouping = SubgroupChoice.ByName;
            }

            // All same regularity?
            if (ControlGroupIds.All(c => c.Regularity == reg0.Regularity))
            {
                Regularities = new HashSet<AssignerRegularity> {reg0.Regularity};
            }
            else
            {
                Regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select(c => c.Regularity));
                // Only the first attribute that differs sets Subgrouping. A later difference is
                // still recorded in its set but does not replace the split key.
                if (Subgrouping == SubgroupChoice.None)
                {
                    Subgrouping = SubgroupChoice.ByRegularity;
                }
            }

            // All same regular?
            if (ControlGroupIds.All(c => c.Regular == reg0.Regular))
            {
                Regulars = new HashSet<int>{reg0.Regular};
            }
            else
            {
                // Example: ids (A, r, 2, 0) and (A, r, 3, 1) share name and regularity.
                // Subgrouping is therefore still None here, becomes ByRegular, and Regulars is {2,
                // 3}.
                Regulars = new HashSet<int>(ControlGroupIds.Select(c => c.Regular));
                if (Subgrouping == SubgroupChoice.None)
                {
                    Subgrouping = SubgroupChoice.ByRegular;
                }
            }

            // All same index?
            if (ControlGroupIds.All(c => c.Index == reg0.Index))
            {
                Indices = new HashSet<int> {reg0.Index};
                // This return only skips the index step below; Subgrouping keeps whatever was
                // chosen above.
                return;
            }

            Indices = new HashSet<int>(ControlGroupIds.Select(c => c.Index));
            if (Subgrouping == SubgroupChoice.None)
            {
                Subgrouping = SubgroupChoice.ByIndex;
            }
        }

        /// <summary>
        /// HaveParsedChildren makes this run at most once per node. For None no case matches, so
        /// Children is left as it is but is still marked as parsed.
        /// </summary>
        private void ParseChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            switch (Subgrouping)
            {
                case SubgroupChoice.ByName:
                {
                    // Remove the dummy child
                    Children.Clear();

                    // Now add one node for each name
                    List<string> names = new HashSet<string>(ControlGroupIds.Select(c => c.Name)).ToList();
                    // The HashSet drops repeated names and the sort orders the children ascending.
                    // Example: ids named B, A, B give a child for A, then one for B.
                    names.Sort();
                    foreach (List<ControlGroupId> groupIds in names.Select(GroupIdsWithName))
                    {
                        {
                            // A name held by one id becomes a ConditionScope. Several ids become a
                            // nested CommandCollection; since those ids share this name, it splits
                            // on regularity, regular or index instead.
                            if (groupIds.Count == 1)
                            {
                                Children.Add(new ConditionScope(Singleton<GroupDebugger>.Instance.LoadMethod(),
                                    groupIds[0]));
                            }
                            else
                            {
                                // Each child gets its own id from LoadMethod on the GroupDebugger
                                // singleton.
                                Children.Add(new CommandCollection(Singleton<GroupDebugger>.Instance.LoadMethod(), groupIds));
                            }
                        }
                    }

                    break;
                }
                case SubgroupChoice.ByRegularity:
                {
                    // Remove the dummy child
                    Children.Clear();

                    // Now add one node for each regularity
                    List<AssignerRegularity> regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select(
                        c => c.Regularity)).ToList();
                    // Regularities are sorted with the default comparer for AssignerRegularity, so
                    // sibling order follows that comparison.
                    regularities.Sort();
                    foreach (List<ControlGroupId> groupIds in regularities.Select(GroupIdsWithRegularity))
                    {
                        {
                            if (groupIds.Count == 1)
                            {
                                Children.Add(
                                    new ConditionScope(Singleton<GroupDebugger>.Instance.LoadMethod(), groupIds[0]));
                            }
                            else
                            {
                                Children.Add(new CommandCollection(Singleton<GroupDebugger>.Instance.LoadMethod(), groupIds));
                            }
                        }
                    }

                    break;
                }
                case SubgroupChoice.ByRegular:
                {
                    // Remove the dummy child
                    Children.Clear();

                    // Now add one node for each regular
                    List<int> regulars = new HashSet<int>(ControlGroupIds.Select(c => c.Regular)).ToList();
                    regulars.Sort();
                    // Continuing the example above, regulars 2 and 3 each match one id, giving two
                    // ConditionScope children in that order.
                    foreach (List<ControlGroupId> groupIds in regulars.Select(GroupIdsWithRegular))
                    {
                        {
                            if (groupIds.Count == 1)
                            {
                                Children.Add(
                                    new ConditionScope(Singleton<GroupDebugger>.Instance.LoadMethod(), groupIds[0]));
                            }
                            else
                            {
                                Children.Add(new CommandCollection(Singleton<GroupDebugger>.Instance.LoadMethod(), groupIds));
                            }
                        }
                    }

                    break;
                }
                // Indices can only be the split key when name, regularity and regular all agree.
                // No nested collection is made here; each id becomes its own ConditionScope.
                case SubgroupChoice.ByIndex:
                {
                    // Remove the dummy child
                    Children.Clear();

                    // Order by index
                    SortedList<int, ControlGroupId> orderedList = new SortedList<int, ControlGroupId>(
                        ControlGroupIds.Count);
                    // SortedList keys on Index, so the loop below adds children in ascending index
                    // order whatever the input order.
                    foreach (ControlGroupId groupId in ControlGroupIds)
                    {
                        orderedList.Add(groupId.Index, groupId);
                    }

                    foreach (KeyValuePair<int, ControlGroupId> pair in orderedList)
                    {
                        Children.Add(new ConditionScope(Singleton<GroupDebugger>.Instance.LoadMethod(), pair.Value));
                    }
                    break;
                }
            }
            // Clean up
            HaveParsedChildren = true;
        }

        #region Various sorting

        /// <summary>
        /// These helpers feed the Select calls above. Each gathers, in their original order, the
        /// ids that share one value of the split attribute.
        /// </summary>
        private List<ControlGroupId> GroupIdsWithName(string name)
        {
            return ControlGroupIds.Where(c => c.Name == name).ToList();
        }

        private List<ControlGroupId> GroupIdsWithRegularity(AssignerRegularity regularity)
        {
            return ControlGroupIds.Where(c => c.Regularity == regularity).ToList();
        }

        private List<ControlGroupId> GroupIdsWithRegular(int regular)
        {
            return ControlGroupIds.Where(c => c.Regular == regular).ToList();
        }
        #endregion
        #endregion
    }
}
