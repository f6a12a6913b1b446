namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.Auxes;
    using PRIRORA.ViewModel.MenuLists;

    /// <summary>
    ///     A class that defines the aux menu.
    /// </summary>
    internal sealed class AuxMenuBuilder
    {
        public const int ItemsPerPage = 12;
        private const int BatchDelay = 500; //0.5s
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("AuxMenuBuilder", true);
        /// <summary>
        ///     Defines the order in which the aux menu shows the components.
        /// </summary>
        private static readonly AssignerRegularity[] ComponentOrder =
            Enumerable.Empty<AssignerRegularity>().Concat(
                new[]
                {
                    AssignerRegularity.Input, AssignerRegularity.Output
                }).ToArray();
        /// <summary>
        ///     The path labels of the "components" showing in the aux menu.
        /// </summary>
        private readonly PathLabelsMonitor pathLabels;

        /// <summary>
        ///     A dictionary with components and the AuxSelection menu items for these.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, AuxAuthoriseMenuNode> componentNodes =
            new Dictionary<AssignerRegularity, AuxAuthoriseMenuNode>();

        private AuxAuthoriseMenuNode auxBranch;
        private AuxAuthoriseMenuNode recentAuxSelections;
        /// <summary>
        ///     Holds a number of recently assigned items
        /// </summary>
        private readonly RecentAssignedItems recentAssignedItems;
        /// <summary>
        ///     Initializes a new instance of the <see cref="AuxMenuBuilder" /> class.
        ///     Relaying of PathLabelsMonitor changes to our own event is set up.
        ///     The event is used to decide whether the menu should be rebuilt.
        /// </summary>
        /// <param name="pathLabelsMonitor">
        ///     The monitor providing the path labels of the components.
        /// </param>
        public AuxMenuBuilder(PathLabelsMonitor pathLabelsMonitor)
        {
            // The recent list must exist before BuildMenus runs below, because BuildMenus reads
            // it.
            this.recentAssignedItems = new RecentAssignedItems();

            this.pathLabels = pathLabelsMonitor;
            // Both batchers subscribe before the first build, so changes that arrive during
            // construction still cause a rebuild.
            this.SetupPathLabelBatcher();
            this.SetupPathNumberMapBatcher();
            // The assigner controls for every shown component are set up before the first build,
            // presumably so that label lookups during the build have data.
            this.pathLabels.BuildPathLabelAssignerControls(ComponentOrder);
            this.BuildMenus();
        }
        /// <summary>
        ///     Gets the tree structure of the aux menu
        /// </summary>
        public AuxAuthoriseMenuNode AuxBranch
        {
            get
            {
                return this.auxBranch;
            }
            private set
            {
                this.auxBranch = value;
            }
        }

        /// <summary>
        ///     Gets the recently assigned things submenu
        /// </summary>
        public AuxAuthoriseMenuNode RecentAuxSelections
        {
            get
            {
                return this.recentAuxSelections;
            }
            private set
            {
                this.recentAuxSelections = value;
            }
        }

        /// <summary>
        ///     Creates an <see cref="AuxAuthoriseMenuNode" /> of <see cref="AuxSelectionMenuItem" /> with a <paramref name="name" />.
        /// </summary>
        /// <param name="name">Name of the item</param>
        /// <returns>Node holding an item with the name.</returns>
        public static AuxAuthoriseMenuNode CreateMenuNode(string name)
        {
            AuxSelectionMenuItem item =
                new AuxSelectionMenuItem(name, AssignerRegularity.Undefined, 0, 0, ClientConnectionCommand.ExecTextLine);
            return new AuxAuthoriseMenuNode(item);
        }

        /// <summary>
        ///     Adds an item to the recently assigned items and rebuilds the menus.
        /// </summary>
        /// <param name="selection">the assigned item</param>
        public void AddRecentSelection(RegularAndRegularity selection)
        {
            // AddRecentSelection rebuilds the menus and raises Changed, so listeners learn of
            // the rebuild at once.
            this.recentAssignedItems.AddNewElement(selection);
            this.BuildMenus();
            this.OnChanged();
        }
        /// <summary>
        ///     Updates the display names of the items with a specific regular number when its path label has changed.
        /// </summary>
        /// <param name="regularity">the regularity of the item</param>
        /// <param name="regular">the item regular number</param>
        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            string label = this.pathLabels.GetPathLabel(regularity, regular);
            AuxAuthoriseMenuNode node;
            if (this.componentNodes.TryGetValue(regularity, out node))
            {
                this.ChangeNode(node, regular, label);
            }
        }
        /// <summary>
        ///     Calculates the display name of an item. This method is used by the BuildMenus()-method
        /// </summary>
        /// <param name="regularity">the item assigner regularity tells the "type" of the name, like "Input"</param>
        /// <param name="regular">the regular number of the item</param>
        /// <param name="displayNumber">the display number, used when the item has no path label</param>
        /// <returns>the path label of the item, or else its display number</returns>
        private string GetDisplayName(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // A null path label falls back to the display number in invariant culture, so "12" is
            // never formatted with local digits.
            return this.pathLabels.GetPathLabel(regularity, regular) ??
                    displayNumber.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        ///     Change the display name of the item and all its children
        /// </summary>
        /// <param name="node">the item that start the search</param>
        /// <param name="regular">the regular number that will be looked for from the items recursive</param>
        /// <param name="displayName">the display name that will be saved</param>
        public void ChangeNode(AuxAuthoriseMenuNode node, int regular, string displayName)
        {
            AuxSelectionMenuItem item = node.Item;
            // The node's own item and every descendant with a matching Regular are renamed.
            // Several nodes can match, because page and group nodes carry Regular 0.
            if (item.Regular == regular)
            {
                item.DisplayName = displayName;
            }
            foreach (AuxAuthoriseMenuNode child in node.ReadOnlyChildren)
            {
                this.ChangeNode(child, regular, displayName);
            }
        }
        /// <summary>
        ///     This is where the items are actually made
        /// </summary>
        private void BuildMenus()
        {
            // 1. "Recently selected items".
            AuxAuthoriseMenuNode recentNode = CreateMenuNode("Recent");
            List<RegularAndRegularity> recentItems = this.recentAssignedItems.GetCopyOfRecentItems();
            //Add recently selected to the list
            for (int i = 0; i < recentItems.Count; i++)
            {
                Dictionary<int, int> displayToRegular =
                    PathNumMapViewer.TheViewer.GetDisplayToRegular(recentItems[i].Regularity);
                List<int> visibleDisplayNumbers =
                    PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(recentItems[i].Regularity);
                // The recent entry's Regular is read as a 1-based position in the visible display
                // numbers, not as a regular number. For example, Regular 3 picks
                // visibleDisplayNumbers[2], which is then mapped back to its regular. Entries
                // whose position falls outside the current list are dropped from the submenu.
                if (recentItems[i].Regular - 1 >= 0 && recentItems[i].Regular - 1 < visibleDisplayNumbers.Count)
                {
                    int displayNumber = visibleDisplayNumbers[recentItems[i].Regular - 1];
                    // Throws KeyNotFoundException if a visible display number has no entry in
                    // displayToRegular, so the two maps must agree.
                    int regular = displayToRegular[displayNumber];
                    string displayName = this.GetDisplayName(recentItems[i].Regularity, regular, displayNumber);
                    AuxSelectionMenuItem item =
                        new AuxSelectionMenuItem(
                            displayName,
                            recentItems[i].Regularity,
                            recentItems[i].Regular,
                            0,
                            ClientConnectionCommand.ExecAux);

                    recentNode.AddChild(new AuxAuthoriseMenuNode(item));
                }
            }
            // The new trees replace the old ones only after they are fully built, so a reader
            // never sees a half-filled node.
            this.RecentAuxSelections = recentNode;
            // 2. Menus per component.
            AuxAuthoriseMenuNode acceptBranch = CreateMenuNode("Accept with");

            //create a menu group for every component
            foreach (AssignerRegularity regularity in
                ComponentOrder.Distinct())
            {
                Dictionary<int, int> displayToRegular =
                    PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                List<int> visibleDisplayNumbers =
                    PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
                AuxAuthoriseMenuNode componentNode =
                    CreateMenuNode(AssignerRegularityNamesHelper.FullDisplayName(regularity));

                // Divide into menu pages
                for (int count = visibleDisplayNumbers.Count, start = 0; start < count; start += ItemsPerPage)
                {
                    int end = start + ItemsPerPage; //end is not inclusive, so adding here
                    int first = start + 1;
                    int last = Math.Min(count, end);
                    string pageName = first + "-" + last;
                    AuxAuthoriseMenuNode pageNode = CreateMenuNode(pageName);
                    //add all menu items for the group
                    for (int position = first; position <= last; position++)
                    {
                        int displayNumber = visibleDisplayNumbers[position - 1];
                        int regular = displayToRegular[displayNumber];
                        string displayName = this.GetDisplayName(regularity, regular, displayNumber);

                        // Here the item stores the 1-based position, not the looked-up regular,
                        // as the recent items do. ChangeNode matches on Item.Regular, so it
                        // compares against this position.
                        AuxSelectionMenuItem item =
                            new AuxSelectionMenuItem(
                                displayName,
                                regularity,
                                position,
                                0,
                                ClientConnectionCommand.ExecAux);
                        pageNode.AddChild(new AuxAuthoriseMenuNode(item));
                    }
                    componentNode.AddChild(pageNode);
                }
                acceptBranch.AddChild(componentNode);
            }
            this.AuxBranch = acceptBranch;
        }

        /// <summary>
        ///     Raised when the menus have been rebuilt
        /// </summary>
        public event EventHandler Changed;
        /// <summary>
        ///     A thread safe trigger for the changed event.
        ///     <see cref="Changed" />
        /// </summary>
        private void OnChanged()
        {
            // Copying the handler first keeps an unsubscribe on another thread from nulling it
            // between the check and the call.
            EventHandler handler = this.Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        ///     Sets up a batcher for changes in the path number maps
        /// </summary>
        private void SetupPathNumberMapBatcher()
        {
            string batcherName;
            batcherName = this.GetType().Name + ".PathNumberMapChange";
            Batcher<AssignerRegularity> batcher =
                new Batcher<AssignerRegularity>(
                    batcherName, Tracer, this.OnPathNumberMapsChanged, BatchDelay);
            // The anonymous handler cannot be removed, so the singleton's event keeps this builder
            // alive for as long as the singleton lives.
            PathNumMapViewModel.Instance.MapChanged += delegate(object sender,
                AssignerRegularityEventArgs args)
            {
                batcher.AddData(args.Regularity);
            };
        }
        /// <summary>
        ///     Sets up a batcher for changes in the path labels
        /// </summary>
        private void SetupPathLabelBatcher()
        {
            string batcherName;
            batcherName = this.GetType().Name + ".PathLabelChange";
            Batcher<PathSpecifierEventArgs> batcher =
                new Batcher<PathSpecifierEventArgs>(
                    batcherName, Tracer, this.OnPathLabelsChanged, BatchDelay);
            // Label changes are collected for BatchDelay ms, and then the whole array is handled
            // in one call, so a burst of edits triggers a single rebuild and a single Changed
            // event.
            this.pathLabels.PathLabelChanged += delegate(object sender, PathSpecifierEventArgs args)
            {
                batcher.AddData(args);
            };
        }
        /// <summary>
        ///     Event handling method for changes in the path number maps, batched so that there is only one refresh event
        /// </summary>
        /// <param name="regularities">the regularities whose maps changed during the <see cref="BatchDelay" /> ms wait</param>
        private void OnPathNumberMapsChanged(AssignerRegularity[] regularities)
        {
            // The regularities array is ignored; every map change rebuilds all components.
            this.BuildMenus();
            this.OnChanged();
        }

        private void OnPathLabelsChanged(PathSpecifierEventArgs[] changes)
        {
            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Handling {0} batched path label changes.", changes.Length);

            foreach (PathSpecifierEventArgs change in changes)
            {
                // Labels are patched in the current tree before the rebuild. The rebuild then
                // reads the labels from pathLabels again anyway.
                this.UpdatePathLabel(change.Regularity, change.Regular);
            }
            this.BuildMenus();
            this.OnChanged();
        }
    }
}
