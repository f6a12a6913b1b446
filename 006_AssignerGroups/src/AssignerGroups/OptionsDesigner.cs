/*
 * Groups a set of FunctionGroupId values into one tree node and builds its child nodes on demand
 * by splitting on the first field the ids disagree on, checked in the order name, regularity,
 * regular, index. SetIds runs from the constructor and fixes the node's name, the distinct field
 * values and the split mode. UpdateGroups later turns that split into AssemblyProvider leaves for
 * single ids and nested OptionsDesigner nodes for larger subsets. QuotePartition and
 * UncheckComponent report the most common value among the children and are cached after the first
 * read. FindServer marks nodes whose children disagree on those values, and the idPosition event
 * carries that mark up to parents through OnChildPaneChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    class OptionsDesigner : TeltanexConverter, Directory, StubAttribute
    {
        //Should be set at initialization, then immutable
        List<FunctionGroupId> functionGroupIds;
        string name;
        HashSet<AssignerRegularity> regularities;
        HashSet<int> regulars;
        HashSet<int> indices;
        SplitMode splitMode;

        /// <summary>
        /// Cached results of the two Calculate methods; each value is only meaningful once its
        /// matching Calculated flag is true, and this class only ever sets those flags to true.
        /// </summary>
        int quotePartition = 0;
        int uncheckComponent = 0;
        bool uncheckComponentCalculated = false;
        bool quotePartitionCalculated = false;
        /// <summary>
        /// Backing fields for ConnectPane and SelectActivity; a change to either raises idPosition.
        /// </summary>
        bool childrenDiffer = false;
        bool childFlagged = false;

        /// <summary>
        /// Raised with null EventArgs whenever ConnectPane or SelectActivity actually changes
        /// value; parent nodes subscribe to it in UpdateGroups.
        /// </summary>
        public event EventHandler idPosition;

        /// <summary>
        /// Create an OptionsDesigner, which represents a group of IDGroups, and their corresponding names.
        /// It is characterized by the list of id's it contains.
        /// </summary>
        /// <param name="ids">IDGroup that defines this tree node.</param>
        public OptionsDesigner(int nodeId, IEnumerable<FunctionGroupId> ids)
            : base(nodeId)
        {
            // Name, the value sets and the split mode are all worked out here, so they are set
            // before any accessor or UpdateGroups reads them.
            SetIds(ids);
        }
        #region Accessors
        public List<FunctionGroupId> FunctionGroupIds
        {
            get { return functionGroupIds; }
            private set { functionGroupIds = value; }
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

        public int QuotePartition
        {
            get { return CalculateQuotePartition(); }
        }
        #endregion

        /// <summary>
        /// Returns the value shared by most StubAttribute children. Because this class is itself a
        /// StubAttribute, nested OptionsDesigner children are included and compute their own value
        /// recursively. The first call builds the children, and later calls return the cached
        /// value.
        /// </summary>
        int CalculateQuotePartition()
        {
            if (!quotePartitionCalculated)
            {
                UpdateGroups();

                List<StubAttribute> directoryWindows = Children.OfType<StubAttribute>().ToList();
                if (directoryWindows.Count > 0)
                {
                    // GroupBy keeps groups in first-seen order and OrderByDescending is stable, so
                    // ties go to the earliest child: values 3, 5, 5 give 5, while 3, 5 give 3.
                    quotePartition = (from n in directoryWindows select n.QuotePartition).GroupBy(n => n).OrderByDescending(n => n.Count()).First().Key;
                }
                else
                {
                    quotePartition = 0;
                }
                quotePartitionCalculated = true;
            }
            return quotePartition;
        }

        public int UncheckComponent
        {
            get { return CalculateUncheckComponent(); }
        }

        /// <summary>
        /// Same majority vote as CalculateQuotePartition, applied to UncheckComponent and cached in
        /// its own field and flag; with no StubAttribute children the result is 0.
        /// </summary>
        int CalculateUncheckComponent()
        {
            if (!uncheckComponentCalculated)
            {
                UpdateGroups();

                List<StubAttribute> directoryWindows = Children.OfType<StubAttribute>().ToList();
                if (directoryWindows.Count > 0)
                {
                    uncheckComponent = (from n in directoryWindows select n.UncheckComponent).GroupBy(n => n).OrderByDescending(n => n.Count()).First().Key;
                }
                else
                {
                    uncheckComponent = 0;
                }
                uncheckComponentCalculated = true;
            }
            return uncheckComponent;
        }

        /// <summary>
        /// Set by FindServer when this node's children disagree; the setter raises idPosition only
        /// when the value changes, so assigning the same value is silent.
        /// </summary>
        public bool ConnectPane
        {
            get { return childrenDiffer; }
            set
            {
                if (value != childrenDiffer)
                {
                    childrenDiffer = value;
                    OnPaneChanged();
                }
            }
        }

        /// <summary>
        /// True when any Directory child reports SortResource; it is written only by
        /// OnChildPaneChanged.
        /// </summary>
        public bool SelectActivity
        {
            get { return childFlagged; }
            private set
            {
                if (value != childFlagged)
                {
                    childFlagged = value;
                    OnPaneChanged();
                }
            }
        }

        /// <summary>
        /// True if this node or anything below it was marked by FindServer, which is how the mark
        /// reaches parents.
        /// </summary>
        public bool SortResource()
        {
            return ConnectPane || SelectActivity;
        }

        /// <summary>
        /// Recomputes the disagreement mark for this node, then recurses into every Directory child
        /// so the whole subtree is refreshed.
        /// </summary>
        public void FindServer()
        {
            // Clearing first drops a stale mark; if the node turns out to disagree again,
            // idPosition fires twice, once for false and once for true.
            ConnectPane = false;
            UpdateGroups();
            List<StubAttribute> directoryWindows = Children.OfType<StubAttribute>().ToList();
            // Fewer than two children cannot disagree, so the mark stays false.
            if (directoryWindows.Count > 1)
            {
                ConnectPane |= directoryWindows.Any(n => n.QuotePartition != directoryWindows[0].QuotePartition);
                ConnectPane |= directoryWindows.Any(n => n.UncheckComponent != directoryWindows[0].UncheckComponent);
            }
            // Each child's FindServer may raise idPosition, which updates this node's
            // SelectActivity through OnChildPaneChanged.
            foreach (Directory directory in Children.OfType<Directory>())
            {
                directory.FindServer();
            }
        }
        /// <summary>
        /// The children must exist before the base builds the child data, so they are built here
        /// first.
        /// </summary>
        public override GtNodeChildData EditFile()
        {
            UpdateGroups();
            return base.EditFile();
        }
        /// <summary>
        /// For a node created with no ids the three sets were never assigned, so they are passed as
        /// whatever the fields hold.
        /// </summary>
        public override GroupTreeNodeData GenerateSymbol()
        {
            return new GtFuncGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        /// <summary>
        /// Sets the ids of this node, and works out its name, the values the ids share and how its children are split.
        /// </summary>
        /// <param name="ids">Ids that define this tree node.</param>
        void SetIds(IEnumerable<FunctionGroupId> ids)
        {
            FunctionGroupIds = ids.ToList();
            CurrentSplit = SplitMode.None;

            // An empty list leaves Regularities, Regulars and Indices unassigned and the split at
            // None.
            if (FunctionGroupIds.Count == 0)
            {
                Name = "*none*";
                return;
            }

            FunctionGroupId idFirst = FunctionGroupIds.First();
            if (FunctionGroupIds.All(id => id.Name == idFirst.Name))
            {
                Name = idFirst.Name;
            }
            else
            {
                Name = "*multiple*";
                // Name takes priority; each later field sets the split only if no earlier field
                // differed, while its set of distinct values is still filled in.
                CurrentSplit = SplitMode.Name;
            }

            if (FunctionGroupIds.All(id => id.Regularity == idFirst.Regularity))
            {
                Regularities = new HashSet<AssignerRegularity> { idFirst.Regularity };
            }
            else
            {
                // For example, regularities r1, r2, r1 give the set {r1, r2}, and if the names all
                // matched, the split becomes Regularity.
                Regularities = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(function => function.Regularity));
                if (CurrentSplit == SplitMode.None)
                {
                    CurrentSplit = SplitMode.Regularity;
                }
            }

            if (FunctionGroupIds.All(id => id.Regular == idFirst.Regular))
            {
                Regulars = new HashSet<int> { idFirst.Regular };
            }
            else
            {
                Regulars = new HashSet<int>(FunctionGroupIds.Select(function => function.Regular));
                if (CurrentSplit == SplitMode.None)
                {
                    CurrentSplit = SplitMode.Regular;
                }
            }

            if (FunctionGroupIds.All(id => id.Index == idFirst.Index))
            {
                Indices = new HashSet<int> { idFirst.Index };
            }
            else
            {
                Indices = new HashSet<int>(FunctionGroupIds.Select(function => function.Index));
                if (CurrentSplit == SplitMode.None)
                {
                    CurrentSplit = SplitMode.Index;
                }
            }
        }

        /// <summary>
        /// Builds the child nodes according to how the ids differ, unless the children have been parsed already.
        /// </summary>
        void UpdateGroups()
        {
            // Once the children have been parsed they are kept, so later reads do not rebuild the
            // tree or drop event subscriptions.
            if (HaveParsedChildren)
            {
                return;
            }

            // With SplitMode.None no case matches and Children is left as it is.
            switch (CurrentSplit)
            {
                case SplitMode.Name:
                    Children.Clear();
                    // The HashSet removes duplicate names and the sort fixes the children's
                    // display order.
                    List<string> names = (new HashSet<string>(FunctionGroupIds.Select(x => x.Name))).ToList();
                    names.Sort();
                    foreach (List<FunctionGroupId> theseIds in names.Select(IdsWithName))
                    {
                        // A group of one id becomes a leaf; a larger group becomes a nested
                        // OptionsDesigner.
                        if (theseIds.Count == 1)
                        {
                            // The node id comes from SelectAddin on the shared DeploymentQueue
                            // instance, and subscribing to idPosition lets the child's mark reach
                            // this node.
                            AssemblyProvider child = new AssemblyProvider(PRIRORA.UtilsLib.Singleton<DeploymentQueue>.Instance.SelectAddin(), theseIds[0], string.Empty);
                            child.idPosition += OnChildPaneChanged;
                            Children.Add(child);
                        }
                        else
                        {
                            // Every id in this subset shares the name, so the child's own SetIds
                            // picks a later field and the recursion moves on one field per level.
                            OptionsDesigner child = new OptionsDesigner(PRIRORA.UtilsLib.Singleton<DeploymentQueue>.Instance.SelectAddin(), theseIds);
                            child.idPosition += OnChildPaneChanged;
                            Children.Add(child);
                        }
                    }
                    break;
                case SplitMode.Regularity:
                    Children.Clear();
                    List<AssignerRegularity> regularities = (new HashSet<AssignerRegularity>(FunctionGroupIds.Select(function => function.Regularity))).ToList();
                    regularities.Sort();
                    foreach (List<FunctionGroupId> theseIds in regularities.Select(IdsWithRegularity))
                    {
                        if (theseIds.Count == 1)
                        {
                            AssemblyProvider child = new AssemblyProvider(PRIRORA.UtilsLib.Singleton<DeploymentQueue>.Instance.SelectAddin(), theseIds[0], string.Empty);
                            child.idPosition += OnChildPaneChanged;
                            Children.Add(child);
                        }
                        else
                        {
                            OptionsDesigner child = new OptionsDesigner(PRIRORA.UtilsLib.Singleton<DeploymentQueue>.Instance.SelectAddin(), theseIds);
                            child.idPosition += OnChildPaneChanged;
                            Children.Add(child);
                        }
                    }
                    break;
                case SplitMode.Regular:
                    Children.Clear();
                    List<int> regulars = new HashSet<int>(FunctionGroupIds.Select(function => function.Regular)).ToList();
                    regulars.Sort();
                    foreach (List<FunctionGroupId> theseIds in regulars.Select(IdsWithRegular))
                    {
                        if (theseIds.Count == 1)
                        {
                            AssemblyProvider child = new AssemblyProvider(PRIRORA.UtilsLib.Singleton<DeploymentQueue>.Instance.SelectAddin(), theseIds[0], string.Empty);
                            child.idPosition += OnChildPaneChanged;
                            Children.Add(child);
                        }
                        else
                        {
                            OptionsDesigner child = new OptionsDesigner(PRIRORA.UtilsLib.Singleton<DeploymentQueue>.Instance.SelectAddin(), theseIds);
                            child.idPosition += OnChildPaneChanged;
                            Children.Add(child);
                        }
                    }
                    break;
                case SplitMode.Index:
                    Children.Clear();
                    // Under Index split the ids agree on name, regularity and regular.
                    // SortedList.Add throws ArgumentException on a repeated key, so two ids with
                    // the same Index would stop the build.
                    SortedList<int, FunctionGroupId> ordered = new SortedList<int, FunctionGroupId>(FunctionGroupIds.Count);
                    foreach (FunctionGroupId function in FunctionGroupIds)
                    {
                        ordered.Add(function.Index, function);
                    }
                    // Each id becomes its own leaf, in ascending Index order.
                    foreach (KeyValuePair<int, FunctionGroupId> child in ordered)
                    {
                        AssemblyProvider childOptions = new AssemblyProvider(PRIRORA.UtilsLib.Singleton<DeploymentQueue>.Instance.SelectAddin(), child.Value, string.Empty);
                        childOptions.idPosition += OnChildPaneChanged;
                        Children.Add(childOptions);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reruns whenever a child's mark changes and sets SelectActivity to whether any Directory
        /// child reports SortResource; a change here raises this node's own event, so the mark
        /// climbs further up.
        /// </summary>
        void OnChildPaneChanged(object sender, EventArgs e)
        {
            SelectActivity = Children.OfType<Directory>().Any(n => n.SortResource());
        }

        void OnPaneChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = idPosition;
            if (handler != null)
            {
                // Subscribers receive null rather than EventArgs.Empty, so they must not read e.
                handler(this, null);
            }
        }
        private SplitMode CurrentSplit
        {
            get { return splitMode; }
            set { splitMode = value; }
        }


        /// <summary>
        /// Returns the ids that have the given name.
        /// </summary>
        /// <param name="name">Name the ids must have.</param>
        /// <returns>The new ID list.</returns>
        List<FunctionGroupId> IdsWithName(string name)
        {
            // Keeps the ids' original order within the group.
            return FunctionGroupIds.Where(theseIds => theseIds.Name == name).ToList();
        }
        /// <summary>
        /// Selects the ids with one regularity, used to build one child under Regularity split.
        /// </summary>
        List<FunctionGroupId> IdsWithRegularity(AssignerRegularity regularity)
        {
            return FunctionGroupIds.Where(function => function.Regularity == regularity).ToList();
        }
        /// <summary>
        /// Selects the ids with one regular value, used to build one child under Regular split.
        /// </summary>
        List<FunctionGroupId> IdsWithRegular(int regular)
        {
            return FunctionGroupIds.Where(function => function.Regular == regular).ToList();
        }

        /// <summary>
        /// None means the ids agree on all four fields, or there are no ids, and UpdateGroups
        /// builds no children.
        /// </summary>
        private enum SplitMode
        {
            None,
            Name,
            Regularity,
            Regular,
            Index,
        }
    }
}
