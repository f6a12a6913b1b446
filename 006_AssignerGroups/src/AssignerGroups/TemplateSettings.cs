/*
 * Builds a tree node over a set of function group ids and splits them by the first attribute on
 * which they differ, checked in the order Name, Regularity, Regular, Index. The constructor fixes
 * the summary values and the grouping mode. ParseChildren builds the children lazily: each group
 * of two or more ids becomes a nested TemplateSettings, and each single id becomes a
 * TreeNodeLayout leaf. GeneratePage and ExitProcess report the most common value among the
 * children and cache it after first use. GenerateProject sets this node's own difference flag and
 * walks the subtree, while each child's managerID event feeds OnChildChanged so that child
 * differences bubble upward through OrderEditor.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;


namespace PRIRORA.AssignerGroups
{
    internal class TemplateSettings : StubDesigner, NodeSite, PackageEditor
    {
        #region Fields ******************************************************************

        /// <summary>
        /// Kept in the order given to the constructor; GetByName and the other filters keep that
        /// order within each group.
        /// </summary>
        private List<FunctionGroupId> functionGroupIds;
        private string name;
        /// <summary>
        /// Each of these three sets holds one value when all ids agree and every distinct value
        /// otherwise; with an empty id list they stay null.
        /// </summary>
        private HashSet<AssignerRegularity> regularities;
        private HashSet<int> regulars;
        private HashSet<int> indices;
        /// <summary>
        /// Cache flags: once true, CalculateHeight and CalculateField return the stored value
        /// without parsing or asking the children again.
        /// </summary>
        private bool heightCalculated;
        private int height;
        private bool fieldCalculated;
        private int field;
        /// <summary>
        /// hasDifferences backs EditTeltanex, meaning this node's own children disagree;
        /// childHasDifferences backs OrderEditor, meaning some child reported RegisterLine true.
        /// </summary>
        private bool hasDifferences;
        private bool childHasDifferences;

        #endregion


        #region Constructors ************************************************************

        /// <summary>
        /// The id goes to the base class; Initialize then copies the ids and decides Name, the
        /// summary sets and the grouping mode.
        /// </summary>
        public TemplateSettings(int id, IEnumerable<FunctionGroupId> functionGroupIds) : base(id)
        {
            Initialize(functionGroupIds);
        }

        #endregion


        #region Public functions ********************************************************

        public List<FunctionGroupId> FunctionGroupIds
        {
            get { return functionGroupIds; }
            private set { functionGroupIds = value; }
        }

        public String Name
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


        public int GeneratePage
        {
            get { return CalculateHeight(); }
        }


        /// <summary>
        /// Returns the most frequent GeneratePage among PackageEditor children, or 0 with none.
        /// GroupBy keeps groups in first-seen order and OrderByDescending is stable, so a tie goes
        /// to the value seen first: children 4, 7, 7 give 7, while 4, 7 give 4.
        /// </summary>
        private int CalculateHeight()
        {
            if (!heightCalculated)
            {
                // Children must exist before they can be counted, so parsing is forced here.
                ParseChildren();

                var children = Children.OfType<PackageEditor>().ToList();

                if (children.Count > 0)
                {
                    var result = children
                        .Select(child => child.GeneratePage)
                        .GroupBy(height => height)
                        .OrderByDescending(group => group.Count())
                        .First();

                    height = result.Key;
                }
                else
                {
                    height = 0;
                }

                heightCalculated = true;
            }

            return height;
        }
        
        
        public int ExitProcess
        {
            get { return CalculateField(); }
        }


        /// <summary>
        /// Same mode rule as CalculateHeight, applied to the children's ExitProcess and cached in
        /// field; with no PackageEditor children the result is 0.
        /// </summary>
        private int CalculateField()
        {
            if (!fieldCalculated)
            {
                ParseChildren();

                var children = Children.OfType<PackageEditor>().ToList();

                if (children.Count > 0)
                {
                    var result = children
                        .Select(child => child.ExitProcess)
                        .GroupBy(height => height)
                        .OrderByDescending(group => group.Count())
                        .First();

                    field = result.Key;
                }
                else
                {
                    field = 0;
                }

                fieldCalculated = true;
            }

            return field;
        }


        /// <summary>
        /// Raised by RaiseChanged when EditTeltanex or OrderEditor actually changes value; a parent
        /// node subscribes its OnChildChanged to it.
        /// </summary>
        public event EventHandler managerID;

        public bool EditTeltanex
        {
            get { return hasDifferences; }
            set
            {
                // Assigning the current value raises nothing, so only real changes reach
                // subscribers.
                if (value != hasDifferences)
                {
                    hasDifferences = value;
                    RaiseChanged();
                }
            }
        }

        public bool OrderEditor
        {
            get { return childHasDifferences; }
            private set
            {
                if (value != childHasDifferences)
                {
                    childHasDifferences = value;
                    RaiseChanged();
                }
            }
        }

        /// <summary>
        /// True if this node's children differ, or if some child's RegisterLine was true when
        /// OnChildChanged last ran.
        /// </summary>
        public bool RegisterLine()
        {
            return hasDifferences || childHasDifferences;
        }

        #endregion

        /// <summary>
        /// This recomputes the difference flag for this node and then for the whole subtree. The
        /// flag is cleared first so that an earlier true does not stick. It becomes true when any
        /// child's GeneratePage or ExitProcess differs from the first child's. With one child or
        /// none there is nothing to compare. Each change to EditTeltanex raises managerID.
        /// </summary>
        public void GenerateProject()
        {
            EditTeltanex = false;

            ParseChildren();

            var assignerGroups = Children.OfType<PackageEditor>().ToList();

            if (assignerGroups.Count > 1)
            {
                var height = assignerGroups[0].GeneratePage;
                // The compound assignment reads the flag and ORs in the new check; the setter
                // raises managerID only on the change from false to true. Example: heights 3, 3, 5
                // set it here, and the ExitProcess check below cannot clear it.
                EditTeltanex |= assignerGroups.Any(subEntity => subEntity.GeneratePage != height);

                var field = assignerGroups[0].ExitProcess;
                EditTeltanex |= assignerGroups.Any(subEntity => subEntity.ExitProcess != field);
            }

            // Runs after this node's flag is set; changes in the children then reach this node
            // through OnChildChanged, which updates OrderEditor.
            foreach (var subEntity in Children.OfType<NodeSite>())
            {
                subEntity.GenerateProject();
            }
        }

        #region Exported methods ********************************************************

        /// <summary>
        /// Children are built first because ParseChildren is lazy and the base class reads them.
        /// </summary>
        public override GtNodeChildData SortPartition()
        {
            ParseChildren();
            return base.SortPartition();
        }

        /// <summary>
        /// Guid comes from the base class; for an empty id list the three sets passed here are
        /// null.
        /// </summary>
        public override GroupTreeNodeData ReducePlugin()
        {
            return new GtFuncGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        #endregion

        #region Private helper functions ************************************************

        private void Initialize(IEnumerable<FunctionGroupId> functionGroupIds)
        {
            FunctionGroupIds = functionGroupIds.ToList();

            // Starts as None; the first attribute found to differ below sets the mode, and later
            // checks leave it alone. Example: ids with the same Name and Regularity but Regulars 2
            // and 3 get Regular, even if their Indices differ too.
            this.Grouping = GroupingMode.None;

            if (FunctionGroupIds.Count == 0)
            {
                // With no ids the mode stays None, so ParseChildren adds no children.
                this.Name = "*none*";
            }
            else
            {
                var first = FunctionGroupIds.First();

                if (FunctionGroupIds.All(child => child.Name == first.Name))
                {
                    this.Name = first.Name;
                }
                else
                {
                    this.Name = "*multiple*";
                    this.Grouping = GroupingMode.Name;
                }

                if (FunctionGroupIds.All(child => child.Regularity == first.Regularity))
                {
                    this.Regularities = new HashSet<AssignerRegularity> {first.Regularity};
                }
                else
                {
                    // The sets are filled for every attribute even after an earlier one chose the
                    // grouping, so the summary describes all ids.
                    this.Regularities = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(child => child.Regularity));

                    if (this.Grouping == GroupingMode.None)
                    {
                        this.Grouping = GroupingMode.Regularity;
                    }
                }

                if (FunctionGroupIds.All(child => child.Regular == first.Regular))
                {
                    this.Regulars = new HashSet<int> { first.Regular };
                }
                else
                {
                    this.Regulars = new HashSet<int>(FunctionGroupIds.Select(child => child.Regular));

                    if (this.Grouping == GroupingMode.None)
                    {
                        this.Grouping = GroupingMode.Regular;
                    }
                }

                if (FunctionGroupIds.All(child => child.Index == first.Index))
                {
                    this.Indices = new HashSet<int> { first.Index };
                }
                else
                {
                    this.Indices = new HashSet<int>(FunctionGroupIds.Select(child => child.Index));

                    if (this.Grouping == GroupingMode.None)
                    {
                        this.Grouping = GroupingMode.Index;
                    }
                }
            }
        }

        /// <summary>
        /// Nested TemplateSettings get ids that share the parent's grouping attribute and every
        /// attribute checked before it, so each level picks a later mode or None and nesting is at
        /// most four deep.
        /// </summary>
        private enum GroupingMode
        {
            None,
            Name,
            Regularity,
            Regular,
            Index
        };

        /// <summary>
        /// HaveParsedChildren comes from the base class. Each grouping branch clears Children, adds
        /// one child per distinct value in sorted order and subscribes OnChildChanged to it.
        /// </summary>
        private void ParseChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            switch (this.Grouping)
            {
                case GroupingMode.Name:
                    Children.Clear();

                    var names = new HashSet<String>(FunctionGroupIds.Select(child => child.Name)).ToList();

                    names.Sort();

                    foreach (List<FunctionGroupId> functionGroupIDsWithSameName in names.Select(name => GetByName(name)))
                    {
                        if (functionGroupIDsWithSameName.Count == 1)
                        {
                            // A value held by a single id becomes a leaf instead of a nested
                            // group.
                            var entity = new TreeNodeLayout(Singleton<DialogFactory>.Instance.ExtractMenu(), functionGroupIDsWithSameName[0], string.Empty);
                            entity.managerID += this.OnChildChanged;
                            Children.Add(entity);
                            continue;
                        }

                        // The result of ExtractMenu becomes the nested node's id, the
                        // constructor's first parameter.
                        var subEntity = new TemplateSettings(Singleton<DialogFactory>.Instance.ExtractMenu(), functionGroupIDsWithSameName);
                        subEntity.managerID += this.OnChildChanged;
                        Children.Add(subEntity);
                    }

                    break;
                

                case GroupingMode.Regularity:
                    Children.Clear();

                    // Sorted with the default comparer for AssignerRegularity, which fixes the
                    // child order.
                    var regularities = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(child => child.Regularity)).ToList();

                    regularities.Sort();

                    foreach (var functionGroupIDsWithSameRegularity in regularities.Select(regularity => GetByRegularity(regularity)))
                    {
                        if (functionGroupIDsWithSameRegularity.Count == 1)
                        {
                            var entity = new TreeNodeLayout(Singleton<DialogFactory>.Instance.ExtractMenu(), functionGroupIDsWithSameRegularity[0], string.Empty);
                            entity.managerID += this.OnChildChanged;
                            Children.Add(entity);
                            continue;
                        }

                        var subEntity = new TemplateSettings(Singleton<DialogFactory>.Instance.ExtractMenu(), functionGroupIDsWithSameRegularity);
                        subEntity.managerID += this.OnChildChanged;
                        Children.Add(subEntity);
                    }

                    break;


                case GroupingMode.Regular:
                    Children.Clear();

                    var regulars = new HashSet<int>(FunctionGroupIds.Select(child => child.Regular)).ToList();

                    regulars.Sort();

                    foreach (var functionGroupIDsWithSameRegular in regulars.Select(regular => GetByRegular(regular)))
                    {
                        if (functionGroupIDsWithSameRegular.Count == 1)
                        {
                            var entity = new TreeNodeLayout(Singleton<DialogFactory>.Instance.ExtractMenu(), functionGroupIDsWithSameRegular[0], string.Empty);
                            entity.managerID += this.OnChildChanged;
                            Children.Add(entity);
                            continue;
                        }

                        var subEntity = new TemplateSettings(Singleton<DialogFactory>.Instance.ExtractMenu(), functionGroupIDsWithSameRegular);
                        subEntity.managerID += this.OnChildChanged;
                        Children.Add(subEntity);
                    }

                    break;


                case GroupingMode.Index:
                    Children.Clear();
                    // Index mode makes only leaves. Every Index must be distinct here, since
                    // SortedList.Add throws ArgumentException on a repeated key, such as two ids
                    // both at index 4. Enumeration then yields ascending index order.
                    SortedList<int, FunctionGroupId> functionGroupIDsSortedByIndex = new SortedList<int, FunctionGroupId>(FunctionGroupIds.Count);

                    foreach (FunctionGroupId functionGroupId in FunctionGroupIds)
                    {
                        functionGroupIDsSortedByIndex.Add(functionGroupId.Index, functionGroupId);
                    }

                    foreach (KeyValuePair<int, FunctionGroupId> keyValuePair in functionGroupIDsSortedByIndex)
                    {
                        var entity = new TreeNodeLayout(Singleton<DialogFactory>.Instance.ExtractMenu(), keyValuePair.Value, string.Empty);
                        entity.managerID += this.OnChildChanged;
                        Children.Add(entity);
                    }

                    break;


                // Reached with None: all ids match in every attribute or there are none, so no
                // children are built and Children is left as it is.
                default:
                    break;
            }
        }

        /// <summary>
        /// Recomputes rather than toggles: OrderEditor becomes true if any NodeSite child's
        /// RegisterLine is true, and its setter raises this node's managerID only on change,
        /// passing the update to the next parent up.
        /// </summary>
        private void OnChildChanged(object sender, EventArgs e)
        {
            this.OrderEditor = Children.OfType<NodeSite>().Any(subEntity => subEntity.RegisterLine());
        }

        private void RaiseChanged()
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave a null delegate; handlers receive null instead of an EventArgs instance.
            var handler = managerID;
            if (handler != null) handler(this, null);
        }

        private GroupingMode Grouping
        {
            get { return grouping; }
            set { grouping = value; }
        }

        #endregion

        /// <summary>
        /// These filters keep the ids in their original order; ParseChildren calls one per distinct
        /// value.
        /// </summary>
        private List<FunctionGroupId> GetByName(string name)
        {
            return FunctionGroupIds.Where(child => child.Name == name).ToList();
        }

        private List<FunctionGroupId> GetByRegularity(AssignerRegularity regularity)
        {
            return FunctionGroupIds.Where(child => child.Regularity == regularity).ToList();
        }

        private List<FunctionGroupId> GetByRegular(int regular)
        {
            return FunctionGroupIds.Where(child => child.Regular == regular).ToList();
        }

        private GroupingMode grouping;
    }
}
