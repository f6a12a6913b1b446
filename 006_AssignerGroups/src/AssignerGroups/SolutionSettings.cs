/*
 * Tree node for a set of control groups. It summarizes the name, regularities, regulars and
 * indices the groups share, and when expanded it splits them on one attribute. Initialize picks
 * the first attribute that differs, in the order name, regularity, regular, index. In
 * PopulateChildren, each subset with one member becomes an OutlineService and each larger subset
 * becomes a nested SolutionSettings. A nested node shares the attribute its parent split on, so it
 * splits on a later attribute, and each level of the tree fixes one more attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    class SolutionSettings : TeltanexConverter
    {
        /// <summary>
        /// All summary state is computed once here; ToList copies the input, so later changes to
        /// the source sequence have no effect on the node.
        /// </summary>
        public SolutionSettings(int id, IEnumerable<ControlGroupId> controlGroupIds)
            : base(id){Initialize(controlGroupIds);}

        public List<ControlGroupId> ControlGroupIds { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Regularities, Regulars and Indices stay null for an empty input, because Initialize
        /// returns before setting them.
        /// </summary>
        public HashSet<AssignerRegularity> Regularities { get; private set; }
        public HashSet<int> Regulars { get; private set; }
        public HashSet<int> Indices { get; private set; }

        public override GtNodeChildData EditFile()
        {
            PopulateChildren();
            return base.EditFile();
        }

        public override GroupTreeNodeData GenerateSymbol()
        {
            return new GtContGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        private void Initialize(IEnumerable<ControlGroupId> controlGroupIds)
        {
            ControlGroupIds = controlGroupIds.ToList();
            SplitMode = SplitKind.None;

            // With no ids, SplitMode stays None, so expanding the node adds no children.
            if (ControlGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }

            ControlGroupId first = ControlGroupIds.First();
            // If the names differ, the node shows the name "*multiple*" and the split is by name.
            // Name has the highest priority because it is checked first and always overrides None.
            if (ControlGroupIds.All(id => id.Name == first.Name))
            {
                Name = first.Name;
            }
            else
            {
                Name = "*multiple*";
                SplitMode = SplitKind.ByName;
            }

            // Example: names {A, A}, regularities {r1, r2}, regulars {1, 1} and indices {0, 5}
            // give Name A, Regularities {r1, r2}, Regulars {1}, Indices {0, 5} and SplitMode
            // ByRegularity. The later index difference does not change the split.
            if (ControlGroupIds.All(id => id.Regularity == first.Regularity))
            {
                Regularities = new HashSet<AssignerRegularity> { first.Regularity };
            }
            else
            {
                Regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select(id => id.Regularity));
                if (SplitMode == SplitKind.None)
                {
                    SplitMode = SplitKind.ByRegularity;
                }
            }

            if (ControlGroupIds.All(id => id.Regular == first.Regular))
            {
                Regulars = new HashSet<int> { first.Regular };
            }
            else
            {
                Regulars = new HashSet<int>(ControlGroupIds.Select(id => id.Regular));
                if (SplitMode == SplitKind.None)
                {
                    SplitMode = SplitKind.ByRegular;
                }
            }

            if (ControlGroupIds.All(id => id.Index == first.Index))
            {
                Indices = new HashSet<int> { first.Index };
            }
            else
            {
                Indices = new HashSet<int>(ControlGroupIds.Select(id => id.Index));
                if (SplitMode == SplitKind.None)
                {
                    SplitMode = SplitKind.ByIndex;
                }
            }
        }
        /// <summary>
        /// HaveParsedChildren is set even when SplitMode is None, so the switch runs at most once
        /// per node.
        /// </summary>
        private void PopulateChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }
            switch (SplitMode)
            {
                case SplitKind.ByName: // break into names
                    Children.Clear();
                    // The distinct names are sorted so that the child order does not depend on the
                    // order of the input ids.
                    List<string> names = new HashSet<string>(ControlGroupIds.Select(id => id.Name)).ToList();
                    names.Sort();
                    foreach (List<ControlGroupId> controlGroupIds in names.Select(FilterByName))
                    {
                        // A subset with one member is shown directly as its group node instead of
                        // as a set node with one child.
                        if (controlGroupIds.Count == 1)
                        {
                            Children.Add(new OutlineService(Singleton<DeploymentQueue>.Instance.SelectAddin(), controlGroupIds[0]));
                        }
                        else
                        {
                            Children.Add(new SolutionSettings(Singleton<DeploymentQueue>.Instance.SelectAddin(), controlGroupIds));
                        }
                    }
                    break;
                case SplitKind.ByRegularity: // break into Regularities
                    Children.Clear();
                    List<AssignerRegularity> regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select(id => id.Regularity)).ToList();
                    regularities.Sort();
                    foreach (List<ControlGroupId> controlGroupIds in regularities.Select(FilterByRegularity))
                    {
                        if (controlGroupIds.Count == 1)
                        {
                            Children.Add(new OutlineService(Singleton<DeploymentQueue>.Instance.SelectAddin(), controlGroupIds[0]));
                        }
                        else
                        {
                            Children.Add(new SolutionSettings(Singleton<DeploymentQueue>.Instance.SelectAddin(), controlGroupIds));
                        }
                    }
                    break;
                case SplitKind.ByRegular: // break into Regulars
                    Children.Clear();
                    List<int> regulars = new HashSet<int>(ControlGroupIds.Select(id => id.Regular)).ToList();
                    regulars.Sort();
                    foreach (List<ControlGroupId> controlGroupIds in regulars.Select(FilterByRegular))
                    {
                        if (controlGroupIds.Count == 1)
                        {
                            Children.Add(new OutlineService(Singleton<DeploymentQueue>.Instance.SelectAddin(), controlGroupIds[0]));
                        }
                        else
                        {
                            Children.Add(new SolutionSettings(Singleton<DeploymentQueue>.Instance.SelectAddin(), controlGroupIds));
                        }
                    }
                    break;
                // This case is reached only when the name, regularity and regular are the same for
                // every id, so each group becomes its own node. SortedList orders the nodes by
                // index, and Add throws ArgumentException if two ids share an index.
                case SplitKind.ByIndex: // break into individual items
                    Children.Clear();
                    SortedList<int, ControlGroupId> byIndex = new SortedList<int, ControlGroupId>(ControlGroupIds.Count);
                    foreach (ControlGroupId controlGroupId in ControlGroupIds)
                    {
                        byIndex.Add(controlGroupId.Index, controlGroupId);
                    }
                    foreach (KeyValuePair<int, ControlGroupId> keyValuePair in byIndex)
                    {
                        Children.Add(new OutlineService(Singleton<DeploymentQueue>.Instance.SelectAddin(), keyValuePair.Value));
                    }
                    break;
            }
            HaveParsedChildren = true;
        }

        private SplitKind SplitMode
        {
            get
            {
                return splitMode;
            }
            set
            {
                splitMode = value;
            }
        }

        /// <summary>
        /// Each filter keeps the input order of the matching ids.
        /// </summary>
        private List<ControlGroupId> FilterByName(string name)
        {
            return ControlGroupIds.Where(id => id.Name == name).ToList();
        }
        private List<ControlGroupId> FilterByRegularity(AssignerRegularity regularity)
        {
            return ControlGroupIds.Where(id => id.Regularity == regularity).ToList();
        }
        private List<ControlGroupId> FilterByRegular(int regular)
        {
            return ControlGroupIds.Where(id => id.Regular == regular).ToList();
        }
        /// <summary>
        /// None means the input was empty or all ids agree on all four attributes.
        /// </summary>
        enum SplitKind
        {
            None,
            ByName,
            ByRegularity,
            ByRegular,
            ByIndex,
        }
        private SplitKind splitMode;
    }
}
