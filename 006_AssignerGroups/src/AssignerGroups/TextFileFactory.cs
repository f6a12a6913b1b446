/*
 * Represents a set of control group ids as one tree node and splits it into children on demand.
 * The constructor summarises the set: it records the shared name or "*multiple*", the distinct
 * regularities, regulars and indices, and the first of name, regularity, regular and index on
 * which the ids differ. ParseChildren, run from SortPartition, groups the ids by that key in
 * sorted order. A single id becomes an ActivatorQueue and several ids become a nested
 * TextFileFactory that repeats the process on the next key that varies. Under index splitting
 * every id becomes its own ActivatorQueue.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
namespace PRIRORA.AssignerGroups
{
    internal class TextFileFactory : StubDesigner
    {
        private List<ControlGroupId> controlGroupIds;
        private string name;
        private HashSet<AssignerRegularity> regularities;
        private HashSet<int> regulars;
        private HashSet<int> indices;
        /// <summary>
        /// Split key chosen by Initialise; None means there are no ids or all ids agree on every
        /// field.
        /// </summary>
        private GroupingKind grouping;

        public TextFileFactory (int nodeId, IEnumerable<ControlGroupId> controlGroupIds) : base (nodeId)
        {
            Initialise (controlGroupIds);
        }

        public List<ControlGroupId> ControlGroupIds
        {
            get { return controlGroupIds; }
            private set { controlGroupIds = value; }
        }

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public HashSet<AssignerRegularity> Regularities
        {
            get { return regularities; }
            private set { regularities = value; }
        }

        public HashSet<int> Regulars
        {
            get { return regulars; }
            private set { regulars = value; }
        }

        public HashSet<int> Indices
        {
            get { return indices; }
            private set { indices = value; }
        }

        public override GtNodeChildData SortPartition ()
        {
            ParseChildren ();
            return base.SortPartition ();
        }

        public override GroupTreeNodeData ReducePlugin ()
        {
            return new GtContGroupsSimpleNodeData (Guid, Name, Regularities, Regulars, Indices);
        }

        /// <summary>
        /// Each check compares every id with the first. Grouping is set only by the first field
        /// that differs, in the order name, regularity, regular, index, because later branches test
        /// for None. Example with (name, regularity, regular, index): ids (A, r1, 0, 0), (A, r1, 0,
        /// 1) and (B, r1, 0, 0) give Name "*multiple*", Regularities {r1}, Regulars {0}, Indices
        /// {0, 1} and Grouping ByName.
        /// </summary>
        private void Initialise (IEnumerable<ControlGroupId> groupIds)
        {
            ControlGroupIds = groupIds.ToList();
            Grouping       = GroupingKind.None;

            // With no ids, Name is "*none*" and Grouping stays None. Regularities, Regulars and
            // Indices stay null, so ReducePlugin passes nulls for them.
            if (ControlGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }

            ControlGroupId first = ControlGroupIds.First ();

            if (ControlGroupIds.All (g => g.Name == first.Name))
                Name = first.Name;
            else
            {
                Name       = "*multiple*";
                Grouping = GroupingKind.ByName;
            }

            if (ControlGroupIds.All (g => g.Regularity == first.Regularity))
                Regularities = new HashSet<AssignerRegularity> { first.Regularity };
            else
            {
                Regularities = new HashSet<AssignerRegularity> (ControlGroupIds.Select (g => g.Regularity));
                if (Grouping == GroupingKind.None)
                    Grouping = GroupingKind.ByRegularity;
            }

            if (ControlGroupIds.All (g => g.Regular == first.Regular))
                Regulars = new HashSet<int> { first.Regular };
            else
            {
                Regulars = new HashSet<int> (ControlGroupIds.Select (g => g.Regular));
                if (Grouping == GroupingKind.None)
                    Grouping = GroupingKind.ByRegular;
            }

            if (ControlGroupIds.All (g => g.Index == first.Index))
                Indices = new HashSet<int> { first.Index };
            else
            {
                Indices = new HashSet<int> (ControlGroupIds.Select (g => g.Index));
                if (Grouping == GroupingKind.None)
                    Grouping = GroupingKind.ByIndex;
            }
        }

        private void ParseChildren ()
        {
            if (HaveParsedChildren)
                return;

            // For None no case matches, so Children is neither cleared nor filled, yet the node is
            // still marked as parsed.
            switch (Grouping)
            {
                case GroupingKind.ByName:
                    Children.Clear();
                    List<string> names = new HashSet<string>(ControlGroupIds.Select (g => g.Name)).ToList();
                    names.Sort();
                    // Continuing the example, the names sort to A then B. A holds two ids and
                    // becomes a TextFileFactory whose own Initialise sees only the index differ
                    // and picks ByIndex. B holds one id and becomes an ActivatorQueue.
                    foreach (List<ControlGroupId> subG in names.Select (GroupsWithName))
                        if (subG.Count == 1)
                            Children.Add (new ActivatorQueue (Singleton<DialogFactory>.Instance.ExtractMenu (), subG[0]));
                        else
                            Children.Add (new TextFileFactory (Singleton<DialogFactory>.Instance.ExtractMenu (), subG));
                    break;
                case GroupingKind.ByRegularity:
                    Children.Clear();
                    List<AssignerRegularity> regularityList = new HashSet<AssignerRegularity>(ControlGroupIds.Select (g => g.Regularity)).ToList();
                    regularityList.Sort();
                    // Same split as by name, keyed on regularity. It is reached only when every id
                    // shares one name, so a sub-factory's next differing key is regular or index.
                    foreach (List<ControlGroupId> subG in regularityList.Select (GroupsWithRegularity))
                        if (subG.Count == 1)
                            Children.Add (new ActivatorQueue (Singleton<DialogFactory>.Instance.ExtractMenu (), subG[0]));
                        else
                            Children.Add (new TextFileFactory (Singleton<DialogFactory>.Instance.ExtractMenu (), subG));
                    break;
                case GroupingKind.ByRegular:
                    Children.Clear();
                    List<int> regularList = new HashSet<int>(ControlGroupIds.Select (g => g.Regular)).ToList();
                    regularList.Sort();
                    // Reached only when names and regularities all match, so a sub-factory made
                    // here can differ only by index.
                    foreach (List<ControlGroupId> subG in regularList.Select (GroupsWithRegular))
                        if (subG.Count == 1)
                            Children.Add (new ActivatorQueue (Singleton<DialogFactory>.Instance.ExtractMenu (), subG[0]));
                        else
                            Children.Add (new TextFileFactory (Singleton<DialogFactory>.Instance.ExtractMenu (), subG));
                    break;
                case GroupingKind.ByIndex:
                    Children.Clear();
                    // Index is the last key, so no further nesting happens. The SortedList orders
                    // the ids by Index, and each id becomes its own ActivatorQueue.
                    SortedList<int, ControlGroupId> sorted = new SortedList<int, ControlGroupId> (ControlGroupIds.Count);
                    foreach (ControlGroupId group in ControlGroupIds)
                        sorted.Add (group.Index, group);
                    foreach (KeyValuePair<int, ControlGroupId> kvp in sorted)
                        Children.Add (new ActivatorQueue (Singleton<DialogFactory>.Instance.ExtractMenu (), kvp.Value));
                    break;
            }

            HaveParsedChildren = true;
        }

        private GroupingKind Grouping
        {
            get { return grouping; }
            set { grouping = value; }
        }

        /// <summary>
        /// These filters keep ControlGroupIds order and feed the Select calls above, producing one
        /// sublist per distinct key value.
        /// </summary>
        private List<ControlGroupId> GroupsWithName (string groupName)
        {
            return ControlGroupIds
                .Where (g => g.Name == groupName)
                .ToList();
        }

        private List<ControlGroupId> GroupsWithRegularity (AssignerRegularity regularity)
        {
            return ControlGroupIds
                .Where (g => g.Regularity == regularity)
                .ToList();
        }

        private List<ControlGroupId> GroupsWithRegular (int regular)
        {
            return ControlGroupIds
                .Where (g => g.Regular == regular)
                .ToList();
        }

        private enum GroupingKind
            : int
        {
            None,

            ByName,

            ByRegularity,

            ByRegular,

            ByIndex
        }
    }
}
