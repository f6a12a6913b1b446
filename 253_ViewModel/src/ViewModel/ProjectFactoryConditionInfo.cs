/*
 * Builds and caches right-click menu trees of per-path functions for each project area the console
 * options enable, keyed first by event menu type and then by area. The static constructor fixes
 * the set and order of areas once. CloneBuilder, through BuildPathAreaNodes, fills the
 * per-event-type cache with one node per area. InsertEmulator later reads that cache in the same
 * area order to assemble a "Path Functions" root. InsertEmulator therefore returns an empty root
 * for any event type that has not been built first. JoinIcon hands the same area list to
 * PathLabelsMonitor.
 */
using BridgeLayer.CmdInterp.AssignerConstants;
using Options;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Implements conditional contingency for commonly-used selection categories related to project areas
    /// </summary>
    sealed class ProjectFactoryConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Passed to every FragmentNodeItems call in this class, so changing it affects the
        /// per-area path lists and all the route-in lists together.
        /// </summary>
        public const int windowHeader = 12;

        /// <summary>
        /// Reads the option flags once, at type initialisation, so option changes made afterwards
        /// do not alter the areas until the process restarts. The list order here is the order in
        /// which InsertEmulator lays out the area submenus.
        /// </summary>
        static ProjectFactoryConditionInfo()
        {
            List<AssignerRegularity> areas;
            // Without dry paths there are four base areas; with them, each base area is followed
            // directly by its dry counterpart, giving eight before the optional extras.
            if (!Options.Options.HasDryPaths)
                areas = new List<AssignerRegularity>
                {
                    AssignerRegularity.Destinations,
                    AssignerRegularity.Stems,
                    AssignerRegularity.Auxes,
                    AssignerRegularity.Masters,
                };
            else
                areas = new List<AssignerRegularity>
                {
                    AssignerRegularity.Destinations,
                    AssignerRegularity.DryDestinations,
                    AssignerRegularity.Stems,
                    AssignerRegularity.DryStems,
                    AssignerRegularity.Auxes,
                    AssignerRegularity.DryAuxes,
                    AssignerRegularity.Masters,
                    AssignerRegularity.DryMasters,
                };

            // Optional areas are appended after the base areas in this fixed order, each only when
            // its option flag is set.
            if (Options.Options.HasMatrices)
                areas.Add(AssignerRegularity.Matrices);
            if (Options.Options.HasTalkbackPaths)
                areas.Add(AssignerRegularity.TbBusses);
            if (Options.Options.HasSoloBussesAndChans)
                areas.Add(AssignerRegularity.SoloChannels);
            if (Options.Options.HasTrackBusPaths)
                areas.Add(AssignerRegularity.TrackBusses);
            if (Options.Options.HasMixMinusPaths)
                areas.Add(AssignerRegularity.MixMinuses);

            projectAreas = areas.ToArray();
        }

        public ProjectFactoryConditionInfo()
        {
        }

        /// <summary>
        /// Cache written by BuildPathAreaNodes and read by InsertEmulator: event menu type, then
        /// area, then the already fragmented node for that area. Inner dictionaries are created on
        /// first build for an event type.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>> menuNodesByEventType = new Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();
        /// <summary>
        /// Assigned only in the static constructor; every method here iterates or filters against
        /// it, so an area absent from this array is never built or shown.
        /// </summary>
        private static readonly AssignerRegularity[] projectAreas;

        /// <summary>
        /// Monitors project area changes, updating menu status as necessary
        /// </summary>
        public void JoinIcon()
        {
            // Passes the full enabled area array, including dry and optional areas, in one call.
            PathLabelsMonitor.MonitorRegularities(projectAreas);
        }

        /// <summary>
        /// Determines the proper label for the specified source
        /// </summary>
        /// <param name="pathRegularity">The path regularity of the provided source</param>
        /// <param name="regularNumber">The regular number of the provided source</param>
        /// <param name="displayNumber">The display number of the provided source</param>
        /// <returns>If a path label has been set for the specified source, that label is returned; otherwise, the display number is returned</returns>
        private static string GetPathLabel(AssignerRegularity pathRegularity, int regularNumber, int displayNumber)
        {
            // The monitor's label wins whenever it is non-null; otherwise the display number is
            // formatted with invariant culture, so display number 7 with no label yields "7"
            // regardless of the UI locale.
            return PathLabelsMonitor.GetPathLabel(pathRegularity, regularNumber) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a menu node for the specific eventMenuType based on the current project
        /// </summary>
        /// <returns>A MenuListNode containing all of the event menu items for active project areas of the specified eventMenuType</returns>
        public MenuListNode InsertEmulator(MenuListsManager.EventMenuType activeManager)
        {
            // The root is requested fresh on every call, so its children reflect the cache as it
            // stands at call time.
            MenuListNode rootNode = UnregisterRegistry("Path Functions");

            Dictionary<AssignerRegularity, MenuListNode> dictOfEventsForThisTypeOfNode;
            // If CloneBuilder has never run for this event type, the lookup fails and the root is
            // returned with no children.
            if (menuNodesByEventType.TryGetValue(activeManager, out dictOfEventsForThisTypeOfNode))
            {
                // Walking projectAreas instead of the dictionary keeps the submenus in
                // static-constructor order, whatever order the areas were built in.
                foreach (AssignerRegularity pathRegularity in projectAreas)
                {
                    MenuListNode node;
                    // Areas that were never built, or whose fragmented node ended up with no
                    // children, for example because no paths are visible, are left out of the
                    // menu.
                    if (dictOfEventsForThisTypeOfNode.TryGetValue(pathRegularity, out node) && node.ReadOnlyChildren.Count > 0)
                        rootNode.AddChild(node);
                }
            }

            return rootNode;
        }

        /// <summary>
        /// Builds all of the selection context menu nodes from scratch for all project areas
        /// </summary>
        public void CloneBuilder(MenuListsManager.EventMenuType activeManager)
        {
            // Rebuilds every enabled area for one event type; other event types' cached nodes are
            // untouched.
            foreach (AssignerRegularity pathRegularity in projectAreas)
            {
                BuildPathAreaNodes(activeManager, pathRegularity);
            }
        }

        /// <summary>
        /// Builds all of the selection context menu nodes from scratch for the specified path area
        /// </summary>
        /// <param name="eventMenuType">The event menu type assoctiated with this path area</param>
        /// <param name="pathRegularity">The path regularity of the path area in question</param>
        private void BuildPathAreaNodes(MenuListsManager.EventMenuType eventMenuType, AssignerRegularity pathRegularity)
        {
            // Areas not enabled by the options are ignored, so callers cannot add cache entries
            // for areas InsertEmulator would never read.
            if (!projectAreas.Contains(pathRegularity)) return;

            Dictionary<AssignerRegularity, MenuListNode> dictOfEventsForThisTypeOfNode;
            if (!menuNodesByEventType.TryGetValue(eventMenuType, out dictOfEventsForThisTypeOfNode))
            {
                dictOfEventsForThisTypeOfNode = new Dictionary<AssignerRegularity, MenuListNode>();
                menuNodesByEventType[eventMenuType] = dictOfEventsForThisTypeOfNode;
            }

            MenuListNode pathRoot = UnregisterRegistry(pathRegularity.LongLabel());

            // The map converts a visible display number into the regular number that the function
            // items and label lookup are keyed by.
            var pathMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(pathRegularity);
            var pathDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(pathRegularity);
            int numberOfPaths = pathDisplayNumbers.Count;
            // pathIndex is 1-based only to index the visible display numbers; it runs to their
            // count, so hidden paths get no entry.
            for (int pathIndex = 1; pathIndex <= numberOfPaths; pathIndex++)
            {
                // The index is shifted back to zero-based here; with three visible display
                // numbers, indexes 1..3 read elements 0..2.
                int displayNum = pathDisplayNumbers[pathIndex - 1];
                int regNum = pathMap[displayNum];
                // Labels are resolved at build time, so a later label change appears only after
                // this area is rebuilt.
                string label = GetPathLabel(pathRegularity, regNum, displayNum);

                MenuListNode item = UnregisterRegistry(label);

                //Add Mute Toggle
                SoftKeyFunctionMenuItem muteItem = new SoftKeyFunctionMenuItem("Mute", "FaderMute",
                    pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                // Mute is added unconditionally, so every path item has at least one child even
                // when no other capability applies. Per-path items pass 0 where route items pass
                // the target's regular number.
                item.AddChild(new FunctionMenuListNode(muteItem));

                // Tone, Ident and Talkback are added together or not at all, depending on the
                // area's configuration.
                if (PathRegularityConfig.HasToneIdTbInject(pathRegularity))
                {
                    //Add Tone
                    SoftKeyFunctionMenuItem itemCode = new SoftKeyFunctionMenuItem("Tone", "Tone",
                        pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                    item.AddChild(new FunctionMenuListNode(itemCode));

                    //Add Ident
                    SoftKeyFunctionMenuItem itemCode1 = new SoftKeyFunctionMenuItem("Ident", "Ident",
                        pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                    item.AddChild(new FunctionMenuListNode(itemCode1));

                    //Add Talkback
                    SoftKeyFunctionMenuItem itemCode2 = new SoftKeyFunctionMenuItem("Talkback", "Talkback",
                        pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                    item.AddChild(new FunctionMenuListNode(itemCode2));
                }

                if (PathRegularityConfig.HasIntercancellingABInputs(pathRegularity))
                {
                    // Source menus get separate Input A and Input B items, while destination menus
                    // get toggle items instead; any other event type gets no A/B items at all.
                    if (eventMenuType == MenuListsManager.EventMenuType.EventSource)
                    {
                        //Add InputA
                        SoftKeyFunctionMenuItem itemCode = new SoftKeyFunctionMenuItem("Input A", "SourceAIn",
                            pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                        item.AddChild(new FunctionMenuListNode(itemCode));

                        //Add InputB
                        SoftKeyFunctionMenuItem itemCode2 = new SoftKeyFunctionMenuItem("Input B", "SourceBIn",
                            pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                        item.AddChild(new FunctionMenuListNode(itemCode2));
                    }
                    else if (eventMenuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        //Add InputA/B
                        SoftKeyFunctionMenuItem itemCode = new SoftKeyFunctionMenuItem("Input A/B", "SourceInToggle",
                            pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                        item.AddChild(new FunctionMenuListNode(itemCode));

                        //Add InputB
                        SoftKeyFunctionMenuItem itemCode2 = new SoftKeyFunctionMenuItem("Input B", "SourceBInToggle",
                            pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                        item.AddChild(new FunctionMenuListNode(itemCode2));
                    }
                }

                // The second insert is only considered inside this branch, so an area reporting
                // two inserts but not one or more would get neither.
                if (PathRegularityConfig.HasOneOrMoreInserts(pathRegularity))
                {
                    //Add InsertInA
                    SoftKeyFunctionMenuItem itemCode = new SoftKeyFunctionMenuItem("Insert", "InsertInA",
                        pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                    item.AddChild(new FunctionMenuListNode(itemCode));

                    if (PathRegularityConfig.HasTwoInserts(pathRegularity))
                    {
                        //Add InsertInB
                        SoftKeyFunctionMenuItem itemCode2 = new SoftKeyFunctionMenuItem("InsertB", "InsertInB",
                            pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                        item.AddChild(new FunctionMenuListNode(itemCode2));
                    }
                }

                if (PathRegularityConfig.HasDirectOutMute(pathRegularity))
                {
                    //Add Output Mute Toggle
                    SoftKeyFunctionMenuItem itemCode = new SoftKeyFunctionMenuItem("Output Mute", "OutputMute",
                        pathRegularity, regNum, 0, AssignerFunctionLocation.AsmEmbedded, true, label);
                    item.AddChild(new FunctionMenuListNode(itemCode));
                }

                // Collects the route-in submenus; it is attached to the path item only if at least
                // one of them ends up attached.
                MenuListNode routingItems = UnregisterRegistry("Routing");

                if (PathRegularityConfig.RoutesToMasters(pathRegularity))
                {
                    MenuListNode masterRouting = UnregisterRegistry("Master Route In");
                    var masterPathMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Masters);
                    var masterPathDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Masters);
                    foreach (int masterDisplayNumber in masterPathDisplayNumbers)
                    {
                        int masterRegNumber = masterPathMap[masterDisplayNumber];
                        // Skips routing a master into itself: for master regular number 3, the
                        // Master Route In list omits master 3. Paths from other areas keep every
                        // visible master.
                        if (AssignerRegularity.Masters == pathRegularity && masterRegNumber == regNum)
                            continue;

                        // The item's name is the target master's label, and the target's regular
                        // number travels as the extra argument. The last argument stays the source
                        // path's label.
                        SoftKeyFunctionMenuItem masterRouteItem = new SoftKeyFunctionMenuItem(GetPathLabel(AssignerRegularity.Masters, masterRegNumber, masterDisplayNumber),
                            "PerMasterRouteIn", pathRegularity, regNum, masterRegNumber, AssignerFunctionLocation.AsmEmbedded, true, label);
                        masterRouting.AddChild(new FunctionMenuListNode(masterRouteItem));
                    }
                    // A lone visible master with self-routing removed can leave this empty, in
                    // which case it is dropped instead of showing an empty submenu.
                    if (masterRouting.HasSubMenu)
                        routingItems.AddChild(MenuListExtensions.FragmentNodeItems(masterRouting, windowHeader));
                }

                if (PathRegularityConfig.RoutesToStems(pathRegularity))
                {
                    MenuListNode stemRouting = UnregisterRegistry("Stem Route In");
                    var stemPathMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Stems);
                    var stemPathDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Stems);
                    foreach (int stemDisplayNumber in stemPathDisplayNumbers)
                    {
                        int stemRegNumber = stemPathMap[stemDisplayNumber];
                        // Same self-route exclusion as for masters, applied when a stem routes
                        // into stems.
                        if (AssignerRegularity.Stems == pathRegularity && stemRegNumber == regNum)
                            continue;

                        SoftKeyFunctionMenuItem stemRouteItem = new SoftKeyFunctionMenuItem(GetPathLabel(AssignerRegularity.Stems, stemRegNumber, stemDisplayNumber),
                            "PerStemRouteIn", pathRegularity, regNum, stemRegNumber, AssignerFunctionLocation.AsmEmbedded, true, label);
                        stemRouting.AddChild(new FunctionMenuListNode(stemRouteItem));
                    }
                    // Long route lists are fragmented with the same windowHeader value as the path
                    // list.
                    if (stemRouting.HasSubMenu)
                        routingItems.AddChild(MenuListExtensions.FragmentNodeItems(stemRouting, windowHeader));
                }

                if (PathRegularityConfig.RoutesToAuxes(pathRegularity))
                {
                    MenuListNode auxRouting = UnregisterRegistry("Aux Route In");
                    var auxPathMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Auxes);
                    var auxPathDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Auxes);
                    foreach (int auxDisplayNumber in auxPathDisplayNumbers)
                    {
                        int auxRegNumber = auxPathMap[auxDisplayNumber];
                        // Same self-route exclusion, applied when an aux routes into auxes.
                        if (AssignerRegularity.Auxes == pathRegularity && auxRegNumber == regNum)
                            continue;

                        SoftKeyFunctionMenuItem auxRouteItem = new SoftKeyFunctionMenuItem(GetPathLabel(AssignerRegularity.Auxes, auxRegNumber, auxDisplayNumber),
                            "PerAuxRouteIn", pathRegularity, regNum, auxRegNumber, AssignerFunctionLocation.AsmEmbedded, true, label);
                        auxRouting.AddChild(new FunctionMenuListNode(auxRouteItem));
                    }
                    if (auxRouting.HasSubMenu)
                        routingItems.AddChild(MenuListExtensions.FragmentNodeItems(auxRouting, windowHeader));
                }

                if (PathRegularityConfig.RoutesToMixMinuses(pathRegularity))
                {
                    MenuListNode mixMinusRouting = UnregisterRegistry("Mix Minus Route In");
                    var mixMinusPathMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MixMinuses);
                    var mixMinusPathDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MixMinuses);
                    foreach (int mixMinusDisplayNumber in mixMinusPathDisplayNumbers)
                    {
                        int mixMinusRegNumber = mixMinusPathMap[mixMinusDisplayNumber];
                        // Same self-route exclusion, applied when a mix-minus routes into
                        // mix-minuses.
                        if (AssignerRegularity.MixMinuses == pathRegularity && mixMinusRegNumber == regNum)
                            continue;

                        string destLabel = GetPathLabel(AssignerRegularity.MixMinuses, mixMinusRegNumber, mixMinusDisplayNumber);
                        // Unlike the other route kinds, the last argument joins source and
                        // destination labels; a source labelled "Vox" routing to an unlabelled
                        // mix-minus at display number 2 gives "Vox: 2".
                        SoftKeyFunctionMenuItem mixMinusRouteItem = new SoftKeyFunctionMenuItem(destLabel,
                            "PerMixMinusRouteIn", pathRegularity, regNum, mixMinusRegNumber, AssignerFunctionLocation.AsmEmbedded, true, label + ": " + destLabel);
                        mixMinusRouting.AddChild(new FunctionMenuListNode(mixMinusRouteItem));
                    }
                    if (mixMinusRouting.HasSubMenu)
                        routingItems.AddChild(MenuListExtensions.FragmentNodeItems(mixMinusRouting, windowHeader));
                }

                if (PathRegularityConfig.RoutesToTrackBusses(pathRegularity))
                {
                    MenuListNode trackBusRouting = UnregisterRegistry("Track Route In");
                    var trackBusPathMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.TrackBusses);
                    var trackBusPathDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.TrackBusses);
                    foreach (int trackBusDisplayNumber in trackBusPathDisplayNumbers)
                    {
                        int trackBusRegNumber = trackBusPathMap[trackBusDisplayNumber];
                        // Same self-route exclusion, applied when a track bus routes into track
                        // busses.
                        if (AssignerRegularity.TrackBusses == pathRegularity && trackBusRegNumber == regNum)
                            continue;

                        SoftKeyFunctionMenuItem trackBusRouteItem = new SoftKeyFunctionMenuItem(GetPathLabel(AssignerRegularity.TrackBusses, trackBusRegNumber, trackBusDisplayNumber),
                            "PerTrackBusRouteIn", pathRegularity, regNum, trackBusRegNumber, AssignerFunctionLocation.AsmEmbedded, true, label);
                        trackBusRouting.AddChild(new FunctionMenuListNode(trackBusRouteItem));
                    }
                    if (trackBusRouting.HasSubMenu)
                        routingItems.AddChild(MenuListExtensions.FragmentNodeItems(trackBusRouting, windowHeader));
                }

                // Routing appears as the last child of the path item, after all the function
                // toggles.
                if (routingItems.HasSubMenu)
                    item.AddChild(routingItems);

                // Path items are added in visible display-number order.
                pathRoot.AddChild(item);
            }

            // The indexer assignment replaces any node from an earlier build, so repeated
            // CloneBuilder calls refresh the cache instead of accumulating entries.
            dictOfEventsForThisTypeOfNode[pathRegularity] = MenuListExtensions.FragmentNodeItems(pathRoot, windowHeader);
        }
    }
}
