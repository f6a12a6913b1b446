/*
 * Groups a set of function group ids into one tree node, and builds child nodes from them on
 * demand. Initialize finds the first attribute, checked in the order name, regularity, regular,
 * index, on which the ids differ, and remembers it as the grouping mode. ParseChildren then splits
 * the ids by that attribute: a value held by a single id becomes a ProjectLoader, and a value held
 * by several ids becomes a nested ActionFactory, which groups again by a later attribute. Children
 * report changes through rootData, which sets ReduceView and passes the change on to this node's
 * own listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
namespace AssignerGroups.Debugger {
    
    
    internal class ActionFactory : SolutionEventArgs, MethodHelper, AspectService {
        
        private List<FunctionGroupId> functionGroupIds;

        private string name;

        private HashSet<AssignerRegularity> regularities;

        private HashSet<int> regulars;

        private HashSet<int> indices;

        /// <summary>
        /// Once true, IncreaseSolution returns the cached value. Nothing in this class clears the
        /// flag, so later changes to the children do not update the value.
        /// </summary>
        private bool increaseSolutionComputed;

        private int increaseSolution;

        private bool formatActivatorComputed;

        private int formatActivator;

        /// <summary>
        /// Set by DisableEditor when the children disagree on IncreaseSolution or FormatActivator.
        /// </summary>
        private bool enableFunction;

        private bool reduceView;

        /// <summary>
        /// Chosen once in Initialize. It decides how ParseChildren splits FunctionGroupIds. With
        /// None, no children are created.
        /// </summary>
        private GroupingMode grouping;

        /// <summary>
        /// Copies the ids and fills Name, the summary sets and the grouping mode. Children are not
        /// built here; they are built on first use.
        /// </summary>
        public ActionFactory(int id, IEnumerable<FunctionGroupId> ids) : 
                base(id) {
            Initialize(ids);
        }

        public List<FunctionGroupId> FunctionGroupIds {
            get {
                return functionGroupIds;
            }
            private set {
                functionGroupIds = value;
            }
        }

        public string Name {
            get {
                return name;
            }
            private set {
                name = value;
            }
        }

        public HashSet<AssignerRegularity> Regularities {
            get {
                return regularities;
            }
            private set {
                regularities = value;
            }
        }

        public HashSet<int> Regulars {
            get {
                return regulars;
            }
            private set {
                regulars = value;
            }
        }

        public HashSet<int> Indices {
            get {
                return indices;
            }
            private set {
                indices = value;
            }
        }

        public int IncreaseSolution {
            get {
                return ComputeIncreaseSolution();
            }
        }

        /// <summary>
        /// Builds the children if needed, then caches the value that occurs most often among the
        /// children's IncreaseSolution. With no children the value is 0.
        /// </summary>
        private int ComputeIncreaseSolution() {
            if ((increaseSolutionComputed == false)) {
                ParseChildren();
                List<AspectService> children = Children.OfType<AspectService>().ToList();
                if ((children.Count > 0)) {
                    // GroupBy keeps values in the order they first appear and OrderByDescending is
                    // stable, so a tie goes to the value seen first. For children 3,5,5 the result
                    // is 5; for 4,7 it is 4.
                    IOrderedEnumerable<IGrouping<int, int>> groups = from value in children.Select(child => child.IncreaseSolution)
                                                                group value by value into g
                                                                orderby g.Count() descending
                                                                select g;
                    increaseSolution = groups.First().Key;
                }
                else {
                    increaseSolution = 0;
                }
                increaseSolutionComputed = true;
            }
            return increaseSolution;
        }

        public int FormatActivator {
            get {
                return ComputeFormatActivator();
            }
        }

        /// <summary>
        /// Uses the same most-frequent rule, caching and zero default as ComputeIncreaseSolution,
        /// applied to the children's FormatActivator.
        /// </summary>
        private int ComputeFormatActivator() {
            if ((formatActivatorComputed == false)) {
                ParseChildren();
                List<AspectService> children = Children.OfType<AspectService>().ToList();
                if ((children.Count > 0)) {
                    IOrderedEnumerable<IGrouping<int, int>> groups = from value in children.Select(child => child.FormatActivator)
                                                                group value by value into g
                                                                orderby g.Count() descending
                                                                select g;
                    formatActivator = groups.First().Key;
                }
                else {
                    formatActivator = 0;
                }
                formatActivatorComputed = true;
            }
            return formatActivator;
        }

        public event EventHandler rootData;

        /// <summary>
        /// The setter raises rootData only when the value actually changes, so setting the same
        /// value again notifies no one.
        /// </summary>
        public bool EnableFunction {
            get {
                return enableFunction;
            }
            set {
                if ((value != enableFunction)) {
                    enableFunction = value;
                    RaiseChanged();
                }
            }
        }

        /// <summary>
        /// Set from OnChildChanged only. A change raises rootData, which lets the flag travel up
        /// through nested factories.
        /// </summary>
        public bool ReduceView {
            get {
                return reduceView;
            }
            private set {
                if ((value != reduceView)) {
                    reduceView = value;
                    RaiseChanged();
                }
            }
        }

        /// <summary>
        /// True if this node or any child below it is flagged. A parent's OnChildChanged reads this
        /// to set its own ReduceView.
        /// </summary>
        public bool SplitTextFile() {
            return (enableFunction || reduceView);
        }

        /// <summary>
        /// Clears the flag first, so a change is raised only if the flag was already true. It then
        /// sets the flag again if the children disagree, and finally runs the same check on every
        /// MethodHelper child, from the top of the tree down.
        /// </summary>
        public void DisableEditor() {
            EnableFunction = false;
            ParseChildren();
            List<AspectService> children = Children.OfType<AspectService>().ToList();
            // With zero or one child there is nothing to compare. For children whose
            // IncreaseSolution values are 2,2,3, the flag becomes true.
            if ((children.Count > 1)) {
                int firstIncrease = children[0].IncreaseSolution;
                // The compound assignment goes through the setter, so it can raise rootData a
                // second time after the reset above.
                EnableFunction |= children.Any(child => (child.IncreaseSolution != firstIncrease));
                int firstFormat = children[0].FormatActivator;
                EnableFunction |= children.Any(child => (child.FormatActivator != firstFormat));
            }
            foreach (MethodHelper helper in Children.OfType<MethodHelper>()) {
                helper.DisableEditor();
            }
        }

        /// <summary>
        /// Builds the children before the base builds its data.
        /// </summary>
        public override GtNodeChildData DeploySolution() {
            ParseChildren();
            return base.DeploySolution();
        }

        /// <summary>
        /// Passes along the summary sets built in Initialize. For an empty id list these sets were
        /// never assigned.
        /// </summary>
        public override GroupTreeNodeData ConnectConfig() {
            return new GtFuncGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        /// <summary>
        /// The first differing attribute wins. For ids (A,r1,1,0) and (A,r2,1,1) the names match
        /// and the regularities differ, so the mode is ByRegularity. Regularities becomes {r1,r2},
        /// Regulars becomes {1} and Indices becomes {0,1}. Later differences add to the sets but do
        /// not change the mode.
        /// </summary>
        private void Initialize(IEnumerable<FunctionGroupId> ids) {
            FunctionGroupIds = ids.ToList();
            Grouping = GroupingMode.None;
            // With no ids the name is set, and Regularities, Regulars and Indices stay null.
            if ((FunctionGroupIds.Count == 0)) {
                Name = "*none*";
                return;
            }
            FunctionGroupId first = FunctionGroupIds.First();
            if (FunctionGroupIds.All(id => (id.Name == first.Name))) {
                Name = first.Name;
            }
            else {
                Name = "*multiple*";
                Grouping = GroupingMode.ByName;
            }
            if (FunctionGroupIds.All(id => (id.Regularity == first.Regularity))) {
                Regularities = new HashSet<AssignerRegularity>() {
                        first.Regularity};
            }
            else {
                Regularities = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(id => id.Regularity));
                // Keeps a mode already set by an earlier attribute.
                if ((Grouping == GroupingMode.None)) {
                    Grouping = GroupingMode.ByRegularity;
                }
            }
            if (FunctionGroupIds.All(id => (id.Regular == first.Regular))) {
                Regulars = new HashSet<int>() {
                        first.Regular};
            }
            else {
                Regulars = new HashSet<int>(FunctionGroupIds.Select(id => id.Regular));
                if ((Grouping == GroupingMode.None)) {
                    Grouping = GroupingMode.ByRegular;
                }
            }
            if (FunctionGroupIds.All(id => (id.Index == first.Index))) {
                Indices = new HashSet<int>() {
                        first.Index};
                // All four attributes match, so the mode stays None unless an earlier attribute
                // set it.
                return;
            }
            Indices = new HashSet<int>(FunctionGroupIds.Select(id => id.Index));
            if ((Grouping == GroupingMode.None)) {
                Grouping = GroupingMode.ByIndex;
            }
        }

        /// <summary>
        /// Returns at once if the base's HaveParsedChildren is set. Otherwise it rebuilds Children
        /// for the current mode. Each child's rootData is wired to OnChildChanged.
        /// </summary>
        private void ParseChildren() {
            if (HaveParsedChildren) {
                return;
            }
            switch (Grouping) {
                case GroupingMode.ByName:
                    Children.Clear();
                    // The distinct names are sorted, so children appear in sorted order no matter
                    // how the ids were ordered.
                    List<string> names = new HashSet<string>(FunctionGroupIds.Select(id => id.Name)).ToList();
                    names.Sort();
                    foreach (List<FunctionGroupId> group in names.Select(GetIdsWithName)) {
                        // One id gives a leaf ProjectLoader. Several ids that share this name give
                        // a nested ActionFactory, whose own Initialize picks the next attribute on
                        // which they differ.
                        if ((group.Count == 1)) {
                            ProjectLoader loader = new ProjectLoader(Singleton<GroupDebugger>.Instance.LoadMethod(), group[0], string.Empty);
                            loader.rootData += OnChildChanged;
                            Children.Add(loader);
                        }
                        else {
                            ActionFactory factory = new ActionFactory(Singleton<GroupDebugger>.Instance.LoadMethod(), group);
                            factory.rootData += OnChildChanged;
                            Children.Add(factory);
                        }
                    }
                    break;
                case GroupingMode.ByRegularity:
                    Children.Clear();
                    List<AssignerRegularity> regularityList = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(id => id.Regularity)).ToList();
                    regularityList.Sort();
                    foreach (List<FunctionGroupId> group in regularityList.Select(GetIdsWithRegularity)) {
                        if ((group.Count() == 1)) {
                            ProjectLoader loader = new ProjectLoader(Singleton<GroupDebugger>.Instance.LoadMethod(), group[0], string.Empty);
                            loader.rootData += OnChildChanged;
                            Children.Add(loader);
                        }
                        else {
                            ActionFactory factory = new ActionFactory(Singleton<GroupDebugger>.Instance.LoadMethod(), group);
                            factory.rootData += OnChildChanged;
                            Children.Add(factory);
                        }
                    }
                    break;
                case GroupingMode.ByRegular:
                    Children.Clear();
                    List<int> regularList = new HashSet<int>(FunctionGroupIds.Select(id => id.Regular)).ToList();
                    regularList.Sort();
                    foreach (List<FunctionGroupId> group in regularList.Select(GetIdsWithRegular)) {
                        if ((group.Count() == 1)) {
                            ProjectLoader loader = new ProjectLoader(Singleton<GroupDebugger>.Instance.LoadMethod(), group[0], string.Empty);
                            loader.rootData += OnChildChanged;
                            Children.Add(loader);
                        }
                        else {
                            ActionFactory factory = new ActionFactory(Singleton<GroupDebugger>.Instance.LoadMethod(), group);
                            factory.rootData += OnChildChanged;
                            Children.Add(factory);
                        }
                    }
                    break;
                case GroupingMode.ByIndex:
                    Children.Clear();
                    // ByIndex is reached only when the names, regularities and regulars all match.
                    // SortedList.Add throws an ArgumentException if two ids share an index.
                    SortedList<int, FunctionGroupId> byIndex = new SortedList<int, FunctionGroupId>(FunctionGroupIds.Count);
                    foreach (FunctionGroupId id in FunctionGroupIds) {
                        byIndex.Add(id.Index, id);
                    }
                    // Each id becomes its own leaf, in ascending index order. No nested factories
                    // are made here.
                    foreach (KeyValuePair<int, FunctionGroupId> entry in byIndex) {
                        ProjectLoader loader = new ProjectLoader(Singleton<GroupDebugger>.Instance.LoadMethod(), entry.Value, string.Empty);
                        loader.rootData += OnChildChanged;
                        Children.Add(loader);
                    }
                    break;
            }
        }

        /// <summary>
        /// ReduceView is true while at least one MethodHelper child, leaf or nested, reports
        /// SplitTextFile.
        /// </summary>
        private void OnChildChanged(object sender, EventArgs args) {
            ReduceView = Children.OfType<MethodHelper>().Any(child => child.SplitTextFile());
        }

        private void RaiseChanged() {
            // The handler is copied to a local first, so a listener unsubscribing between the
            // check and the call cannot cause a null call. Listeners receive null as the
            // EventArgs.
            EventHandler handler = rootData;
            if ((handler != null)) {
                handler(this, null);
            }
        }

        private GroupingMode Grouping {
            get {
                return grouping;
            }
            set {
                grouping = value;
            }
        }

        private List<FunctionGroupId> GetIdsWithName(string groupName) {
            return FunctionGroupIds.Where(id => (id.Name == groupName)).ToList();
        }

        private List<FunctionGroupId> GetIdsWithRegularity(AssignerRegularity regularity) {
            return FunctionGroupIds.Where(id => (id.Regularity == regularity)).ToList();
        }

        private List<FunctionGroupId> GetIdsWithRegular(int regular) {
            return FunctionGroupIds.Where(id => (id.Regular == regular)).ToList();
        }

        /// <summary>
        /// The numbers follow the order in which Initialize checks the attributes. Only the first
        /// differing attribute becomes the mode.
        /// </summary>
        private enum GroupingMode {
            
            None = 0,

            ByName = 1,

            ByRegularity = 2,

            ByRegular = 3,

            ByIndex = 4,
        }
    }
}
