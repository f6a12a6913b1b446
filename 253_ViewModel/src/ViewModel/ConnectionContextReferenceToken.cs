/*
 * Builds cached, per-menu-type trees of path function menu items for every audio path regularity
 * that the console options enable. A static constructor fixes the ordered list of regularities
 * once. UncheckActivity calls RebuildPath for each of them, which stores one header node per
 * regularity in a two-level dictionary, and SelectOutline later gathers the stored headers under a
 * fresh "Path Functions" root. BuildSubmenu supplies the routing submenus inside each path, and
 * GetStringPidForNumber supplies every path's caption. SelectOutline only returns content for a
 * menu type after UncheckActivity has run for that type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using static PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    /// <summary>
    /// Keeps its cache per instance while the regularity list is shared by all instances, so every
    /// instance builds menus from the same set and order of regularities.
    /// </summary>
    internal sealed class ConnectionContextReferenceToken : ConditionEditorReferenceToken
    {
        /// <summary>
        /// Passed as the second argument to FragmentNodeItems both for a regularity header in
        /// RebuildPath and for a routing submenu in BuildSubmenu, so changing it changes how both
        /// kinds of node are split.
        /// </summary>
        public const int cancelDisposed = 12;

        /// <summary>
        /// Fixed once by the static constructor. Its order is the order in which SelectOutline
        /// attaches headers, and RebuildPath ignores any regularity that is not in it.
        /// </summary>
        private static readonly AssignerRegularity[] pathRegularities;

        static ConnectionContextReferenceToken()
        {
            // With dry paths enabled, each wet regularity is directly followed by its dry
            // counterpart, so dry headers appear next to their wet ones in the outline.
            List<AssignerRegularity> regularities;

            if (!Options.Options.HasDryPaths)
            {
                regularities = new List<AssignerRegularity>
                {
                    AssignerRegularity.DirectOuts, AssignerRegularity.Stems, AssignerRegularity.Aux,
                    AssignerRegularity.MasterOuts
                };
            }
            else
            {
                regularities = new List<AssignerRegularity>
                {
                    AssignerRegularity.DirectOuts, AssignerRegularity.DryDirectOuts, AssignerRegularity.Stems,
                    AssignerRegularity.DryStems,
                    AssignerRegularity.Aux, AssignerRegularity.DryAux, AssignerRegularity.MasterOuts, AssignerRegularity.DryMaster
                };
            }

            // The same list instance as regularities, not a copy, so the optional additions below
            // append to whichever base list was chosen.
            var result = regularities;
            // Optional regularities follow the base list in a fixed order. For example, with only
            // matrices and mix-minus enabled the list ends MatrixInputs, MixMinusInputs,
            // AllSoleDestinations.
            if (Options.Options.HasMatrices)
                result.Add(AssignerRegularity.MatrixInputs);
            if (Options.Options.HasTalkbackPaths)
                result.Add(AssignerRegularity.TalkbackToMixes);
            if (Options.Options.HasSoloBussesAndChans)
                result.Add(AssignerRegularity.GroupOutputToSoloBusses);
            if (Options.Options.HasTrackBusPaths)
                result.Add(AssignerRegularity.TrackBusses);
            if (Options.Options.HasMixMinusPaths)
                result.Add(AssignerRegularity.MixMinusInputs);
            // Added unconditionally, so AllSoleDestinations is always the last entry whatever the
            // options are.
            result.Add(AssignerRegularity.AllSoleDestinations);
            pathRegularities = result.ToArray();
        }

        /// <summary>
        /// Outer key is the menu type, inner key the regularity. An inner entry exists only for a
        /// regularity whose last rebuild produced at least one path with functions, which is what
        /// lets SelectOutline skip regularities that have nothing to show.
        /// </summary>
        private readonly Dictionary<EventMenuType, Dictionary<AssignerRegularity, MenuListNode>> menuListNodeDictionary = new Dictionary<EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

        public ConnectionContextReferenceToken()
        {
            
        }

        /// <summary>
        /// Hands the complete regularity list to the label monitor in one call, covering the same
        /// regularities that the menus are built for.
        /// </summary>
        public void ToggleClient()
        {
            PathLabelsMonitor.MonitorRegularities(pathRegularities);
        }

        /// <summary>
        /// The label is looked up by the regular (assigner) number, but the fallback text uses the
        /// display number. For example, if no label exists for regular number 7 shown as display
        /// number 3, the caption is "3", formatted invariantly so it does not vary with culture.
        /// </summary>
        private static string GetStringPidForNumber(AssignerRegularity regularity, int assignerNumber, int  displayNumber)
            => PathLabelsMonitor.GetPathLabel(regularity, assignerNumber) ?? displayNumber.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Creates a new root on every call and attaches the cached headers. Walking
        /// pathRegularities rather than the dictionary keeps the configured order. A menu type that
        /// was never rebuilt yields an empty root, and headers without children are left out.
        /// </summary>
        public MenuListNode SelectOutline(EventMenuType eventMenu)
        {
            var root = SaveIcon("Path Functions");
            if (menuListNodeDictionary.TryGetValue(eventMenu, out var regularityNodes))
            {
                foreach (var reg in pathRegularities)
                    if (regularityNodes.TryGetValue(reg, out var regularityHeaderNode))
                        if (regularityHeaderNode.ReadOnlyChildren.Any())
                            root.AddChild(regularityHeaderNode);
            }

            return root;
        }

        /// <summary>
        /// Rebuilds every configured regularity for one menu type. Regularities whose header ends
        /// up with no children lose whatever entry was stored for them before.
        /// </summary>
        public void UncheckActivity(EventMenuType eventMenu)
        {
                // Each call overwrites or removes only the entry for its own regularity, so the
                // rebuild order does not affect what SelectOutline shows.
                foreach (var reg in pathRegularities)
                    RebuildPath(eventMenu, reg);
        }

        /// <summary>
        /// Builds a list of route-in targets of one regularity (mixRegularity) for a single source
        /// path given by childRegularity and childNumber. Each item carries the target's regular
        /// number as its fifth argument, whereas the other path functions pass 0.
        /// </summary>
        private MenuListNode BuildSubmenu(AssignerRegularity mixRegularity, string header, AssignerRegularity childRegularity, int childNumber, string pathLabel)
        {
                var submenuRouteIn = SaveIcon(header);
                // Display numbers are what the user sees; the map turns each visible display
                // number into the regular number used by the assigner.
                var regularityNums = PathNumMapViewer.TheViewer.GetDisplayToRegular(mixRegularity);
                var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(mixRegularity);

                foreach (var targetDisplayNumber in displayNumbers)
                {
                    var targetRegNumber = regularityNums[targetDisplayNumber];
                    // Prevents a path from being offered a route into itself. For example, stem 4
                    // gets no "Stem Route In" item for stem 4, but the same number in another
                    // regularity is still listed.
                    if (mixRegularity == childRegularity && targetRegNumber == childNumber)
                        continue;

                    // The function name is the target regularity's string form followed by
                    // "RouteIn", so the target regularity is encoded in the name as well as in the
                    // number.
                    var routeToOutputPath =
                        new SoftKeyFunctionMenuItem(GetStringPidForNumber(mixRegularity, targetRegNumber,targetDisplayNumber), mixRegularity + "RouteIn", childRegularity, childNumber,
                            targetRegNumber, AssignerFunctionLocation.PathOut, true,
                            pathLabel);

                    submenuRouteIn.AddChild(new FunctionMenuListNode(routeToOutputPath));

                }

                // Only a node that has children is split into groups. Otherwise the empty header
                // is returned as it is, and callers test HasSubMenu before attaching it.
                return submenuRouteIn.HasSubMenu ? submenuRouteIn.FragmentNodeItems(displayNumbers, cancelDisposed) : submenuRouteIn;
        }

        /// <summary>
        /// Rebuilds the header for one regularity in one menu type. It produces one child node per
        /// visible path that has at least one function, each holding its function items, a Routing
        /// submenu and a Backfeed Controls group as the regularity's config allows.
        /// </summary>
        private void RebuildPath(EventMenuType eventMenu, AssignerRegularity regularity)
        {
            // Ignores regularities that the options did not enable, so no menus are cached for
            // regularities that SelectOutline would never show.
            if (!pathRegularities.Contains(regularity))
                return;

            // Creates the inner dictionary the first time a menu type is rebuilt, so later
            // rebuilds of other regularities add to the same collection.
            if (!menuListNodeDictionary.TryGetValue(eventMenu, out var regularityCollection))
            {
                regularityCollection = new Dictionary<AssignerRegularity, MenuListNode>();
                menuListNodeDictionary[eventMenu] = regularityCollection;
            }

            // A new header is built on each call instead of changing the cached one, and it
            // replaces the cached entry only at the end.
            var regulariyNode = SaveIcon(regularity.LongLabel());
            var submenuNums = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            // Runs over the count of the visible list and reads it by position.
            for (int count = displayNumbers.Count, index = 1; index <= count; index++)
            {
                // Converts the 1-based counter to a position. With three visible paths, index runs
                // 1 to 3 and reads positions 0 to 2. The count is taken once before the loop
                // starts.
                var displayNumber = displayNumbers[index-1];
                var regularityNumberIndex = submenuNums[displayNumber];
                // The path's caption is also passed as the last argument of every function item
                // created for this path.
                var menuItem = GetStringPidForNumber(regularity, regularityNumberIndex, displayNumber);
                
                var pathNode = SaveIcon(menuItem);

                // Each capability check adds items independently, so a path can collect any
                // combination of them. The items that follow all pass 0 as the fifth argument,
                // which only route-in items set.
                if (PathRegularityConfig.HasMute(regularity))
                {
                    var mutePath = new SoftKeyFunctionMenuItem("Mute", "FaderMute", regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(mutePath));
                }

                if (PathRegularityConfig.HasInputTone(regularity))
                {
                    var inputTonePath = new SoftKeyFunctionMenuItem("Input Tone", "InputTone", regularity, regularityNumberIndex, 0,
                            AssignerFunctionLocation.PathOut, true,
                            menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(inputTonePath));
                }

                // This one check adds four items together: Tone, Ident, Talkback and Local
                // Talkback.
                if (PathRegularityConfig.HasToneIdTbInject(regularity))
                {
                    var tonePath = new SoftKeyFunctionMenuItem("Tone", "Tone", regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(tonePath));
                    var identPath = new SoftKeyFunctionMenuItem("Ident", "Ident", regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(identPath));
                    var tbPath = new SoftKeyFunctionMenuItem("Talkback", "Talkback", regularity, regularityNumberIndex, 0,
                        AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(tbPath));
                    var localTbPath = new SoftKeyFunctionMenuItem("Local Talkback", "LocalTalkback", regularity,
                        regularityNumberIndex, 0, AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(localTbPath));
                }

                if (PathRegularityConfig.HasTalkbackInject(regularity))
                {
                    var menuTbItem = new SoftKeyFunctionMenuItem("TB IN", "TalkbackOnOffSwitch",
                        regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut,
                        true,
                        menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(menuTbItem));
                }
                if (PathRegularityConfig.HasCueInput(regularity))
                {
                    var menuCueItem = new SoftKeyFunctionMenuItem("Cue",
                    "Cue", regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut,
                    true,
                    menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(menuCueItem));
                }

                // The A/B input items depend on the menu type. ParameterSource gets separate
                // "SourceAIn" and "SourceBIn" items, EventDestination gets toggle items, and any
                // other menu type gets neither.
                if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
                {
                    if (eventMenu == EventMenuType.ParameterSource)
                    {
                        var menuInAItem = new SoftKeyFunctionMenuItem("Input A",
                            "SourceAIn", regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut,
                            true,
                            menuItem);
                        pathNode.AddChild(new FunctionMenuListNode(menuInAItem));
                        var menuInBItem = new SoftKeyFunctionMenuItem("Input B",
                            "SourceBIn", regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut,
                            true,
                            menuItem);
                        pathNode.AddChild(new FunctionMenuListNode(menuInBItem));
                    }
                    else if (eventMenu == EventMenuType.EventDestination)
                    {
                        var menuInAItem = new SoftKeyFunctionMenuItem("Input A/B",
                            "SourceInToggle", regularity, regularityNumberIndex, 0,
                            AssignerFunctionLocation.PathOut, true,
                            menuItem);
                        pathNode.AddChild(new FunctionMenuListNode(menuInAItem));
                        var menuInBItem = new SoftKeyFunctionMenuItem("Input B",
                            "SourceBInToggle", regularity, regularityNumberIndex, 0,
                            AssignerFunctionLocation.PathOut, true,
                            menuItem);
                        pathNode.AddChild(new FunctionMenuListNode(menuInBItem));
                    }
                }

                // Insert B is checked only inside the one-or-more branch, so it appears only when
                // Insert A is also offered.
                if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
                {
                    var menuInsertAItem = new SoftKeyFunctionMenuItem("Insert A", "InsertInA", regularity,
                        regularityNumberIndex, 0, AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(menuInsertAItem));
                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        var menuInsertBItem = new SoftKeyFunctionMenuItem("Insert B", "InsertInB",
                            regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut, true,
                            menuItem);
                        pathNode.AddChild(new FunctionMenuListNode(menuInsertBItem));
                    }
                }
                if (PathRegularityConfig.HasDirectOutMute(regularity))
                {
                    var menuDOutOutMute = new SoftKeyFunctionMenuItem("Output Mute",
                        "OutputMute", regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut,
                        true,
                        menuItem);
                    pathNode.AddChild(new FunctionMenuListNode(menuDOutOutMute));
                }

                // Collects the route-in submenus for this path. It is attached below only if at
                // least one of them was added.
                var menuRouting = SaveIcon("Routing");

                // Each routing family adds its wet submenu only if BuildSubmenu returned children.
                // The dry variant is built only when dry paths are enabled, and it is tested
                // separately, so it can appear even when the wet submenu is empty.
                if (PathRegularityConfig.RoutesToMasters(regularity, false))
                {
                    var masterNode = BuildSubmenu(AssignerRegularity.MasterOuts, "Master Route In", regularity, regularityNumberIndex, menuItem);
                    if (masterNode.HasSubMenu)
                        menuRouting.AddChild(masterNode);
                    if (Options.Options.HasDryPaths)
                    {
                        var dryMasterNode = BuildSubmenu(AssignerRegularity.DryMaster, "Dry Master Route In",
                            regularity, regularityNumberIndex, menuItem);
                        if (dryMasterNode.HasSubMenu)
                            menuRouting.AddChild(dryMasterNode);
                    }
                }
                if (PathRegularityConfig.RoutesToStems(regularity, false))
                {
                    var stemNode = BuildSubmenu(AssignerRegularity.Stems, "Stem Route In", regularity, regularityNumberIndex, menuItem);
                    if (stemNode.HasSubMenu)
                        menuRouting.AddChild(stemNode);
                    if (Options.Options.HasDryPaths)
                    {
                        var dryStemNode = BuildSubmenu(AssignerRegularity.DryStems, "Dry Stem Route In", regularity,
                            regularityNumberIndex, menuItem);
                        if (dryStemNode.HasSubMenu)
                            menuRouting.AddChild(dryStemNode);
                    }
                }
                if (PathRegularityConfig.RoutesToAuxes(regularity, false))
                {
                    var auxNode = BuildSubmenu(AssignerRegularity.Aux, "Aux Route In", regularity, regularityNumberIndex, menuItem);
                    if (auxNode.HasSubMenu)
                        menuRouting.AddChild(auxNode);
                    if (Options.Options.HasDryPaths)
                    {
                        var dryAuxNode = BuildSubmenu(AssignerRegularity.DryAux, "Dry Aux Route In", regularity,
                            regularityNumberIndex, menuItem);
                        if (dryAuxNode.HasSubMenu)
                            menuRouting.AddChild(dryAuxNode);
                    }
                }
                // Mix-minus and track-bus routing have no dry variant, so each adds at most one
                // submenu.
                if (PathRegularityConfig.RoutesToMixMinuses(regularity, false))
                {
                    var node = BuildSubmenu(AssignerRegularity.MixMinusInputs,
                        "Mix Minus Route In", regularity, regularityNumberIndex, menuItem);
                    if (node.HasSubMenu)
                        menuRouting.AddChild(node);
                }
                if (PathRegularityConfig.RoutesToTrackBusses(regularity, false))
                {
                    var trackNode = BuildSubmenu(AssignerRegularity.TrackBusses, "Track Route In",
                        regularity, regularityNumberIndex, menuItem);
                    if (trackNode.HasSubMenu)
                        menuRouting.AddChild(trackNode);
                }

                // An empty Routing node is dropped, so it never makes a path look as if it had
                // functions.
                if (menuRouting.HasSubMenu)
                    pathNode.AddChild(menuRouting);

                // The Backfeed Controls group always holds the same six items when the config
                // allows it. The group is attached without a HasSubMenu check because it is never
                // empty.
                if (PathRegularityConfig.HasBackfeedControl(regularity))
                {
                    var menuBackfeedControls = SaveIcon("Backfeed Controls");

                    var path = new SoftKeyFunctionMenuItem("AutoCue", "AutoCue", regularity, regularityNumberIndex, 0,
                       AssignerFunctionLocation.PathOut, true,
                       menuItem);
                    menuBackfeedControls.AddChild(new FunctionMenuListNode(path));
                    var devicePath = new SoftKeyFunctionMenuItem("BF Cue", "Backfeed.Cue", regularity,
                        regularityNumberIndex, 0,
                        AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    menuBackfeedControls.AddChild(new FunctionMenuListNode(devicePath));
                    var variablePath = new SoftKeyFunctionMenuItem("BF Solo", "Backfeed.OutputSolo",
                        regularity, regularityNumberIndex, 0,
                        AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    menuBackfeedControls.AddChild(new FunctionMenuListNode(variablePath));
                    var virtualPath = new SoftKeyFunctionMenuItem("BF TB",
                        "Backfeed.Momentary.Talkback", regularity, regularityNumberIndex, 0,
                        AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    menuBackfeedControls.AddChild(new FunctionMenuListNode(virtualPath));
                    var virtualPath2 = new SoftKeyFunctionMenuItem("BF Local TB",
                        "Backfeed.Momentary.LocalTalkback", regularity, regularityNumberIndex, 0,
                        AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    menuBackfeedControls.AddChild(new FunctionMenuListNode(virtualPath2));
                    var virtualPath3 = new SoftKeyFunctionMenuItem("BF Tone", "Backfeed.Tone",
                        regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut, true,
                        menuItem);
                    menuBackfeedControls.AddChild(new FunctionMenuListNode(virtualPath3));
                    var virtualPath4 = new SoftKeyFunctionMenuItem("BF Ident",
                        "Backfeed.Ident", regularity, regularityNumberIndex, 0, AssignerFunctionLocation.PathOut,
                        true,
                        menuItem);
                    menuBackfeedControls.AddChild(new FunctionMenuListNode(virtualPath4));

                    pathNode.AddChild(menuBackfeedControls);
                }

                // Paths that gained no children are left out of the header, so a visible path with
                // no applicable functions does not show up in the menu.
                if (pathNode.HasSubMenu)
                    regulariyNode.AddChild(pathNode);
            }

            // Stored, split into groups, only when at least one path has functions. Otherwise the
            // dictionary entry is removed.
            if (regulariyNode.HasSubMenu)
                regularityCollection[regularity] = regulariyNode.FragmentNodeItems(displayNumbers, cancelDisposed);
            else
                regularityCollection.Remove(regularity);
        }
    }
}
