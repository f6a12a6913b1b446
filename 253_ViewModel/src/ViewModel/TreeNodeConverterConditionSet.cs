/*
 * Builds the "Path Functions" soft-key menu tree, one subtree per path type, and caches the
 * subtrees separately for each menu mode. The static constructor fixes, once, which path types
 * take part and in what order, using the Options flags. DetachAspect builds and caches a subtree
 * for every one of those types under one mode, and CloseEditor later joins the cached subtrees
 * under a new root. CloseEditor reads only that cache, so DetachAspect must run for a mode first,
 * or the root comes back with no children added. CloseSymbol passes the same type list to
 * PathLabelsMonitor.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 67

namespace ViewModel
{
    /// <summary>
    /// Holds per-instance caches of built menus. The list of path types is static and shared by
    /// every instance.
    /// </summary>
    sealed class TreeNodeConverterConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Passed as the second argument to every FragmentNodeItems call in this class, both for
        /// the route submenus and for each path type's whole subtree.
        /// </summary>
        public const int activeOutput = 12;
        /// <summary>
        /// Set only in the static constructor. Its order sets the order in which DetachAspect
        /// builds the subtrees and CloseEditor adds them. It is also the whitelist that
        /// SelectEditor checks before building anything.
        /// </summary>
        private static readonly AssignerRegularity[] firstValues;

        /// <summary>
        /// Runs once, before the type is first used, so the Options flags are read only at that
        /// moment. A flag that changes later does not change which path types appear.
        /// </summary>
        static TreeNodeConverterConditionSet()
        {
            List<AssignerRegularity> allBacking;
            // Without dry paths the base set has four path types. With dry paths it has eight, and
            // the dry, wet, dry-through and monitor-send types sit between the common ones.
            if (!Options.Options.HasDryPaths)
            {
                allBacking = new List<AssignerRegularity>(new AssignerRegularity[]
                {                    
                    AssignerRegularity.InputChannel,
                    AssignerRegularity.FaderInput,

                    AssignerRegularity.Auxes,
                    AssignerRegularity.Outputs,
                });
            }
            else
            {
                allBacking = new List<AssignerRegularity>(new AssignerRegularity[]
                {                    
                    AssignerRegularity.InputChannel,
                    AssignerRegularity.DryInput,                
                    AssignerRegularity.FaderInput,
                    AssignerRegularity.WetInput,
                    AssignerRegularity.Auxes,
                    AssignerRegularity.DryThrough,
                    AssignerRegularity.Outputs,
                    AssignerRegularity.MonitorSend,
                });
            }
            // This is the same list object as allBacking, not a copy, so the Adds below extend the
            // chosen base list directly.
            List<AssignerRegularity> all = allBacking;
            // The optional types are added after the base set in a fixed order, so they always
            // appear last in the menu. For example, a setup with only matrices and mix-minus paths
            // ends with InsertRoute followed by MixMinus.
            if (Options.Options.HasMatrices)
                all.Add(AssignerRegularity.InsertRoute);
            if (Options.Options.HasTalkbackPaths)
                all.Add(AssignerRegularity.TalkbackBus);
            if (Options.Options.HasSoloBussesAndChans)
            {                
                all.Add(AssignerRegularity.SoloBus);
            }
            if (Options.Options.HasTrackBusPaths)
                all.Add(AssignerRegularity.TrackBus);
            if (Options.Options.HasMixMinusPaths)
                all.Add(AssignerRegularity.MixMinus);
            // Takes an array snapshot so the set of path types cannot change after type
            // initialisation.
            firstValues = all.ToArray();
        }

        /// <summary>
        /// A two-level cache: menu mode, then path type, maps to the finished subtree for that
        /// type. SelectEditor fills it and CloseEditor reads it. Rebuilding a mode overwrites its
        /// entries one type at a time.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>> queryAvailable =
            new Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

        public TreeNodeConverterConditionSet()
        {
            
        }

        /// <summary>
        /// Hands the full list of path types, in menu order, to
        /// PathLabelsMonitor.MonitorRegularities.
        /// </summary>
        public void CloseSymbol()
        {
            PathLabelsMonitor.MonitorRegularities(firstValues);
        }

        /// <summary>
        /// The label is looked up by the logical (raw) index, but the fallback text is the display
        /// number, so users see the number they know rather than the internal one. For example, raw
        /// index 4 shown as display 7 with no label becomes "7". The invariant culture keeps the
        /// digits the same in every locale.
        /// </summary>
        private static string RebuildOutline(AssignerRegularity regularity, int logical, int display)
        {
            return PathLabelsMonitor.GetPathLabel(regularity, logical) ??
                   display.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a new root on every call, so the cached subtrees are shared between the roots
        /// returned for the same mode. A mode that has never been built returns the bare root.
        /// </summary>
        public MenuListNode CloseEditor(MenuListsManager.EventMenuType eventOrNotMenuMode)
        {            
            MenuListNode binding = AttachStub("Path Functions");
            Dictionary<AssignerRegularity, MenuListNode> lookup;
            if (queryAvailable.TryGetValue(eventOrNotMenuMode, out lookup))            
            {
                // Walks firstValues rather than the dictionary, so children follow the
                // static-constructor order no matter what order they were cached in.
                foreach (AssignerRegularity item in firstValues)
                {
                    MenuListNode inner;
                    // Cached subtrees with no children are left out, for example a path type with
                    // no visible paths. The root therefore never shows an empty branch.
                    if (lookup.TryGetValue(item, out inner)
                        &&
                        inner.ReadOnlyChildren.Count > 0
                        )                        
                        binding.AddChild(inner);
                }
            }
            return binding;
        }

        /// <summary>
        /// Rebuilds and re-caches the subtree of every enabled path type for the given mode. It is
        /// needed after anything that changes visibility, labels or numbering, because CloseEditor
        /// uses only what is cached.
        /// </summary>
        public void DetachAspect(MenuListsManager.EventMenuType eventOrNotMenuMode)
        {
            foreach (AssignerRegularity item in firstValues)
            {
                SelectEditor(eventOrNotMenuMode, item);
            }
        }

        /// <summary>
        /// Builds the subtree for one path type. It has one node per visible path, each holding
        /// that path's function items and an optional "Routing" node, and stores the result in
        /// queryAvailable.
        /// </summary>
        private void SelectEditor(MenuListsManager.EventMenuType eventOrNotMenuMode, AssignerRegularity regularity)
        {
            // Types that are not enabled in this configuration are ignored and nothing is cached
            // for them. Contains is a linear LINQ search over the small array.
            if (!firstValues.Contains(regularity))
            {
                return;
            }
            Dictionary<AssignerRegularity, MenuListNode> lookup;
            // The inner dictionary for a mode is created the first time any path type is built for
            // that mode.
            if (!queryAvailable.TryGetValue(eventOrNotMenuMode, out lookup))
            {
                lookup = new Dictionary<AssignerRegularity, MenuListNode>();
                queryAvailable[eventOrNotMenuMode] = lookup;
            }
            // The subtree's root is titled with the path type's long label.
            MenuListNode binding = AttachStub(AssignerRegularityHelper.LongLabel(regularity));
            // The map turns the number a user sees into the raw index that the function items
            // need. The list gives the visible display numbers in the order the menu shows them.
            Dictionary<int, int> displayToRegularMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            IReadOnlyList<int> atts = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            // The loop runs once per visible display number, indexing the visible list by
            // position; hidden paths get no entry.
            for (int i = 1, iLim = atts.Count; i <= iLim; ++i)
            {
                // This value is a display number, not a position. Every visible display number
                // must be a key in the map, or the indexer throws KeyNotFoundException.
                int visibleIndex = atts[i - 1];
                int rawIndex = displayToRegularMap[visibleIndex];

                // The same label titles the path's node and is passed as the eighth argument of
                // every per-path item, so all items for one path carry the same text.
                string outline = RebuildOutline(regularity, rawIndex, visibleIndex);
                MenuListNode pathSelector = AttachStub(outline);
                // Mute is added for every path type and path, so each path node has at least one
                // child. Per-path items pass 0 as the fifth argument, while the route items below
                // pass the target's raw index there.
                SoftKeyFunctionMenuItem mute = new SoftKeyFunctionMenuItem
                (
                    "Mute",
                    "FaderMute",
                    regularity,
                    rawIndex,
                    0,
                    AssignerFunctionLocation.Path,
                    true,
                    outline,
                    null,
                    null
                );
                pathSelector.AddChild(new FunctionMenuListNode(mute));
                // Tone, Ident and Talkback are added together, all or none, based on a single
                // capability check of the path type.
                if (PathRegularityConfig.HasToneIdTbInject(regularity))
                {
                    SoftKeyFunctionMenuItem tone = new SoftKeyFunctionMenuItem
                    (
                        "Tone",
                        "Tone",
                        regularity,
                        rawIndex,
                        0,
                        AssignerFunctionLocation.Path,
                        true,
                        outline,
                        null,
                        null
                    );
                    pathSelector.AddChild(new FunctionMenuListNode(tone));
                    SoftKeyFunctionMenuItem tb = new SoftKeyFunctionMenuItem
                    (
                        "Ident",
                        "Ident",
                        regularity,
                        rawIndex,
                        0,
                        AssignerFunctionLocation.Path,
                        true,
                        outline,
                        null,
                        null
                    );
                    pathSelector.AddChild(new FunctionMenuListNode(tb));

                    SoftKeyFunctionMenuItem talkback = new SoftKeyFunctionMenuItem
                    (
                        "Talkback",
                        "Talkback",
                        regularity,
                        rawIndex,
                        0,
                        AssignerFunctionLocation.Path,
                        true,
                        outline,
                        null,
                        null
                    );
                    pathSelector.AddChild(new FunctionMenuListNode(talkback));
                }

                // The A/B input items depend on the menu mode. NonEvent gets separate Input A and
                // Input B items, and EventDestination gets the two toggle functions. Any other
                // mode gets no A/B items, even for path types that have both inputs.
                if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
                {
                    if (eventOrNotMenuMode == MenuListsManager.EventMenuType.NonEvent)
                    {
                        SoftKeyFunctionMenuItem inA = new SoftKeyFunctionMenuItem
                        (
                            "Input A",
                            "SourceAIn",
                            regularity,
                            rawIndex,
                            0,
                            AssignerFunctionLocation.Path,
                            true,
                            outline,
                            null,
                            null
                        );
                        pathSelector.AddChild(new FunctionMenuListNode(inA));

                        SoftKeyFunctionMenuItem inB = new SoftKeyFunctionMenuItem
                        (
                            "Input B",
                            "SourceBIn",
                            regularity,
                            rawIndex,
                            0,
                            AssignerFunctionLocation.Path,
                            true,
                            outline,
                            null,
                            null
                        );
                        pathSelector.AddChild(new FunctionMenuListNode(inB));
                    }
                    else if (eventOrNotMenuMode == MenuListsManager.EventMenuType.EventDestination)
                    {
                        SoftKeyFunctionMenuItem inAb = new SoftKeyFunctionMenuItem
                        (
                            "Input A/B",
                            "SourceInToggle",
                            regularity,
                            rawIndex,
                            0,
                            AssignerFunctionLocation.Path,
                            true,
                            outline,
                            null,
                            null
                        );
                        pathSelector.AddChild(new FunctionMenuListNode(inAb));

                        SoftKeyFunctionMenuItem inB = new SoftKeyFunctionMenuItem
                        (                        
                            "Input B",
                            "SourceBInToggle",
                            regularity,
                            rawIndex,
                            0,
                            AssignerFunctionLocation.Path,
                            true,
                            outline,
                            null,
                            null
                        );
                        pathSelector.AddChild(new FunctionMenuListNode(inB));
                    }
                }
                // A second insert is only checked inside the one-or-more case, so InsertB never
                // appears without Insert.
                if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
                {
                    SoftKeyFunctionMenuItem f0 = new SoftKeyFunctionMenuItem
                    (
                        "Insert",
                        "InsertInA",
                        regularity,
                        rawIndex,
                        0,
                        AssignerFunctionLocation.Path,
                        true,
                        outline,
                        null,
                        null
                    );
                    pathSelector.AddChild(new FunctionMenuListNode(f0));
                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        SoftKeyFunctionMenuItem n0 = new SoftKeyFunctionMenuItem
                        (
                            "InsertB",
                            "InsertInB",
                            regularity,
                            rawIndex,
                            0,
                            AssignerFunctionLocation.Path,
                            true,
                            outline,
                            null,
                            null
                        );
                        pathSelector.AddChild(new FunctionMenuListNode(n0));
                    }
                }
                // Output Mute is added only for path types that report a direct-out mute.
                if (PathRegularityConfig.HasDirectOutMute(regularity))
                {
                    SoftKeyFunctionMenuItem hardOutMut = new SoftKeyFunctionMenuItem
                    (
                        "Output Mute",
                        "OutputMute",
                        regularity,
                        rawIndex,
                        0,
                        AssignerFunctionLocation.Path,
                        true,
                        outline,
                        null,
                        null
                    );
                    pathSelector.AddChild(new FunctionMenuListNode(hardOutMut));
                }




                // A Routing node is created for every path but attached only if at least one route
                // group below adds a child.
                MenuListNode route = AttachStub("Routing");
                // Targets are the visible Outputs paths in display order. Each item's label comes
                // from the target's own label or display number, and its fifth argument is the
                // target's raw index.
                if (PathRegularityConfig.RoutesToMasters(regularity))
                {
                    Dictionary<int, int> subDisplayToRawMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Outputs);
                    IReadOnlyList<int> subVisibleIndex = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Outputs);
                    
                    MenuListNode outRouteNode = AttachStub("Master Route In");
                    foreach (int subVisibleDispNum in subVisibleIndex)
                    {
                        int subRawIndex = subDisplayToRawMap[subVisibleDispNum];
                        // A path is never offered as a route into itself. For example, if the
                        // source is the Outputs path with raw index 3, every visible output is
                        // listed except raw index 3.
                        if (AssignerRegularity.Outputs == regularity && subRawIndex == rawIndex)
                            continue;
                        SoftKeyFunctionMenuItem outRouteBus = new SoftKeyFunctionMenuItem
                        (
                            RebuildOutline(AssignerRegularity.Outputs, subRawIndex, subVisibleDispNum),
                            "PerMasterRouteIn",
                            regularity,
                            rawIndex,
                            subRawIndex,
                            AssignerFunctionLocation.Path,
                            true,
                            outline,
                            null,
                            null
                        );
                        outRouteNode.AddChild(new FunctionMenuListNode(outRouteBus));
                    }
                    // The group is attached only if it gained a child. With one visible output,
                    // and that output as the source, the group stays empty and is dropped.
                    if (outRouteNode.HasSubMenu)
                    {
                        route.AddChild(outRouteNode.FragmentNodeItems(subVisibleIndex, activeOutput));
                    }
                }

                // Same pattern as the master group, but the targets are FaderInput paths and the
                // self-skip applies when the source is itself a FaderInput path.
                if (PathRegularityConfig.RoutesToStems(regularity))
                {
                    Dictionary<int, int> subDisplayToRawMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.FaderInput);
                    IReadOnlyList<int> subVisibleIndex = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.FaderInput);
                    
                    MenuListNode routeNode = AttachStub("Stem Route In");
                    foreach (int subVisibleDispNum in subVisibleIndex)
                    {
                        int subRawIndex = subDisplayToRawMap[subVisibleDispNum];
                        if (AssignerRegularity.FaderInput == regularity && subRawIndex == rawIndex)
                            continue;
                        SoftKeyFunctionMenuItem routeBus = new SoftKeyFunctionMenuItem
                        (
                            RebuildOutline(AssignerRegularity.FaderInput, subRawIndex, subVisibleDispNum),
                            "PerStemRouteIn",
                            regularity,
                            rawIndex,
                            subRawIndex,
                            AssignerFunctionLocation.Path,
                            true,
                            outline,
                            null,
                            null
                        );
                        routeNode.AddChild(new FunctionMenuListNode(routeBus));
                    }
                    if (routeNode.HasSubMenu)
                    {
                        route.AddChild(routeNode.FragmentNodeItems(subVisibleIndex,
                                                                   activeOutput));
                    }
                }

                // Same pattern again, with Auxes paths as targets and the matching self-skip.
                if (PathRegularityConfig.RoutesToAuxes(regularity))
                {
                    Dictionary<int, int> subDisplayToRawMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Auxes);
                    IReadOnlyList<int> subVisibleIndex = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.Auxes);
                    
                    MenuListNode wetNode = AttachStub("Aux Route In");
                    foreach (int subVisibleDispNum in subVisibleIndex)
                    {
                        int subRawIndex = subDisplayToRawMap[subVisibleDispNum];
                        if (AssignerRegularity.Auxes == regularity && subRawIndex == rawIndex)
                            continue;
                        SoftKeyFunctionMenuItem wetBus = new SoftKeyFunctionMenuItem
                        (
                            RebuildOutline(AssignerRegularity.Auxes, subRawIndex, subVisibleDispNum),
                            "PerAuxRouteIn",
                            regularity,
                            rawIndex,
                            subRawIndex,
                            AssignerFunctionLocation.Path,
                            true,
                            outline,
                            null,
                            null
                        );
                        wetNode.AddChild(new FunctionMenuListNode(wetBus));
                    }
                    if (wetNode.HasSubMenu)
                    {
                        route.AddChild(wetNode.FragmentNodeItems(subVisibleIndex,
                                                                 activeOutput));
                    }
                }

                // Same pattern with MixMinus targets, but here the eighth argument joins the
                // source and target labels. For example, source "5" and target "2" give "5: 2",
                // where the other groups pass only the source label.
                if (PathRegularityConfig.RoutesToMixMinuses(regularity))
                {
                    Dictionary<int, int> subDisplayToRawMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MixMinus);
                    IReadOnlyList<int> subVisibleIndex = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MixMinus);
                    
                    MenuListNode mixMinusNode = AttachStub("Mix Minus Route In");
                    foreach (int subVisibleDispNum in subVisibleIndex)
                    {
                        int subRawIndex = subDisplayToRawMap[subVisibleDispNum];
                        if (AssignerRegularity.MixMinus == regularity && subRawIndex == rawIndex)
                            continue;
                        string subOutline = RebuildOutline(AssignerRegularity.MixMinus, subRawIndex, subVisibleDispNum);
                        SoftKeyFunctionMenuItem mixMinusBus = new SoftKeyFunctionMenuItem
                        (
                            subOutline,
                            "PerMixMinusRouteIn",
                            regularity,
                            rawIndex,
                            subRawIndex,
                            AssignerFunctionLocation.Path,
                            true,
                            outline + ": " + subOutline,
                            null,
                            null
                        );
                        mixMinusNode.AddChild(new FunctionMenuListNode(mixMinusBus));
                    }
                    if (mixMinusNode.HasSubMenu)
                    {
                        route.AddChild(mixMinusNode.FragmentNodeItems(subVisibleIndex, activeOutput));
                    }
                }

                // Same pattern with TrackBus targets and the matching self-skip.
                if (PathRegularityConfig.RoutesToTrackBusses(regularity))
                {
                    Dictionary<int, int> subDisplayToRawMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.TrackBus);
                    IReadOnlyList<int> subVisibleIndex = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.TrackBus);
                    
                    MenuListNode mixMinusNode = AttachStub("Track Route In");
                    foreach (int subVisibleDispNum in subVisibleIndex)
                    {
                        int subRawIndex = subDisplayToRawMap[subVisibleDispNum];
                        if (AssignerRegularity.TrackBus == regularity && subRawIndex == rawIndex)
                            continue;
                        SoftKeyFunctionMenuItem intoTrkBus = new SoftKeyFunctionMenuItem
                        (
                            RebuildOutline(AssignerRegularity.TrackBus, subRawIndex, subVisibleDispNum),
                            "PerTrackBusRouteIn",
                            regularity,
                            rawIndex,
                            subRawIndex,
                            AssignerFunctionLocation.Path,
                            true,
                            outline,
                            null,
                            null
                        );
                        mixMinusNode.AddChild(new FunctionMenuListNode(intoTrkBus));
                    }
                    if (mixMinusNode.HasSubMenu)
                    {
                        route.AddChild(mixMinusNode.FragmentNodeItems(subVisibleIndex, activeOutput));
                    }
                }
                // A path type with no routing capability, or whose route groups were all empty,
                // gets no Routing child.
                if (route.HasSubMenu)
                {
                    pathSelector.AddChild(route);
                }
                // Every visible path gets a node here, even when only Mute was added to it.
                binding.AddChild(pathSelector);
            }
            // The finished subtree passes through FragmentNodeItems together with the visible
            // display numbers, and the result replaces any earlier cache entry for this mode and
            // path type.
            lookup[regularity] = binding.FragmentNodeItems(atts, activeOutput);
        }
    }
}
