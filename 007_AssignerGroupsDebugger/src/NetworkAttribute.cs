/*
 * Turns a set of FunctionGroupIds into a tree node that splits into children on the first
 * attribute where the ids disagree, checked in the order name, regularity, regular, index. The
 * constructor records shared values or distinct sets and picks that split criterion, while
 * ParseChildren builds the children only when first needed. Each distinct value becomes a
 * ViewAttribute, or a nested NetworkAttribute when several ids share it. JoinXmlFile and FindPane
 * report the most frequent child value and cache it. AttachComponent flags disagreement among
 * children, and each child's change event updates InsertGroup, so difference flags travel up
 * through handlerLength.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Assigner;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    class NetworkAttribute : StoreEditor, StoreTable, LineOptions
    {
        /// <summary>
        /// Lazy caches for JoinXmlFile and FindPane; each flag turns true on the first computation,
        /// after which the stored value is returned without reading the children again.
        /// </summary>
        private bool mostCommonJoinXmlFileComputed;
        private int mostCommonJoinXmlFile;
        private bool mostCommonFindPaneComputed;
        private int mostCommonFindPane;
        /// <summary>
        /// differs backs SearchPath and means this node's own children disagree; childDiffers backs
        /// InsertGroup and means at least one child reports a difference.
        /// </summary>
        private bool differs;
        private bool childDiffers;

        /// <summary>
        /// The ids are classified right away, but no children exist until ParseChildren runs on
        /// first use.
        /// </summary>
        public NetworkAttribute(int id, IEnumerable<FunctionGroupId> functionGroupIds)
            : base(id)
        {
            ParseFunctionGroupIds(functionGroupIds);
        }

        #region Presentation

        public List<FunctionGroupId> FunctionGroupIds { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Regularities, Regulars and Indices each hold one value when all ids agree, otherwise
        /// every distinct value; with an empty id list they are left unassigned.
        /// </summary>
        public HashSet<AssignerRegularity> Regularities { get; private set; }

        public HashSet<int> Regulars { get; private set; }

        public HashSet<int> Indices { get; private set; }

        public int JoinXmlFile
        {
            get { return GetMostCommonJoinXmlFile(); }
        }

        /// <summary>
        /// Computes the mode of the children's JoinXmlFile values. GroupBy keeps first-appearance
        /// order and OrderByDescending is stable, so ties go to the value seen first: children
        /// [3,5,5] give 5, while [3,5,5,3] give 3. With no LineOptions children the result is 0.
        /// </summary>
        private int GetMostCommonJoinXmlFile()
        {
            if (!mostCommonJoinXmlFileComputed)
            {
                ParseChildren();

                List<LineOptions> nodeContainers = Children.OfType<LineOptions>().ToList();
                if (nodeContainers.Count > 0)
                {
                    IOrderedEnumerable<IGrouping<int, int>> networkIdsGroupedByNetwork =
                        nodeContainers.Select(node => node.JoinXmlFile).GroupBy(
                            value => value, value => value).OrderByDescending(
                                group => group.Count());
                    mostCommonJoinXmlFile = networkIdsGroupedByNetwork.First().Key;
                }
                else
                {
                    mostCommonJoinXmlFile = 0;
                }

                mostCommonJoinXmlFileComputed = true;
            }

            return mostCommonJoinXmlFile;
        }

        public int FindPane
        {
            get { return GetMostCommonFindPane(); }
        }

        /// <summary>
        /// Same mode calculation as GetMostCommonJoinXmlFile, applied to FindPane, with the same
        /// tie rule and the same 0 for no children.
        /// </summary>
        private int GetMostCommonFindPane()
        {
            if (!mostCommonFindPaneComputed)
            {
                ParseChildren();

                List<LineOptions> nodeContainers = Children.OfType<LineOptions>().ToList();
                if (nodeContainers.Count > 0)
                {
                    IOrderedEnumerable<IGrouping<int, int>> networkIdsGroupedBzList =
                        nodeContainers.Select(node => node.FindPane).GroupBy(
                            value => value, value => value).OrderByDescending(
                                group => group.Count());
                    mostCommonFindPane = networkIdsGroupedBzList.First().Key;
                }
                else
                {
                    mostCommonFindPane = 0;
                }

                mostCommonFindPaneComputed = true;
            }

            return mostCommonFindPane;
        }

        #endregion

        #region Post action

        public event EventHandler handlerLength;

        /// <summary>
        /// The setter raises handlerLength only when the value actually changes, so assigning the
        /// current value again notifies no one.
        /// </summary>
        public bool SearchPath
        {
            get { return differs; }
            set
            {
                if (value != differs)
                {
                    differs = value;
                    RaiseDifferenceChanged();
                }
            }
        }

        /// <summary>
        /// Private setter, written only by OnChildDifferenceChanged; like SearchPath it raises
        /// handlerLength only on a real change.
        /// </summary>
        public bool InsertGroup
        {
            get { return childDiffers; }
            private set
            {
                if (value != childDiffers)
                {
                    childDiffers = value;
                    RaiseDifferenceChanged();
                }
            }
        }

        /// <summary>
        /// True when this node's own children disagree or when any child, at any depth below,
        /// reported a difference.
        /// </summary>
        public bool EditDomain()
        {
            return differs || childDiffers;
        }

        /// <summary>
        /// Recomputes SearchPath from the current children, then repeats the check down the tree
        /// through each StoreTable child.
        /// </summary>
        public void AttachComponent()
        {
            // Reset first so a node whose children now agree loses its flag; a
            // true-to-false-to-true sequence raises handlerLength twice.
            SearchPath = false;

            ParseChildren();

            List<LineOptions> nodeContainers = Children.OfType<LineOptions>().ToList();
            // With zero or one child nothing can disagree, so SearchPath stays false.
            if (nodeContainers.Count > 1)
            {
                int firstJoinXmlFile = nodeContainers[0].JoinXmlFile;
                // The |= assignments go through the setter, so the event fires at most once across
                // both checks once the value is true.
                SearchPath |= nodeContainers.Any(node => node.JoinXmlFile != firstJoinXmlFile);
                int firstFindPane = nodeContainers[0].FindPane;
                SearchPath |= nodeContainers.Any(node => node.FindPane != firstFindPane);
            }

            // As each child updates its own flags, its handlerLength event reaches
            // OnChildDifferenceChanged and updates InsertGroup here.
            foreach (StoreTable nodeContainer in Children.OfType<StoreTable>())
            {
                nodeContainer.AttachComponent();
            }
        }

        public override GtNodeChildData NavigateMemory()
        {
            // Builds the children first so the base method sees them.
            ParseChildren();
            return base.NavigateMemory();
        }

        #endregion

        #region Data parsing

        /// <summary>
        /// Packs this node's Guid, name and value sets into a GtFuncGroupsSimpleNodeData; for a
        /// node built from no ids the three sets are still unassigned here.
        /// </summary>
        public override GroupTreeNodeData UncheckProject()
        {
            return new GtFuncGroupsSimpleNodeData(
                Guid,
                Name,
                Regularities,
                Regulars,
                Indices);
        }

        /// <summary>
        /// Attribute on which children are formed; ParseFunctionGroupIds picks the earliest one in
        /// this order that differs among the ids, and None means they all agree.
        /// </summary>
        private enum SplitCriterion
        {
            None,

            Name,

            Regularity,

            Regular,

            Index
        }

        #endregion

        #region Utility

        /// <summary>
        /// Example: ids (A, r1, 2, 0) and (A, r1, 3, 1) give Name "A", Regularities {r1}, Regulars
        /// {2, 3}, Indices {0, 1} and SplitBy Regular. An empty list gives Name "*none*" and
        /// SplitBy None.
        /// </summary>
        private void ParseFunctionGroupIds(IEnumerable<FunctionGroupId> functionGroupIds)
        {
            FunctionGroupIds = functionGroupIds.ToList();
            SplitBy = SplitCriterion.None;
            if (FunctionGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }

            FunctionGroupId id = FunctionGroupIds.First();
            // Every id is compared with the first one, so a single id always counts as agreeing on
            // every attribute.
            if (FunctionGroupIds.All(other => other.Name == id.Name))
            {
                Name = id.Name;
            }
            else
            {
                Name = "*multiple*";
                SplitBy = SplitCriterion.Name;
            }

            if (FunctionGroupIds.All(other => other.Regularity == id.Regularity))
            {
                Regularities = new HashSet<AssignerRegularity> {id.Regularity};
            }
            else
            {
                Regularities = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(other => other.Regularity));
                // Only the first differing attribute becomes the criterion; later mismatches still
                // fill their sets but keep the earlier choice.
                if (SplitBy == SplitCriterion.None)
                {
                    SplitBy = SplitCriterion.Regularity;
                }
            }

            if (FunctionGroupIds.All(other => other.Regular == id.Regular))
            {
                Regulars = new HashSet<int> {id.Regular};
            }
            else
            {
                Regulars = new HashSet<int>(FunctionGroupIds.Select(other => other.Regular));
                if (SplitBy == SplitCriterion.None)
                {
                    SplitBy = SplitCriterion.Regular;
                }
            }

            if (FunctionGroupIds.All(other => other.Index == id.Index))
            {
                Indices = new HashSet<int> {id.Index};
            }
            else
            {
                Indices = new HashSet<int>(FunctionGroupIds.Select(other => other.Index));
                if (SplitBy == SplitCriterion.None)
                {
                    SplitBy = SplitCriterion.Index;
                }
            }
        }

        /// <summary>
        /// Builds one child per distinct value of the SplitBy attribute, sorted ascending, and
        /// subscribes to each child's handlerLength. A nested NetworkAttribute shares the value it
        /// was grouped by, so it splits on a later attribute and the nesting ends. With SplitBy
        /// None, Children is left as it is.
        /// </summary>
        private void ParseChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            switch (SplitBy)
            {
                case SplitCriterion.Name:
                    // Drops any existing children so a rebuild does not duplicate nodes.
                    Children.Clear();
                    List<string> distinctNames = new HashSet<string>(FunctionGroupIds.Select(other => other.Name)).ToList();
                    // Sorted with the default string comparer, which fixes the order in which the
                    // children appear.
                    distinctNames.Sort();
                    foreach (List<FunctionGroupId> idsWithName in distinctNames.Select(GetIdsWithName))
                    {
                        // A value held by one id gets a ViewAttribute with an empty third
                        // argument; several ids sharing the value get a nested NetworkAttribute.
                        if (idsWithName.Count == 1)
                        {
                            var node = new ViewAttribute(Singleton<GroupDebugger>.Instance.TogglePackage(),
                                                         idsWithName[0], string.Empty);
                            // Subscribing before adding the child lets its later flag changes
                            // update InsertGroup.
                            node.handlerLength += OnChildDifferenceChanged;
                            Children.Add(node);
                        }
                        else
                        {
                            var node = new NetworkAttribute(Singleton<GroupDebugger>.Instance.TogglePackage(), idsWithName);
                            node.handlerLength += OnChildDifferenceChanged;
                            Children.Add(node);
                        }
                    }
                    break;

                case SplitCriterion.Regularity:
                    Children.Clear();
                    List<AssignerRegularity> distinctRegularities =
                        new HashSet<AssignerRegularity>(FunctionGroupIds.Select(other => other.Regularity)).ToList();
                    distinctRegularities.Sort();
                    foreach (List<FunctionGroupId> idsWithRegularity in distinctRegularities.Select(GetIdsWithRegularity))
                    {
                        if (idsWithRegularity.Count == 1)
                        {
                            var node = new ViewAttribute(Singleton<GroupDebugger>.Instance.TogglePackage(),
                                                         idsWithRegularity[0], string.Empty);
                            node.handlerLength += OnChildDifferenceChanged;
                            Children.Add(node);
                        }
                        else
                        {
                            var node = new NetworkAttribute(Singleton<GroupDebugger>.Instance.TogglePackage(),
                                                   idsWithRegularity);
                            node.handlerLength += OnChildDifferenceChanged;
                            Children.Add(node);
                        }
                    }
                    break;

                case SplitCriterion.Regular:
                    Children.Clear();
                    List<int> distinctRegulars = new HashSet<int>(FunctionGroupIds.Select(other => other.Regular)).ToList();
                    distinctRegulars.Sort();
                    foreach (List<FunctionGroupId> idsWithNetwork in distinctRegulars.Select(GetIdsWithRegular))
                    {
                        if (idsWithNetwork.Count == 1)
                        {
                            var node = new ViewAttribute(Singleton<GroupDebugger>.Instance.TogglePackage(),
                                                         idsWithNetwork[0], string.Empty);
                            node.handlerLength += OnChildDifferenceChanged;
                            Children.Add(node);
                        }
                        else
                        {
                            var node = new NetworkAttribute(Singleton<GroupDebugger>.Instance.TogglePackage(),
                                                   idsWithNetwork);
                            node.handlerLength += OnChildDifferenceChanged;
                            Children.Add(node);
                        }
                    }
                    break;

                case SplitCriterion.Index:
                    Children.Clear();
                    // Reached only when name, regularity and regular all match, so each id is its
                    // own ViewAttribute ordered by Index; SortedList.Add throws if two ids share
                    // an Index.
                    var sortedIds = new SortedList<int, FunctionGroupId>(FunctionGroupIds.Count);
                    foreach (FunctionGroupId id in FunctionGroupIds)
                    {
                        sortedIds.Add(id.Index, id);
                    }
                    foreach (var kvPair in sortedIds)
                    {
                        var node = new ViewAttribute(Singleton<GroupDebugger>.Instance.TogglePackage(),
                                                     kvPair.Value, string.Empty);

                        node.handlerLength += OnChildDifferenceChanged;
                        Children.Add(node);
                    }
                    break;
            }
        }

        /// <summary>
        /// Recomputes InsertGroup from every StoreTable child rather than from the sender alone, so
        /// it clears again once no child differs.
        /// </summary>
        private void OnChildDifferenceChanged(object sender, EventArgs e)
        {
            InsertGroup = Children.OfType<StoreTable>().Any(child => child.EditDomain());
        }

        private void RaiseDifferenceChanged()
        {
            // Copies the delegate so a handler removed between the null check and the call cannot
            // cause a null invocation; the event is raised with null EventArgs.
            var eh = handlerLength;
            if (eh != null)
            {
                eh(this, null);
            }
        }

        /// <summary>
        /// Set only in ParseFunctionGroupIds and read by ParseChildren.
        /// </summary>
        private SplitCriterion SplitBy { get; set; }

        private List<FunctionGroupId> GetIdsWithName(string name)
        {
            return FunctionGroupIds.Where(id => id.Name == name).ToList();
        }

        private List<FunctionGroupId> GetIdsWithRegularity(AssignerRegularity regularity)
        {
            return FunctionGroupIds.Where(id => id.Regularity == regularity).ToList();
        }

        private List<FunctionGroupId> GetIdsWithRegular(int regular)
        {
            return FunctionGroupIds.Where(id => id.Regular == regular).ToList();
        }

        #endregion
    }
}
