/*
 * Groups a list of control group ids into a tree node and, when the ids differ, splits them into
 * sorted child nodes on demand. Initialize reads the ids once to find a shared name and shared
 * regularity, regular and index, and picks the split field. The split field is the first of these
 * four, checked in that order, that is not shared by every id. When BuildFile first runs,
 * ParseChildren turns each distinct value of that field into a single-id CommandCollection or a
 * nested ConditionStream. Each nested ConditionStream repeats the check on its own smaller list.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal class ConditionStream : ConnectionContext
    {
        public ConditionStream(int guid, IEnumerable<ControlGroupId> controlGroupIds) : base(guid)
        {
            Initialize(controlGroupIds);
        }

        /// <summary>
        /// Keeps the order the ids were given in; the GetBy helpers filter this list, so each child
        /// group keeps that order too.
        /// </summary>
        public List<ControlGroupId> ControlGroupIds { get; private set; }
        /// <summary>
        /// Either the name shared by every id, "*none*" for an empty list, or "*multiple*" when
        /// names differ.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// These three sets hold one value when every id agrees and every distinct value otherwise;
        /// for an empty list Initialize returns before assigning them.
        /// </summary>
        public HashSet<AssignerRegularity> Regularities { get; private set; }
        public HashSet<int> Regulars { get; private set; }
        public HashSet<int> Indices { get; private set; }

        public override GtNodeChildData BuildFile()
        {
            // Children are built lazily here, so the base class serializes a populated child list.
            ParseChildren();
            return base.BuildFile();
        }

        public override GroupTreeNodeData UnregisterSelection()
        {
            // The summary is built from the precomputed name and sets, so it never needs the
            // children to be parsed.
            return new GtContGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        private void Initialize(IEnumerable<ControlGroupId> controlGroupIds)
        {
            // Materialized once so that the repeated All and Select passes below do not
            // re-enumerate the caller's sequence.
            ControlGroupIds = controlGroupIds.ToList();
            // Stays None only if all four fields match across the ids, in which case ParseChildren
            // adds no children.
            SplitMode = SplitKind.None;

            if (ControlGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }

            var firstControlGroupId = ControlGroupIds.First();

            if (ControlGroupIds.All(controlGroupId => controlGroupId.Name == firstControlGroupId.Name))
            {
                Name = firstControlGroupId.Name;
            }
            else
            {
                Name = "*multiple*";
                // Name has top priority; the later checks only set a mode while it is still None,
                // but they still collect their sets.
                SplitMode = SplitKind.ByName;
            }

            if (ControlGroupIds.All(controlGroupId => controlGroupId.Regularity == firstControlGroupId.Regularity))
            {
                Regularities = new HashSet<AssignerRegularity> { firstControlGroupId.Regularity };
            }
            else
            {
                // Example: regularities R1, R2, R1 give the set {R1, R2}; if names all matched,
                // the mode becomes ByRegularity.
                Regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select(controlGroupId => controlGroupId.Regularity));

                if (SplitMode == SplitKind.None)
                {
                    SplitMode = SplitKind.ByRegularity;
                }
            }

            if (ControlGroupIds.All(controlGroupId => controlGroupId.Regular == firstControlGroupId.Regular))
            {
                Regulars = new HashSet<int> { firstControlGroupId.Regular };
            }
            else
            {
                Regulars = new HashSet<int>(ControlGroupIds.Select(controlGroupId => controlGroupId.Regular));

                if (SplitMode == SplitKind.None)
                {
                    SplitMode = SplitKind.ByRegular;
                }
            }

            // Index is checked last, so ByIndex is chosen only when name, regularity and regular
            // all match across the ids.
            if (ControlGroupIds.All(controlGroupId => controlGroupId.Index == firstControlGroupId.Index))
            {
                Indices = new HashSet<int> { firstControlGroupId.Index };
            }
            else
            {
                Indices = new HashSet<int>(ControlGroupIds.Select(controlGroupId => controlGroupId.Index));

                if (SplitMode == SplitKind.None)
                {
                    SplitMode = SplitKind.ByIndex;
                }
            }
        }

        private void ParseChildren()
        {
            // Already is parsed
            if (HaveParsedChildren)
            {
                return;
            }

            // Each branch clears Children before rebuilding, so a re-parse cannot leave stale
            // entries.
            switch (SplitMode)
            {
                case SplitKind.ByName:
                    Children.Clear();

                    // The HashSet removes duplicate names and the sort fixes child order; each
                    // name then becomes one child.
                    var nameList = new HashSet<string>(ControlGroupIds.Select(controlGroupId => controlGroupId.Name)).ToList();
                    nameList.Sort();

                    foreach (var group in nameList.Select(GetByName))
                    {
                        // A one-id group becomes a leaf; a larger group shares this name, so the
                        // nested ConditionStream will split on the next field that differs.
                        if (group.Count == 1)
                        {
                            // The value returned by SelectConfig is passed as the new child's
                            // guid.
                            Children.Add(new CommandCollection(Singleton<GroupDebugger>.Instance.SelectConfig(), group[0]));
                        }
                        else
                        {
                            Children.Add(new ConditionStream(Singleton<GroupDebugger>.Instance.SelectConfig(), group));
                        }
                    }
                    break;

                case SplitKind.ByRegularity:
                    Children.Clear();
                    var regularityList = new HashSet<AssignerRegularity>(ControlGroupIds.Select(controlGroupId => controlGroupId.Regularity)).ToList();
                    regularityList.Sort();

                    foreach (var group in regularityList.Select(GetByRegularity))
                    {
                        if (group.Count == 1)
                        {
                            Children.Add(new CommandCollection(Singleton<GroupDebugger>.Instance.SelectConfig(), group[0]));
                        }
                        else
                        {
                            Children.Add(new ConditionStream(Singleton<GroupDebugger>.Instance.SelectConfig(), group));
                        }
                    }
                    break;

                case SplitKind.ByRegular:
                    Children.Clear();
                    var regularList = new HashSet<int>(ControlGroupIds.Select(controlGroupId => controlGroupId.Regular)).ToList();
                    regularList.Sort();

                    foreach (var group in regularList.Select(GetByRegular))
                    {
                        if (group.Count == 1)
                        {
                            Children.Add(new CommandCollection(Singleton<GroupDebugger>.Instance.SelectConfig(), group[0]));
                        }
                        else
                        {
                            Children.Add(new ConditionStream(Singleton<GroupDebugger>.Instance.SelectConfig(), group));
                        }
                    }
                    break;

                case SplitKind.ByIndex:
                    Children.Clear();
                    // A SortedList keyed by Index orders the leaves by index; one
                    // CommandCollection is added per id, with no nesting.
                    var controlGroups = new SortedList<int, ControlGroupId>(ControlGroupIds.Count);

                    foreach (var controlGroup in ControlGroupIds)
                    {
                        controlGroups.Add(controlGroup.Index, controlGroup);
                    }

                    foreach (var controlGroup in controlGroups)
                    {
                        Children.Add(new CommandCollection(Singleton<GroupDebugger>.Instance.SelectConfig(), controlGroup.Value));
                    }
                    break;
            }

            // Set even when the mode is None, so later BuildFile calls return at once and reuse
            // the existing children.
            HaveParsedChildren = true;
        }

        /// <summary>
        /// Written only by Initialize; it decides which branch ParseChildren takes.
        /// </summary>
        private SplitKind SplitMode { get; set; }

        private List<ControlGroupId> GetByName(string name)
        {
            return ControlGroupIds.Where(controlGroupId => controlGroupId.Name == name).ToList();
        }

        private List<ControlGroupId> GetByRegularity(AssignerRegularity regularity)
        {
            return ControlGroupIds.Where(controlGroupId => controlGroupId.Regularity == regularity).ToList();
        }

        private List<ControlGroupId> GetByRegular(int regular)
        {
            return ControlGroupIds.Where(controlGroupId => controlGroupId.Regular == regular).ToList();
        }

        private enum SplitKind
        {
            None,
            ByName,
            ByRegularity,
            ByRegular,
            ByIndex
        }
    }
}
