/*
 * Builds cached toolbar menus of per-path functions for each menu type and joins them into a "Path
 * Functions" tree on request. A static constructor fixes, from the Options flags, which path
 * regularities take part and in what order. ExtractDomain rebuilds one menu per regularity through
 * BuildRegularityMenu, using CreateRouteMenu for routing submenus, and stores each result in
 * menusByType. JoinActivator later reads that cache for a menu type. Labels come from
 * PathLabelsMonitor, so PublishEditor should run before any menu is built, because both builders
 * reach GetLabel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UIFramework;
using PRIRORA.UIConfig;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using AssignerFunctionLocation=PRIRORA.NetworkTypes.AssignerFunctionLocation;

namespace ViewModel
{
    /// <summary>
    /// Handles contents of toolbar
    /// </summary>
    internal sealed class ReferenceTreeToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Passed as the second argument to FragmentNodeItems, both for each finished regularity
        /// menu and for each non-empty route menu.
        /// </summary>
        public const int currentTimer = 12;

        /// <summary>
        /// Fixed once in the static constructor and never changed afterwards. Its order is the
        /// order in which JoinActivator adds regularity menus. It also limits which regularities
        /// BuildRegularityMenu will build and which ones PublishEditor asks PathLabelsMonitor to
        /// watch.
        /// </summary>
        private static readonly AssignerRegularity[] pathRegularities;

        /// <summary>
        /// Cache keyed first by menu type and then by regularity. ExtractDomain fills it through
        /// BuildRegularityMenu, and JoinActivator reads it. A regularity whose latest rebuild
        /// produced no entries has no key here, so readers must use TryGetValue.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>> menusByType =
            new Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

        /// <summary>
        /// Options flags are read only here, during type initialisation, so a flag that changes
        /// later has no effect on this list. The list holds 5 regularities at the least (the four
        /// wet ones plus Parallel) and 14 at the most (all eight wet and Smart ones, the five
        /// optional ones and Parallel).
        /// </summary>
        static ReferenceTreeToolbarProvider()
        {
            List<AssignerRegularity> regularities;
            if (!Options.Options.HasDryPaths)
            {
                // Without dry paths only the four plain regularities are used: channel, stem, aux
                // and master.
                regularities = new List<AssignerRegularity>()
                        {
                            AssignerRegularity.ChannelPathInfo,
                            AssignerRegularity.StemBusInfo,
                            AssignerRegularity.AuxBusInfo,
                            AssignerRegularity.MasterBusInfo,
                        };
            }
            else
            {
                // With dry paths, each plain regularity is directly followed by its Smart
                // counterpart, so each dry menu appears next to its wet one in the joined tree.
                regularities = new List<AssignerRegularity>()
                        {
                            AssignerRegularity.ChannelPathInfo,
                            AssignerRegularity.SmartChannelPathInfo,
                            AssignerRegularity.StemBusInfo,
                            AssignerRegularity.SmartStemBusInfo,
                            AssignerRegularity.AuxBusInfo,
                            AssignerRegularity.SmartAuxBusInfo,
                            AssignerRegularity.MasterBusInfo,
                            AssignerRegularity.SmartMasterBusInfo,
                        };
            }
            // Optional regularities are appended in a fixed order after the base list, each only
            // when its Options flag is set.
            if (Options.Options.HasMatrices)
            {
                regularities.Add(AssignerRegularity.MatrixPathInfo);
            }
            if (Options.Options.HasTalkbackPaths)
            {
                regularities.Add(AssignerRegularity.TbPathInfo);
            }
            if (Options.Options.HasSoloBussesAndChans)
            {
                regularities.Add(AssignerRegularity.SoloBusInfo);
            }
            if (Options.Options.HasTrackBusPaths)
            {
                regularities.Add(AssignerRegularity.TrackBusInfo);
            }
            if (Options.Options.HasMixMinusPaths)
            {
                regularities.Add(AssignerRegularity.MixMinusPathInfo);
            }
            // ParallelPathInfo is added without any flag check, so it is always present and always
            // last.
            regularities.Add(AssignerRegularity.ParallelPathInfo);
            pathRegularities = regularities.ToArray();
        }

        public ReferenceTreeToolbarProvider()
        {

        }

        /// <summary>
        /// Registers every regularity in pathRegularities with the label monitor in a single call.
        /// Route menus built by CreateRouteMenu look up labels for destination regularities, and
        /// these are not always members of that list.
        /// </summary>
        public void PublishEditor()
        {
            // Start listening to name changes, which requires a database lookup
            PathLabelsMonitor.MonitorRegularities(pathRegularities);
        }

        /// <summary>
        /// DO NOT forget to call PathLabelsMonitor.MonitorRegularity somewhere before using this function
        /// </summary>
        private static string GetLabel(AssignerRegularity regularity, int pathNumber, int displayNumber)
        {
            // If the monitor has no label (null), the display number is used instead, formatted
            // with the invariant culture so it reads the same in every locale. For example, an
            // unlabelled path shown as display number 7 gets the label "7".
            return PathLabelsMonitor.GetPathLabel(regularity, pathNumber) ??
                   displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a fresh root node on each call. If ExtractDomain has not yet run for menuType,
        /// or every build for it came out empty, the root is returned with no children. The stored
        /// node objects themselves are passed to AddChild, so building menus again through
        /// ExtractDomain changes what later calls return.
        /// </summary>
        public MenuListNode JoinActivator(MenuListsManager.EventMenuType menuType)
        {
            MenuListNode pathFunctions = UpdateVector("Path Functions");

            Dictionary<AssignerRegularity, MenuListNode> menus;
            if (menusByType.TryGetValue(menuType, out menus))
            {
                // Walking pathRegularities rather than the dictionary keeps the toolbar order
                // fixed (channel first, Parallel last), whatever order the entries were stored in.
                foreach (AssignerRegularity regularity in pathRegularities)
                {
                    MenuListNode node;
                    if (menus.TryGetValue(regularity, out node))
                    {
                        // Stored menus with no children are left out, so the toolbar never shows
                        // an empty regularity heading.
                        if (node.ReadOnlyChildren.Count > 0)
                        {
                            pathFunctions.AddChild(node);
                        }
                    }
                }
            }
            return pathFunctions;
        }

        /// <summary>
        /// Rebuilds the stored menu of every regularity for one menu type. Call it again after the
        /// visible path numbers or labels change so that JoinActivator sees the new state. Each
        /// call replaces or removes the cached entries for that menu type only.
        /// </summary>
        public void ExtractDomain(MenuListsManager.EventMenuType menuType)
        {
            foreach (AssignerRegularity regularity in pathRegularities)
            {
                BuildRegularityMenu(menuType, regularity);
            }
        }

        /// <summary>
        /// Builds one submenu offering to route the source path into each visible path of
        /// destRegularity. destPath is the path number and displayNumber is the number shown to the
        /// user. If no visible destination remains, the plain empty node is returned without
        /// fragmenting, and every caller discards it because HasSubMenu is false.
        /// </summary>
        private MenuListNode CreateRouteMenu(AssignerRegularity destRegularity, string label, AssignerRegularity sourceRegularity, int sourcePath, string nodeName)
        {
            var routeNode = UpdateVector(label);
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(destRegularity);
            var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(destRegularity);

            foreach (var displayNumber in visibleNumbers)
            {
                // Visible entries are display numbers, and the map turns each one into the
                // underlying path number that the function item needs.
                var destPath = displayToRegular[displayNumber];
                // Keeps a path from offering a route into itself. When an aux path is the source
                // and destRegularity is AuxBusInfo, aux path 3 leaves aux 3 out of its own "Aux
                // Route In" list. Paths of other regularities are never skipped.
                if (destRegularity == sourceRegularity && destPath == sourcePath)
                    continue;

                // The function name is built from the enum's name, so AuxBusInfo gives
                // "AuxBusInfoRouteIn". The item carries the source regularity and path followed by
                // the destination path, and nodeName is the source path's label, not the
                // destination's.
                var routeItem = new SoftKeyFunctionMenuItem(GetLabel(destRegularity, destPath, displayNumber), destRegularity + "RouteIn", sourceRegularity, sourcePath, destPath, AssignerFunctionLocation.ToolbarRouter, true, nodeName, null, null);
                routeNode.AddChild(new FunctionMenuListNode(routeItem));
            }


            // Only a menu that has entries is passed to FragmentNodeItems, together with the full
            // visible list and currentTimer, and the node that call returns is what the caller
            // receives.
            if (routeNode.HasSubMenu)
            {
                return routeNode.FragmentNodeItems(visibleNumbers, currentTimer);
            }
            return routeNode;
        }

        /// <summary>
        /// Builds the full function menu of one regularity for one menu type and stores it in
        /// menusByType. Each visible path gets its own node, holding only the features that
        /// PathRegularityConfig reports for that regularity. Paths with no feature at all are left
        /// out.
        /// </summary>
        private void BuildRegularityMenu(MenuListsManager.EventMenuType menuType, AssignerRegularity regularity)
        {

            // A regularity outside pathRegularities is ignored, so neither a cache entry nor an
            // empty dictionary is created for it.
            if (!pathRegularities.Contains(regularity))
            {
                return;
            }

            Dictionary<AssignerRegularity, MenuListNode> menus;
            // The per-type dictionary is created on first use and kept, even if every regularity
            // later turns out empty.
            if (!menusByType.TryGetValue(menuType, out menus))
            {
                menus = new Dictionary<AssignerRegularity, MenuListNode>();
                menusByType[menuType] = menus;
            }

            MenuListNode regularityNode = UpdateVector(regularity.LongLabel());
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            int count = visibleNumbers.Count;

            // The counter runs from 1 to count and indexes with l - 1. With three visible numbers,
            // the indices read are 0, 1 and 2, and an empty list builds no path nodes.
            for (int l = 1; l <= count; l++)
            {
                var displayNumber = visibleNumbers[l - 1];
                var pathNumber = displayToRegular[displayNumber];
                // pathName serves both as the node's heading and as the node name passed to every
                // item below, including the route items of CreateRouteMenu.
                var pathName = GetLabel(regularity, pathNumber, displayNumber);


                MenuListNode pathNode = UpdateVector(pathName);



                if (PathRegularityConfig.HasMute(regularity))
                {
                    // In each item the first string is the text shown and the second is the
                    // function name, and the two can differ, as with "Mute" and "FaderMute". The 0
                    // sits in the position where route items carry the destination path.
                    var muteItem = new SoftKeyFunctionMenuItem("Mute", "FaderMute", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(muteItem));
                }

                if (PathRegularityConfig.HasSolo(regularity))
                {
                    var soloItem = new SoftKeyFunctionMenuItem("Solo", "Solo", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(soloItem));
                }

                // AFL and PFL share one capability check, so a regularity has both items or
                // neither.
                if (PathRegularityConfig.HasAflPfl(regularity))
                {
                    var aflItem = new SoftKeyFunctionMenuItem("AFL", "AFL", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(aflItem));
                    var pflItem = new SoftKeyFunctionMenuItem("PFL", "PFL", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(pflItem));
                }

                if (PathRegularityConfig.HasInputTone(regularity))
                {
                    var inputToneItem = new SoftKeyFunctionMenuItem("Input Tone", "InputTone", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(inputToneItem));
                }

                // A single check adds four items: tone, ident, talkback and local talkback.
                if (PathRegularityConfig.HasToneIdTbInject(regularity))
                {

                    var toneItem = new SoftKeyFunctionMenuItem("Tone", "Tone", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(toneItem));
                    var identItem = new SoftKeyFunctionMenuItem("Ident", "Ident", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(identItem));
                    var talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "Talkback", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(talkbackItem));
                    var localTalkbackItem = new SoftKeyFunctionMenuItem("Local Talkback", "LocalTalkback", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(localTalkbackItem));
                }

                if (PathRegularityConfig.HasTalkbackInject(regularity))
                {
                    var talkbackInItem = new SoftKeyFunctionMenuItem("TB IN", "TalkbackOnOffSwitch", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(talkbackInItem));
                }


                if (PathRegularityConfig.HasCueInput(regularity))
                {
                    var cueItem = new SoftKeyFunctionMenuItem("Cue", "Cue", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(cueItem));
                }

                // What is offered depends on the menu type. Event sources get separate "Input A"
                // and "Input B" selections, and event destinations get the toggle functions. Any
                // other menu type gets neither, even when the regularity has the A/B inputs.
                if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
                {
                    if(menuType==MenuListsManager.EventMenuType.EventSource)
                    {
                        var inputAItem = new SoftKeyFunctionMenuItem("Input A", "SourceAIn", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                        pathNode.AddChild(new FunctionMenuListNode(inputAItem));
                        var inputBItem = new SoftKeyFunctionMenuItem("Input B", "SourceBIn", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                        pathNode.AddChild(new FunctionMenuListNode(inputBItem));
                    }
                    else if (menuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        var inputToggleItem = new SoftKeyFunctionMenuItem("Input A/B", "SourceInToggle", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                        pathNode.AddChild(new FunctionMenuListNode(inputToggleItem));
                        var inputBToggleItem = new SoftKeyFunctionMenuItem("Input B", "SourceBInToggle", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                        pathNode.AddChild(new FunctionMenuListNode(inputBToggleItem));
                    }

                }

                if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
                {
                    var insertAItem = new SoftKeyFunctionMenuItem("Insert A", "InsertInA", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(insertAItem));

                    // Insert B is checked only inside the Insert A branch, so a regularity needs
                    // both capabilities before "Insert B" appears.
                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        var insertBItem = new SoftKeyFunctionMenuItem("Insert B", "InsertInB", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                        pathNode.AddChild(new FunctionMenuListNode(insertBItem));
                    }
                }

                if (PathRegularityConfig.HasDirectOutMute(regularity))
                {
                    var outputMuteItem = new SoftKeyFunctionMenuItem("Output Mute", "OutputMute", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(outputMuteItem));
                }



                // dynamics
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    var compItem = new SoftKeyFunctionMenuItem("Comp IN", "CompIn", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(compItem));
                    var gateItem = new SoftKeyFunctionMenuItem("Gate IN", "GateIn", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(gateItem));
                }

                //EQ
                if (PathRegularityConfig.HasEQ(regularity))
                {
                    var eqItem = new SoftKeyFunctionMenuItem("EQ IN", "EQIn", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(eqItem));
                    var filterItem = new SoftKeyFunctionMenuItem("Filter IN", "FilterIn", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(filterItem));
                }

                // delay
                if (PathRegularityConfig.HasDelay(regularity))
                {
                    var delayItem = new SoftKeyFunctionMenuItem("Delay IN", "DelayIn", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(delayItem));
                }

                // Allpass
                if (PathRegularityConfig.HasAllPass(regularity))
                {
                    var allPassItem = new SoftKeyFunctionMenuItem("All Pass IN", "AllPassIn", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    pathNode.AddChild(new FunctionMenuListNode(allPassItem));
                }

                // Routing
                MenuListNode routingNode = UpdateVector("Routing");

                //route to masters 
                if (PathRegularityConfig.RoutesToMasters(regularity, false))
                {
                    // Each route submenu is added only if it has entries. A master bus may have no
                    // visible masters left after removing itself, for instance, and then no
                    // "Master Route In" is shown.
                    var masterRoutes = CreateRouteMenu(AssignerRegularity.MasterBusInfo, "Master Route In", regularity, pathNumber, pathName);
                    if (masterRoutes.HasSubMenu)
                    {
                        routingNode.AddChild(masterRoutes);
                    }
                    // The Smart (dry) bus variants are offered only when dry paths are enabled,
                    // the same condition under which the static constructor lists them.
                    if (Options.Options.HasDryPaths)
                    {
                        var dryMasterRoutes = CreateRouteMenu(AssignerRegularity.SmartMasterBusInfo, "Dry Master Route In", regularity, pathNumber, pathName);
                        if (dryMasterRoutes.HasSubMenu)
                        {
                            routingNode.AddChild(dryMasterRoutes);
                        }
                    }
                }

                //route to stems 
                if (PathRegularityConfig.RoutesToStems(regularity, false))
                {
                    var stemRoutes = CreateRouteMenu(AssignerRegularity.StemBusInfo, "Stem Route In", regularity, pathNumber, pathName);
                    if (stemRoutes.HasSubMenu)
                    {
                        routingNode.AddChild(stemRoutes);
                    }
                    if (Options.Options.HasDryPaths)
                    {
                        var dryStemRoutes = CreateRouteMenu(AssignerRegularity.SmartStemBusInfo, "Dry Stem Route In", regularity, pathNumber, pathName);
                        if (dryStemRoutes.HasSubMenu)
                        {
                            routingNode.AddChild(dryStemRoutes);
                        }
                    }
                }

                // route to auxs
                if (PathRegularityConfig.RoutesToAuxes(regularity, false))
                {
                    var auxRoutes = CreateRouteMenu(AssignerRegularity.AuxBusInfo, "Aux Route In", regularity, pathNumber, pathName);
                    if (auxRoutes.HasSubMenu)
                    {
                        routingNode.AddChild(auxRoutes);
                    }

                    if (Options.Options.HasDryPaths)
                    {
                        var dryAuxRoutes = CreateRouteMenu(AssignerRegularity.SmartAuxBusInfo, "Dry Aux Route In", regularity, pathNumber, pathName);
                        if (dryAuxRoutes.HasSubMenu)
                        {
                            routingNode.AddChild(dryAuxRoutes);
                        }
                    }
                }


                // route to mix-minus
                if (PathRegularityConfig.RoutesToMixMinuses(regularity, false))
                {
                    // Mix-minus and track routes have no dry variant, so only one submenu is built
                    // for each.
                    var mixMinusRoutes = CreateRouteMenu(AssignerRegularity.MixMinusPathInfo, "Mix Minus Route In", regularity, pathNumber, pathName);
                    if (mixMinusRoutes.HasSubMenu)
                    {
                        routingNode.AddChild(mixMinusRoutes);
                    }
                }

                // route to track
                if (PathRegularityConfig.RoutesToTrackBusses(regularity, false))
                {
                    var trackRoutes = CreateRouteMenu(AssignerRegularity.TrackBusInfo, "Track Route In", regularity, pathNumber, pathName);
                    if (trackRoutes.HasSubMenu)
                    {
                        routingNode.AddChild(trackRoutes);
                    }
                }

                if (routingNode.HasSubMenu)
                {
                    pathNode.AddChild(routingNode);
                }

                // Unlike the routing node, the backfeed node is attached without a HasSubMenu
                // check, because its seven items are always added.
                if (PathRegularityConfig.HasBackfeedControl(regularity))
                {
                    MenuListNode backfeedNode = UpdateVector("Backfeed Controls");

                    var autoCueItem = new SoftKeyFunctionMenuItem("AutoCue", "AutoCue", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);
                    backfeedNode.AddChild(new FunctionMenuListNode(autoCueItem));



                    var backfeedCueItem = new SoftKeyFunctionMenuItem("BF Cue", "Backfeed.Cue", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);

                    backfeedNode.AddChild(new FunctionMenuListNode(backfeedCueItem));
                    var backfeedSoloItem = new SoftKeyFunctionMenuItem("BF Solo", "Backfeed.OutputSolo", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);

                    backfeedNode.AddChild(new FunctionMenuListNode(backfeedSoloItem));

                    var backfeedTalkbackItem = new SoftKeyFunctionMenuItem("BF TB", "Backfeed.Momentary.Talkback", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);

                    backfeedNode.AddChild(new FunctionMenuListNode(backfeedTalkbackItem));
                    var backfeedLocalTalkbackItem = new SoftKeyFunctionMenuItem("BF Local TB", "Backfeed.Momentary.LocalTalkback", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);

                    backfeedNode.AddChild(new FunctionMenuListNode(backfeedLocalTalkbackItem));
                    var backfeedToneItem = new SoftKeyFunctionMenuItem("BF Tone", "Backfeed.Tone", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);

                    backfeedNode.AddChild(new FunctionMenuListNode(backfeedToneItem));
                    var backfeedIdentItem = new SoftKeyFunctionMenuItem("BF Ident", "Backfeed.Ident", regularity, pathNumber, 0, AssignerFunctionLocation.ToolbarRouter, true, pathName, null, null);

                    backfeedNode.AddChild(new FunctionMenuListNode(backfeedIdentItem));

                    pathNode.AddChild(backfeedNode);
                }



                // A path whose capability checks all failed is dropped, so it does not appear as
                // an empty entry.
                if (pathNode.HasSubMenu)
                {

                    regularityNode.AddChild(pathNode);
                }
            }

            // What is stored is the node returned by FragmentNodeItems, not regularityNode itself,
            // and that stored node is what JoinActivator later adds to the toolbar.
            if (regularityNode.HasSubMenu)
            {

                // The stored menu is replaced when the new one has entries. A rebuild that
                // produces nothing removes any earlier menu for this regularity and type.
                menus[regularity] = regularityNode.FragmentNodeItems(visibleNumbers, currentTimer);
            }
            else
            {
                menus.Remove(regularity);
            }
        }
    }
}
