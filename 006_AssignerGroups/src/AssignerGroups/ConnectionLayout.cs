/*
 * Builds one node of a tree that sorts a set of control-group ids. The constructor works out which
 * of name, regularity, regular and index differ across the ids, and picks the first that does as
 * the split key. When AddDeployment runs, ParseChildren splits the ids by that key in sorted
 * order. Each single-id bucket becomes a StoreInfo leaf and each larger bucket becomes a nested
 * ConnectionLayout, which repeats the process on its own subset. FindDrive summarises the node
 * from the name and value sets computed up front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class ConnectionLayout : OptionsScope
    {
        /// <summary>
        /// Split keys in priority order. None means the ids agree on all four fields or the list is
        /// empty, so the node gets no children.
        /// </summary>
        private enum GroupingMode
        {
            None = 0,
            ByName = 1,
            ByRegularity = 2,
            ByRegular = 3,
            ByIndex = 4
        }

        private List<ControlGroupId> controlGroupIds;

        private string name;

        /// <summary>
        /// Holds the distinct Regularity values of the ids. It stays null for an empty id list, as
        /// do Regulars and Indices.
        /// </summary>
        private HashSet<AssignerRegularity> regularities;

        private HashSet<Int32> regulars;

        private HashSet<Int32> indices;

        private GroupingMode grouping;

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

        public HashSet<Int32> Regulars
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

        public HashSet<Int32> Indices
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

        public ConnectionLayout(int guid, IEnumerable<ControlGroupId> controlGroupIds)
            : base(guid)
        {
            Initialise(controlGroupIds);
        }

        public override GtNodeChildData AddDeployment()
        {
            // Children are built lazily here, before the base class assembles the deployment data
            // from them.
            ParseChildren();
            return base.AddDeployment();
        }

        public override GroupTreeNodeData FindDrive()
        {
            // Passes the sets computed in Initialise, which are null when the node was built from
            // no ids.
            return new GtContGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        private void Initialise(IEnumerable<ControlGroupId> controlGroupIds)
        {
            // Copies the incoming sequence, so the counts, the All checks and the later filters
            // all see the same list.
            ControlGroupIds = controlGroupIds.ToList();
            Grouping = GroupingMode.None;
            // For empty input the name is "*none*", Grouping stays None and the three value sets
            // remain unassigned.
            if (ControlGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }
            ControlGroupId first = ControlGroupIds.First<ControlGroupId>();
            if (ControlGroupIds.All((ControlGroupId nn) => nn.Name == first.Name))
            {
                Name = first.Name;
            }
            else
            {
                Name = "*multiple*";
                // Name wins the split: once names differ, the later checks still fill the value
                // sets but leave Grouping unchanged.
                Grouping = GroupingMode.ByName;
            }
            if (ControlGroupIds.All((ControlGroupId nn) => nn.Regularity == first.Regularity))
            {
                Regularities = new HashSet<AssignerRegularity>()
                {
                    first.Regularity
                };
            }
            else
            {
                Regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select((ControlGroupId nn) => nn.Regularity));
                // Only the first differing field sets Grouping. For example, ids that share a name
                // but differ in both Regularity and Index get ByRegularity, and the split by index
                // happens in a nested node lower down.
                if (Grouping == GroupingMode.None)
                {
                    Grouping = GroupingMode.ByRegularity;
                }
            }
            if (ControlGroupIds.All((ControlGroupId nn) => nn.Regular == first.Regular))
            {
                Regulars = new HashSet<Int32>()
                {
                    first.Regular
                };
            }
            else
            {
                Regulars = new HashSet<Int32>(ControlGroupIds.Select((ControlGroupId nn) => nn.Regular));
                if (Grouping == GroupingMode.None)
                {
                    Grouping = GroupingMode.ByRegular;
                }
            }
            if (ControlGroupIds.All((ControlGroupId nn) => nn.Index == first.Index))
            {
                Indices = new HashSet<Int32>()
                {
                    first.Index
                };
                // All indices are equal, so there is nothing left to split by index.
                return;
            }
            Indices = new HashSet<Int32>(ControlGroupIds.Select((ControlGroupId nn) => nn.Index));
            if (Grouping == GroupingMode.None)
            {
                // Reached only when name, regularity and regular all agree, so index is the one
                // field left to split on.
                Grouping = GroupingMode.ByIndex;
            }
        }

        private void ParseChildren()
        {
            // This guard makes repeated AddDeployment calls reuse the existing children instead of
            // allocating new guids.
            if (HaveParsedChildren)
            {
                return;
            }
            // With Grouping None no case matches: Children is left as it was, and the node is
            // still marked parsed.
            switch (Grouping)
            {
            case GroupingMode.ByName:
            {
                Children.Clear();
                // Gives one child per distinct name, in sorted order. For ids A/r1, A/r2 and B/r1
                // (name/regularity), the buckets are A {A/r1, A/r2} and B {B/r1}. A becomes a
                // ConnectionLayout that, sharing one name, splits ByRegularity into two StoreInfo
                // leaves; B becomes a StoreInfo directly.
                List<string> list = new HashSet<string>(ControlGroupIds.Select((ControlGroupId nn) => nn.Name)).ToList();
                list.Sort();
                foreach (List<ControlGroupId> item in list.Select((string nn) => HandleName(nn)))
                {
                    if (item.Count == 1)
                    {
                        // Each child gets a fresh int from
                        // Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork() as
                        // its guid.
                        Children.Add(new StoreInfo(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), item[0]));
                    }
                    else
                    {
                        // The nested layout reruns Initialise on its bucket. All of its ids share
                        // this key, so it picks a later field or None.
                        Children.Add(new ConnectionLayout(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), item));
                    }
                }
                break;
            }
            case GroupingMode.ByRegularity:
            {
                Children.Clear();
                // Same pattern as the name split, keyed on the distinct Regularity values.
                List<AssignerRegularity> list2 = new HashSet<AssignerRegularity>(ControlGroupIds.Select((ControlGroupId nn) => nn.Regularity)).ToList();
                list2.Sort();
                foreach (List<ControlGroupId> item2 in list2.Select((AssignerRegularity nn) => HandleRegularity(nn)))
                {
                    if (item2.Count == 1)
                    {
                        Children.Add(new StoreInfo(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), item2[0]));
                    }
                    else
                    {
                        Children.Add(new ConnectionLayout(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), item2));
                    }
                }
                break;
            }
            case GroupingMode.ByRegular:
            {
                Children.Clear();
                // Same pattern again, keyed on the distinct Regular values.
                List<Int32> list3 = new HashSet<Int32>(ControlGroupIds.Select((ControlGroupId nn) => nn.Regular)).ToList();
                list3.Sort();
                foreach (List<ControlGroupId> item3 in list3.Select((Int32 nn) => HandleRegular(nn)))
                {
                    if (item3.Count == 1)
                    {
                        Children.Add(new StoreInfo(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), item3[0]));
                    }
                    else
                    {
                        Children.Add(new ConnectionLayout(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), item3));
                    }
                }
                break;
            }
            case GroupingMode.ByIndex:
            {
                Children.Clear();
                // No buckets here: every id becomes a StoreInfo leaf, ordered by Index.
                // SortedList.Add throws ArgumentException on a repeated key, so this branch relies
                // on each id having its own Index.
                SortedList<Int32, ControlGroupId> sortedList = new SortedList<Int32, ControlGroupId>(ControlGroupIds.Count);
                foreach (ControlGroupId controlGroupId in ControlGroupIds)
                {
                    sortedList.Add(controlGroupId.Index, controlGroupId);
                }
                foreach (KeyValuePair<Int32, ControlGroupId> item4 in sortedList)
                {
                    Children.Add(new StoreInfo(Singleton<PageInfo>.Instance.AllocateActivatorAndDisconnectNetwork(), item4.Value));
                }
                break;
            }
            }
            HaveParsedChildren = true;
        }

        /// <summary>
        /// HandleName, HandleRegularity and HandleRegular each return the ids matching one key
        /// value, in their original list order.
        /// </summary>
        private List<ControlGroupId> HandleName(string name)
        {
            return ControlGroupIds.Where((ControlGroupId nn) => nn.Name == name).ToList();
        }

        private List<ControlGroupId> HandleRegularity(AssignerRegularity regularity)
        {
            return ControlGroupIds.Where((ControlGroupId nn) => nn.Regularity == regularity).ToList();
        }

        private List<ControlGroupId> HandleRegular(Int32 regular)
        {
            return ControlGroupIds.Where((ControlGroupId nn) => nn.Regular == regular).ToList();
        }
    }
}
