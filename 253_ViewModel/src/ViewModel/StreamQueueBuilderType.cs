/*
 * Builds and keeps a "Path Functions" menu tree with one submenu per path family. Each submenu has
 * an entry per visible path, holding quick-menu soft-key functions and "Route In" choices toward
 * the other families. Menus are built on EnableAction and rebuilt whole when the path number map
 * changes. Path label changes only rename entries in the stored trees. Both kinds of change arrive
 * through batchers and end by raising activeQuery, so listeners can fetch a fresh tree from
 * ShowStream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    sealed class StreamQueueBuilderType : MenuProviderBuilderType
    {
        /// <summary>
        /// Passed to every FragmentNodeItems call when storing or grouping submenus. As a public
        /// const, its value is compiled into any caller that reads it.
        /// </summary>
        public const int lastSyncObject = 12;
        /// <summary>
        /// Interval handed to both batchers, so label and map change events are gathered before a
        /// handler runs rather than handled one event at a time.
        /// </summary>
        const int batchInterval = 500;

        static readonly SeverityTraceSource trace = new SeverityTraceSource("PathEventDestinationMenuBuilder", true);

        /// <summary>
        /// The built submenu for each family, keyed by family. It stays empty until BuildAllMenus
        /// runs, and each MakePathMenu call replaces its family's entry.
        /// </summary>
        readonly Dictionary<AssignerRegularity, MenuListNode> pathMenus = new Dictionary<AssignerRegularity, MenuListNode>();

        readonly PathLabelsMonitor pathLabelsMonitor;

        /// <summary>
        /// Computed once when the type initializes, so Options flags read here are fixed for the
        /// process lifetime. The Dry families, when enabled, sit right after their non-dry
        /// partners. This order is the order ShowStream adds submenus, and MakePathMenu ignores any
        /// family not in the list.
        /// </summary>
        readonly static AssignerRegularity[] menuRegularities =
            Enumerable.Empty<AssignerRegularity>()
                .Concat(new[] { AssignerRegularity.Paths })
                .Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.DryPaths } : Enumerable.Empty<AssignerRegularity>())
                .Concat(new[] { AssignerRegularity.Stem })
                .Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.DryStem } : Enumerable.Empty<AssignerRegularity>())
                .Concat(new[] { AssignerRegularity.Aux })
                .Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.DryAux } : Enumerable.Empty<AssignerRegularity>())
                .Concat(new[] { AssignerRegularity.Master })
                .Concat(Options.Options.HasDryPaths ? new[] { AssignerRegularity.DryMaster } : Enumerable.Empty<AssignerRegularity>())
                .Concat(Options.Options.HasMatrices ? new[] { AssignerRegularity.Matrices } : Enumerable.Empty<AssignerRegularity>())
                .Concat(Options.Options.HasTalkbackPaths ? new[] { AssignerRegularity.TalkbackPaths } : Enumerable.Empty<AssignerRegularity>())
                .Concat(Options.Options.HasSoloBussesAndChans ? new[] { AssignerRegularity.SoloBussesAndChans } : Enumerable.Empty<AssignerRegularity>())
                .Concat(Options.Options.HasTrackBusPaths ? new[] { AssignerRegularity.TrackBusses } : Enumerable.Empty<AssignerRegularity>())
                .Concat(Options.Options.HasMixMinusPaths ? new[] { AssignerRegularity.MixMinus } : Enumerable.Empty<AssignerRegularity>())
                .ToArray();

        /// <summary>
        /// Subscribes to both change sources but builds no menus. Until EnableAction or a batched
        /// map change runs, pathMenus is empty and ShowStream returns a bare "Path Functions" node.
        /// </summary>
        public StreamQueueBuilderType(PathLabelsMonitor pathLabelsMonitor)
        {
            this.pathLabelsMonitor = pathLabelsMonitor;
            RegisterPathEventListener();
            RegisterPathNumberMapListener();
        }

        /// <summary>
        /// Builds every family's submenu. It raises no activeQuery, unlike the two batched
        /// handlers.
        /// </summary>
        public void EnableAction()
        {
            BuildAllMenus();
        }

        private void RegisterPathNumberMapListener()
        {
            // The tag combines the runtime type name with the change kind, so the two batchers are
            // told apart in traces.
            var tag = this.GetType().Name + ".PathNumberMapChange";
            var batcher = new Batcher<AssignerRegularity>(tag, trace, HandleBatchedPathNumberMapChanges, batchInterval);
            // Only the changed family is queued. The handler receives those families as an array,
            // duplicates included, because each event adds one item.
            PathNumMapViewModel.Instance.MapChanged += (s, e) => batcher.AddData(e.Regularity);
        }

        /// <summary>
        /// Rebuilds every family whatever changed. A route list in one family shows paths of other
        /// families, so a map change in, say, Aux alters the Aux Route In entries under Paths too.
        /// </summary>
        private void HandleBatchedPathNumberMapChanges(AssignerRegularity[] changedRegularities)
        {
            // Used only for the trace message. For a batch of [Aux, Aux, Stem], the trace reports
            // 3 changes across "Aux Stem".
            var uniqueChangedRegularities = changedRegularities.Distinct().ToArray();
            // The check avoids building the joined string when Information tracing is off.
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path number map changes across regularities: {1}.", 
                    changedRegularities.Length, uniqueChangedRegularities.AsString(false, true, " "));
            }

            // Rebuilding replaces every pathMenus entry, so display names set earlier by label
            // updates are redone from current labels.
            BuildAllMenus();

            OnPathEventMenusChanged();
        }

        private void RegisterPathEventListener()
        {
            var tag = this.GetType().Name + ".PathLabelChange";
            var batcher = new Batcher<PathSpecifierEventArgs>(tag, trace, HandleBatchedPathLabelChanges, batchInterval);
            pathLabelsMonitor.PathLabelChanged += (s, e) => batcher.AddData(e);
        }

        /// <summary>
        /// Renames entries in the stored trees rather than rebuilding them. This is cheaper than a
        /// full rebuild, but it only touches entries that already exist.
        /// </summary>
        private void HandleBatchedPathLabelChanges(PathSpecifierEventArgs[] pathLabelChanges)
        {
            // Traced unconditionally, unlike the map-change handler, because the message needs no
            // string joining.
            trace.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", pathLabelChanges.Length);
            
            // Duplicate changes for one path just repeat the update. The label is read fresh each
            // time, so the last update carries the current value.
            foreach(var change in pathLabelChanges)
            {
                UpdatePathMenuDisplayName(change.Regularity, change.Regular);
            }
            
            OnPathEventMenusChanged();
        }

        /// <summary>
        /// A family with no built submenu is skipped without error. This happens before
        /// EnableAction, or for a family left out of menuRegularities.
        /// </summary>
        private void UpdatePathMenuDisplayName(AssignerRegularity regularity, int regularNumber)
        {
            var pathLabel = pathLabelsMonitor.GetPathLabel(regularity, regularNumber);
            MenuListNode mlFragment;
            if (pathMenus.TryGetValue(regularity, out mlFragment))
                mlFragment.UpdatePathSelectContextDisplay(regularNumber, pathLabel);
        }

        /// <summary>
        /// Falls back to the display number when the path has no label. For example, regular 7
        /// shown as display 3 with no label yields "3", formatted with the invariant culture so
        /// digits do not vary by locale.
        /// </summary>
        private string GetRegularLabel(AssignerRegularity regularity, int regularNumber, int displayNumber)
        {
            return pathLabelsMonitor.GetPathLabel(regularity, regularNumber) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Creates a new parent node on every call and adds the stored family submenus in
        /// menuRegularities order. Families with no children, where nothing is visible, are left
        /// out.
        /// </summary>
        public MenuListNode ShowStream()
        {
            MenuListNode miscMenu = SortCondition("Path Functions");
         
            foreach(AssignerRegularity regularity in menuRegularities)
            {
                MenuListNode mlFragment;
                // TryGetValue is needed because ShowStream may run before any build, when
                // pathMenus has no entries.
                if (pathMenus.TryGetValue(regularity, out mlFragment) && mlFragment.ReadOnlyChildren.Count > 0)
                {
                    miscMenu.AddChild(mlFragment);
                }
            }
            return miscMenu;
        }

        /// <summary>
        /// Builds each family in menuRegularities order. Each call reads the current number map, so
        /// the result reflects the map at call time.
        /// </summary>
        private void BuildAllMenus()
        {
            foreach (AssignerRegularity regularity in menuRegularities)
            {
                MakePathMenu(regularity);
            }   
        }
        
        private void MakePathMenu(AssignerRegularity regularity)
        {
            // Guards direct calls. It keeps pathMenus free of families that ShowStream would never
            // show.
            if (!menuRegularities.Contains(regularity))
                return;

            MenuListNode menu = SortCondition(regularity.LongLabel());
            // The map turns the display numbers users see into the regular numbers that the
            // functions are keyed on. Labels are also looked up by regular number.
            Dictionary<int,int> displayToRegularMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            List<int> displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            // Loops over the visible-number list by position; hidden paths get no entry. Each
            // visible display number must be a key in the map, or the indexer throws
            // KeyNotFoundException.
            for(int i = 1; i <= displayNumbers.Count; i++)
            {
                // i runs from 1 to Count, so i - 1 walks the whole list in order.
                var displayNumber = displayNumbers[i - 1];
                var regularNumber = displayToRegularMap[displayNumber];
                var pathLabel = GetRegularLabel(regularity, regularNumber, displayNumber);

                // Each visible path gets its own submenu, titled by its label or display number.
                MenuListNode assignablePathMenu = SortCondition(pathLabel);

                // Mute is added for every path. The other items below depend on what the family
                // supports. Each item's sort key prefixes the path label, as in "Label: Mute".
                var mute = new SoftKeyFunctionMenuItem("Mute", "FaderMute", regularity, regularNumber, 0, AssignerFunctionLocation.QuickMenu, true, pathLabel + ": Mute");
                assignablePathMenu.AddChild(new FunctionMenuListNode(mute));

                // Families with tone/ident/talkback injection get all three items together.
                if (PathRegularityConfig.HasToneIdTbInject(regularity))
                {
                    var tone = new SoftKeyFunctionMenuItem("Tone", "Tone", regularity, regularNumber, 0, AssignerFunctionLocation.QuickMenu, true, pathLabel + ": Tone");
                    assignablePathMenu.AddChild(new FunctionMenuListNode(tone));

                    var ident = new SoftKeyFunctionMenuItem("Ident", "Ident", regularity, regularNumber, 0, AssignerFunctionLocation.QuickMenu, true, pathLabel + ": Ident");
                    assignablePathMenu.AddChild(new FunctionMenuListNode(ident));

                    var talkback = new SoftKeyFunctionMenuItem("Talkback", "Talkback", regularity, regularNumber, 0, AssignerFunctionLocation.QuickMenu, true, pathLabel + ": Talkback");
                    assignablePathMenu.AddChild(new FunctionMenuListNode(talkback));
                }

                if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
                {
                    var inSel = new SoftKeyFunctionMenuItem("Input A/B", "SourceInToggle", regularity, regularNumber, 0, AssignerFunctionLocation.QuickMenu, true, pathLabel + ": Input A/B");
                    assignablePathMenu.AddChild(new FunctionMenuListNode(inSel));
                }

                // An InsertB item is offered only inside the insert block, so a family with two
                // inserts gets both Insert and InsertB.
                if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
                {
                    var inSel = new SoftKeyFunctionMenuItem("Insert", "InsertInA", regularity, regularNumber, 0, AssignerFunctionLocation.QuickMenu, true, pathLabel + ": Insert");
                    assignablePathMenu.AddChild(new FunctionMenuListNode(inSel));

                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        var inSelB = new SoftKeyFunctionMenuItem("InsertB", "InsertInB", regularity, regularNumber, 0, AssignerFunctionLocation.QuickMenu, true, pathLabel + ": InsertB");
                        assignablePathMenu.AddChild(new FunctionMenuListNode(inSelB));
                    }
                }

                if (PathRegularityConfig.HasDirectOutMute(regularity))
                {
                    var paths = new SoftKeyFunctionMenuItem("Output Mute", "OutputMute", regularity, regularNumber, 0, AssignerFunctionLocation.QuickMenu, true, pathLabel + ": Output Mute");
                    assignablePathMenu.AddChild(new FunctionMenuListNode(paths));
                }
                
                // route ins:

                MenuListNode routingMenu = SortCondition("Routing");

                if (PathRegularityConfig.RoutesToMasters(regularity))
                {
                    MenuListNode masterRoute = SortCondition("Master Route In");

                    // The route list uses the Master family's map and visibility, not the family
                    // being built. A hidden master therefore never appears as a route target.
                    Dictionary<int,int> masterDisplayToRegularMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Master);
                    List<int> masterDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Master);

                    foreach (var inputSelect in masterDisplayNumbers)
                    {
                        var inRegular = masterDisplayToRegularMap[inputSelect];
                        // Skips only the path itself. For Master path regular 2, every visible
                        // master except regular 2 is listed, while a Paths entry lists all visible
                        // masters.
                        if (AssignerRegularity.Master != regularity || inRegular != regularNumber)
                        {
                            var inputPathLabel = GetRegularLabel(AssignerRegularity.Master, inRegular, inputSelect);

                            // The route target goes in regularSecondary, while regularity and
                            // regularNumber stay those of the path owning the menu. The sort key
                            // reads "path label: target label".
                            var inSel = new SoftKeyFunctionMenuItem(
                                description: inputPathLabel, functionName: "PerMasterRouteIn", 
                                regularity: regularity, regularNumber: regularNumber, regularSecondary: inRegular, 
                                assignableLocation: AssignerFunctionLocation.QuickMenu, forceQuickSet: true, 
                                sortKey: pathLabel + ": " + inputPathLabel);
                            masterRoute.AddChild(new FunctionMenuListNode(inSel));
                        }
                    }

                    // An empty group is dropped. This happens when nothing is visible, or when the
                    // only visible target was the path itself.
                    if (masterRoute.HasSubMenu)
                    {
                        routingMenu.AddChild(masterRoute.FragmentNodeItems(lastSyncObject));
                    }
                }

                // Same pattern as the master routes, but over the Stem family with
                // "PerStemRouteIn".
                if (PathRegularityConfig.RoutesToStems(regularity))
                {
                    MenuListNode stemRoute = SortCondition("Stem Route In");

                    Dictionary<int,int> stemDisplayToRegularMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Stem);
                    List<int> stemDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Stem);

                    foreach (var inputSelect in stemDisplayNumbers)
                    {
                        // Like every route map lookup, the indexer throws KeyNotFoundException if
                        // a visible display number has no entry in the map.
                        var inRegular = stemDisplayToRegularMap[inputSelect];
                        // Self-exclusion applies only when a Stem path is building its own menu.
                        if (AssignerRegularity.Stem != regularity || inRegular != regularNumber)
                        {
                            var inputPathLabel = GetRegularLabel(AssignerRegularity.Stem, inRegular, inputSelect);

                            var inSel = new SoftKeyFunctionMenuItem(
                                description: inputPathLabel, functionName: "PerStemRouteIn", 
                                regularity: regularity, regularNumber: regularNumber, regularSecondary: inRegular, 
                                assignableLocation: AssignerFunctionLocation.QuickMenu, forceQuickSet: true, 
                                sortKey: pathLabel + ": " + inputPathLabel);
                            stemRoute.AddChild(new FunctionMenuListNode(inSel));
                        }
                    }

                    if (stemRoute.HasSubMenu)
                    {
                        routingMenu.AddChild(stemRoute.FragmentNodeItems(lastSyncObject));
                    }
                }

                // Same pattern over the Aux family with "PerAuxRouteIn".
                if (PathRegularityConfig.RoutesToAuxes(regularity))
                {
                    MenuListNode auxRoute = SortCondition("Aux Route In");

                    Dictionary<int,int> auxDisplayToRegularMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Aux);
                    List<int> auxDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Aux);

                    foreach (var inputSelect in auxDisplayNumbers)
                    {
                        var inRegular = auxDisplayToRegularMap[inputSelect];
                        // Excludes the Aux path itself when building Aux menus.
                        if (AssignerRegularity.Aux != regularity || inRegular != regularNumber)
                        {
                            var inputPathLabel = GetRegularLabel(AssignerRegularity.Aux, inRegular, inputSelect);

                            var inSel = new SoftKeyFunctionMenuItem(
                                description: inputPathLabel, functionName: "PerAuxRouteIn", 
                                regularity: regularity, regularNumber: regularNumber, regularSecondary: inRegular, 
                                assignableLocation: AssignerFunctionLocation.QuickMenu, forceQuickSet: true, 
                                sortKey: pathLabel + ": " + inputPathLabel);
                            auxRoute.AddChild(new FunctionMenuListNode(inSel));
                        }
                    }

                    if (auxRoute.HasSubMenu)
                    {
                        routingMenu.AddChild(auxRoute.FragmentNodeItems(lastSyncObject));
                    }
                }

                // Same pattern over the MixMinus family with "PerMixMinusRouteIn".
                if (PathRegularityConfig.RoutesToMixMinuses(regularity))
                {
                    MenuListNode mixMinusRoute = SortCondition("Mix Minus Route In");

                    Dictionary<int,int> mixMinusDisplayToRegularMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MixMinus);
                    List<int> mixMinusDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MixMinus);

                    foreach (var inputSelect in mixMinusDisplayNumbers)
                    {
                        var inRegular = mixMinusDisplayToRegularMap[inputSelect];
                        // Excludes the MixMinus path itself when building MixMinus menus.
                        if (AssignerRegularity.MixMinus != regularity || inRegular != regularNumber)
                        {
                            var inputPathLabel = GetRegularLabel(AssignerRegularity.MixMinus, inRegular, inputSelect);

                            var inSel = new SoftKeyFunctionMenuItem(
                                description: inputPathLabel, functionName: "PerMixMinusRouteIn", 
                                regularity: regularity, regularNumber: regularNumber, regularSecondary: inRegular, 
                                assignableLocation: AssignerFunctionLocation.QuickMenu, forceQuickSet: true, 
                                sortKey: pathLabel + ": " + inputPathLabel);
                            mixMinusRoute.AddChild(new FunctionMenuListNode(inSel));
                        }
                    }

                    if (mixMinusRoute.HasSubMenu)
                    {
                        routingMenu.AddChild(mixMinusRoute.FragmentNodeItems(lastSyncObject));
                    }
                }

                // Same pattern over the TrackBusses family, titled "Track Route In", with
                // "PerTrackBusRouteIn".
                if (PathRegularityConfig.RoutesToTrackBusses(regularity))
                {
                    MenuListNode trackBusRoute = SortCondition("Track Route In");

                    Dictionary<int,int> trackBusDisplayToRegularMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.TrackBusses);
                    List<int> trackBusDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.TrackBusses);

                    foreach (var inputSelect in trackBusDisplayNumbers)
                    {
                        var inRegular = trackBusDisplayToRegularMap[inputSelect];
                        // Excludes the track bus itself when building TrackBusses menus.
                        if (AssignerRegularity.TrackBusses != regularity || inRegular != regularNumber)
                        {
                            var inputPathLabel = GetRegularLabel(AssignerRegularity.TrackBusses, inRegular, inputSelect);

                            var inSel = new SoftKeyFunctionMenuItem(
                                description: inputPathLabel, functionName: "PerTrackBusRouteIn", 
                                regularity: regularity, regularNumber: regularNumber, regularSecondary: inRegular, 
                                assignableLocation: AssignerFunctionLocation.QuickMenu, forceQuickSet: true, 
                                sortKey: pathLabel + ": " + inputPathLabel);
                            trackBusRoute.AddChild(new FunctionMenuListNode(inSel));
                        }
                    }

                    if (trackBusRoute.HasSubMenu)
                    {
                        routingMenu.AddChild(trackBusRoute.FragmentNodeItems(lastSyncObject));
                    }
                }

                // A path whose family routes nowhere, or whose route groups were all empty, gets
                // no Routing node, only its function items.
                if (routingMenu.HasSubMenu)
                {
                    assignablePathMenu.AddChild(routingMenu);
                }

                // Path submenus are added in visible display order.
                menu.AddChild(assignablePathMenu);
            }    

            // Overwrites any earlier entry, so a menu fetched from ShowStream before a rebuild
            // holds the previous node rather than this one.
            pathMenus[regularity] = menu.FragmentNodeItems(lastSyncObject);
        }

        /// <summary>
        /// Raised only after a batched label or map change is handled, not by EnableAction.
        /// </summary>
        public event EventHandler activeQuery;

        private void OnPathEventMenusChanged()
        {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // cause a NullReferenceException.
            var handler = activeQuery;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
