/*
 * Builds a directory node over a set of control group ids and splits them into a sorted subtree on
 * demand. Initialize records the shared Name and the distinct Regularity, Regular and Index
 * values, then picks one field to split on. ParseChildren turns each value of that field into a
 * ConfigContext leaf when it matches one id, or into a nested DirectoryInfo when it matches
 * several. Each nested level shares the split field and every earlier one, so it splits on a later
 * field. Nesting therefore goes through Name, Regularity, Regular and Index.
 */
using System;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AssignerGroups.Debugger
{
    class DirectoryInfo : ToolboxProvider
    {
        private List<ControlGroupId> controlGroupIds;
        private string name;
        /// <summary>
        /// These hold the distinct values of each key field across the ids. They stay null when the
        /// id list is empty.
        /// </summary>
        private HashSet<AssignerRegularity> regularities;
        private HashSet<int> regulars;
        private HashSet<int> indices;
        /// <summary>
        /// Grouping takes the first field whose values differ, checked in the order Name,
        /// Regularity, Regular, Index. None means every id matches in all four fields.
        /// </summary>
        private enum GroupingMode
        {
            None, ByName, ByRegularity, ByRegular, ByIndex
        };
        private GroupingMode grouping;

        public DirectoryInfo(int id, IEnumerable<ControlGroupId> ids)
            : base(id)
        {
            Initialize(ids);
        }

        public List<ControlGroupId> ControlGroupIds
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


        public HashSet<AssignerRegularity> Regularities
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

        public HashSet<int> Regulars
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

        public HashSet<int> Indices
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

        public override GtNodeChildData DeploySymbol()
        {
            ParseChildren();
            return base.DeploySymbol();
        }

        public override GroupTreeNodeData EditSymbol()
        {
            return new GtContGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        /// <summary>
        /// The ids are copied once so later lookups see a fixed list. For example, ids ("A", r, 1,
        /// 0) and ("A", r, 2, 0) give Name "A", Regularities {r}, Regulars {1, 2}, Indices {0} and
        /// Grouping ByRegular, because Name and Regularity already match.
        /// </summary>
        private void Initialize(IEnumerable<ControlGroupId> ids)
        {
            ControlGroupIds = ids.ToList();
            Grouping = GroupingMode.None;

            // On an empty list only Name is set. Regularities, Regulars and Indices remain null
            // and Grouping stays None.
            if (ControlGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }

            ControlGroupId firstId = ControlGroupIds.First();

            if (ControlGroupIds.All(x => x.Name == firstId.Name))
            {
                Name = firstId.Name;
            }
            else
            {
                Name = "*multiple*";
                Grouping = GroupingMode.ByName;
            }

            if (ControlGroupIds.All(x => x.Regularity == firstId.Regularity))
            {
                Regularities = new HashSet<AssignerRegularity> { firstId.Regularity };
            }
            else
            {
                Regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select(x => x.Regularity));

                // Later checks set Grouping only while it is still None, which keeps the earliest
                // differing field.
                if (Grouping == GroupingMode.None)
                {
                    Grouping = GroupingMode.ByRegularity;
                }
            }

            if (ControlGroupIds.All(x => x.Regular == firstId.Regular))
            {
                Regulars = new HashSet<int> { firstId.Regular };
            }
            else
            {
                Regulars = new HashSet<int>(ControlGroupIds.Select(x => x.Regular));

                if (Grouping == GroupingMode.None)
                {
                    Grouping = GroupingMode.ByRegular;
                }
            }

            if (ControlGroupIds.All(x => x.Index == firstId.Index))
            {
                Indices = new HashSet<int> { firstId.Index };
            }
            else
            {
                Indices = new HashSet<int>(ControlGroupIds.Select(x => x.Index));

                if (Grouping == GroupingMode.None)
                {
                    Grouping = GroupingMode.ByIndex;
                }
            }
        }

        /// <summary>
        /// Builds the children once per node. A None grouping adds nothing but still marks the node
        /// as parsed.
        /// </summary>
        private void ParseChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            switch (Grouping)
            {
                case GroupingMode.ByName:
                    Children.Clear();
                    // Sorting the distinct names gives a stable child order. A name held by
                    // exactly one id becomes a ConfigContext leaf, and a name held by more becomes
                    // a nested DirectoryInfo over those ids.
                    List<string> namesList = new HashSet<string>(ControlGroupIds.Select(x => x.Name)).ToList();
                    namesList.Sort();
                    foreach (List<ControlGroupId> idList in namesList.Select(GetIdsWithName))
                    {
                        if (idList.Count == 1)
                        {
                            Children.Add(new ConfigContext(Singleton<GroupDebugger>.Instance.GetNextGuid(), idList[0]));
                        }
                        else
                        {
                            Children.Add(new DirectoryInfo(Singleton<GroupDebugger>.Instance.GetNextGuid(), idList));
                        }
                    }

                    break;
                case GroupingMode.ByRegularity:
                    Children.Clear();
                    // This case uses the same scheme keyed by Regularity, sorted with that type's
                    // default comparer.
                    List<AssignerRegularity> types = new HashSet<AssignerRegularity>(ControlGroupIds.Select(x => x.Regularity)).ToList();
                    types.Sort();
                    foreach (List<ControlGroupId> idList in types.Select(GetIdsWithRegularity))
                    {
                        if (idList.Count == 1)
                        {
                            Children.Add(new ConfigContext(Singleton<GroupDebugger>.Instance.GetNextGuid(), idList[0]));
                        }
                        else
                        {
                            Children.Add(new DirectoryInfo(Singleton<GroupDebugger>.Instance.GetNextGuid(), idList));
                        }
                    }

                    break;
                case GroupingMode.ByRegular:
                    Children.Clear();
                    // This case uses the same scheme keyed by Regular, in ascending numeric order.
                    List<int> colors = new HashSet<int>(ControlGroupIds.Select(x => x.Regular)).ToList();
                    colors.Sort();

                    foreach (List<ControlGroupId> idList in colors.Select(GetIdsWithRegular))
                    {
                        if (idList.Count == 1)
                        {
                            Children.Add(new ConfigContext(Singleton<GroupDebugger>.Instance.GetNextGuid(), idList[0]));
                        }
                        else
                        {
                            Children.Add(new DirectoryInfo(Singleton<GroupDebugger>.Instance.GetNextGuid(), idList));
                        }
                    }

                    break;
                case GroupingMode.ByIndex:
                    {
                        Children.Clear();
                        // This case is reached only when Name, Regularity and Regular all match.
                        // Each id becomes its own ConfigContext, and the sorted list orders them
                        // by ascending Index.
                        SortedList<int, ControlGroupId> indices = new SortedList<int, ControlGroupId>(ControlGroupIds.Count);
                        foreach (ControlGroupId id in ControlGroupIds)
                        {
                            indices.Add(id.Index, id);
                        }

                        foreach (KeyValuePair<int, ControlGroupId> pair in indices)
                        {
                            Children.Add(new ConfigContext(Singleton<GroupDebugger>.Instance.GetNextGuid(), pair.Value));
                        }

                        break;
                    }
            }

            HaveParsedChildren = true;
        }

        private GroupingMode Grouping
        {
            get
            {
                return grouping;
            }
            set
            {
                grouping = value;
            }
        }

        /// <summary>
        /// These helpers return the ids that match one value, in their original order. They serve
        /// as the selectors for the grouping cases above.
        /// </summary>
        private List<ControlGroupId> GetIdsWithName(string groupName)
        {
            return ControlGroupIds.Where(x => x.Name == groupName).ToList();
        }

        private List<ControlGroupId> GetIdsWithRegularity(AssignerRegularity regularity)
        {
            return ControlGroupIds.Where(x => x.Regularity == regularity).ToList();
        }

        private List<ControlGroupId> GetIdsWithRegular(int regular)
        {
            return ControlGroupIds.Where(x => x.Regular == regular).ToList();
        }

    }
}
