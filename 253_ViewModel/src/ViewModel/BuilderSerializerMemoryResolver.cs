/*
 * Builds and caches, per event menu type, a tree of soft-key function menus for each enabled path
 * regularity. The static constructor fixes which regularities are enabled, and their order, once
 * from option flags. CleanComponent builds one menu per regularity for an event type and stores it
 * in menusByEventType. FreeQueue later puts the stored, non-empty menus for that type under a
 * fresh "Path Functions" root, so CleanComponent must run first for that event type or the root
 * comes back with no children. DisconnectTextFile hands the same regularity list to
 * PathLabelsMonitor, whose labels name the paths.
 */
#region using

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

#endregion

namespace ViewModel
{

    /// <summary>
    /// Builds the per-path function menus, grouped by path regularity.
    /// </summary>
    internal sealed class BuilderSerializerMemoryResolver : MenuItemAttributeMemoryResolver
    {
        /// <summary>
        /// Passed to FragmentNodeItems for every regularity menu and every route-in submenu, so
        /// changing it affects all of them at once.
        /// </summary>
        public const int childSession = 12;
        /// <summary>
        /// Set once per process by the static constructor. Its order is the order in which
        /// regularity menus appear in FreeQueue's result, and only regularities in it are ever
        /// built.
        /// </summary>
        private static readonly AssignerRegularity[] menuRegularities;

        static BuilderSerializerMemoryResolver()
        {
            List<AssignerRegularity> reg;
            // With dry paths, each of the four core regularities is followed by its dry
            // counterpart, giving eight entries instead of four.
            if (!Options.Options.HasDryPaths)
            {
                reg = new List<AssignerRegularity>
                {
                    AssignerRegularity.Channel,
                    AssignerRegularity.Stem,
                    AssignerRegularity.Aux,
                    AssignerRegularity.Master
                };
            }
            else
            {
                reg = new List<AssignerRegularity>
                    {
                        AssignerRegularity.Channel,
                        AssignerRegularity.DryChannel,
                        AssignerRegularity.Stem,
                        AssignerRegularity.DryStem,
                        AssignerRegularity.Aux,
                        AssignerRegularity.DryAux,
                        AssignerRegularity.Master,
                        AssignerRegularity.DryMaster
                    };
            }
            var regularities = reg;

            // Optional regularities are appended after the core ones in this fixed order, and each
            // flag adds at most one entry, so with dry paths and every option on the array holds
            // 13 entries.
            if (Options.Options.HasMatrices)
            {
                regularities.Add(AssignerRegularity.Matrix);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                regularities.Add(AssignerRegularity.Talkback);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                regularities.Add(AssignerRegularity.Solo);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                regularities.Add(AssignerRegularity.TrackBus);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                regularities.Add(AssignerRegularity.MixMinus);
            }
            menuRegularities = regularities.ToArray();
        }

        /// <summary>
        /// Keyed first by event menu type, then by regularity; CleanComponent creates or overwrites
        /// the entries and FreeQueue only reads them.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>
            menusByEventType = new Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

        public BuilderSerializerMemoryResolver()
        {
        }

        /// <summary>
        /// Passes the enabled regularities to PathLabelsMonitor, the same monitor GetPathLabel asks
        /// for custom path labels.
        /// </summary>
        public void DisconnectTextFile()
        {
            PathLabelsMonitor.MonitorRegularities(menuRegularities);
        }

        /// <summary>
        /// Asks the monitor for a label by internal path number and, when it returns null, falls
        /// back to the display number, not the path number. For example, path 7 shown at display
        /// position 3 with no label becomes "3", formatted with the invariant culture so the digits
        /// do not depend on the user's locale.
        /// </summary>
        private static string GetPathLabel(AssignerRegularity regularity, int pathNumber, int displayNumber)
        {
            return PathLabelsMonitor.GetPathLabel(regularity, pathNumber) ??
                   displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a new root on each call, holding the cached regularity menus for the given event
        /// type in menuRegularities order. Cached menus with no children are left out, and an event
        /// type that was never built yields a root with no children.
        /// </summary>
        public MenuListNode FreeQueue(MenuListsManager.EventMenuType previousKeywords)
        {
            var pathFunctionsMenu = DisposeBitmap("Path Functions");
            Dictionary<AssignerRegularity, MenuListNode> regularityMenus;
            if (menusByEventType.TryGetValue(previousKeywords, out regularityMenus))
            {
                foreach (var regularity in menuRegularities)
                {
                    MenuListNode regularityMenu;
                    if (regularityMenus.TryGetValue(regularity, out regularityMenu) &&
                        regularityMenu.ReadOnlyChildren.Count > 0)
                    {
                        pathFunctionsMenu.AddChild(regularityMenu);
                    }
                }
            }
            return pathFunctionsMenu;
        }

        /// <summary>
        /// Rebuilds the menu of every enabled regularity for this event type, replacing earlier
        /// cache entries so the next FreeQueue uses the new menus.
        /// </summary>
        public void CleanComponent(MenuListsManager.EventMenuType previousKeywords)
        {
            foreach (var regularity in menuRegularities)
            {
                BuildRegularityMenu(previousKeywords, regularity);
            }
        }

        /// <summary>
        /// Builds one regularity's menu: one submenu per visible path, each holding the function
        /// items that PathRegularityConfig allows for that regularity, plus a Routing submenu of
        /// route-in targets.
        /// </summary>
        private void BuildRegularityMenu(MenuListsManager.EventMenuType eventMenuType,
            AssignerRegularity regularity)
        {
            // Regularities that the options did not enable are ignored, and no cache entry is
            // created for them.
            if (!menuRegularities.Contains(regularity))
            {
                return;
            }

            Dictionary<AssignerRegularity, MenuListNode> regularityMenus;
            // Creates the inner dictionary the first time this event type is built.
            if (!menusByEventType.TryGetValue(eventMenuType, out regularityMenus))
            {
                regularityMenus = new Dictionary<AssignerRegularity, MenuListNode>();
                menusByEventType[eventMenuType] = regularityMenus;
            }


            var regularityMenu = DisposeBitmap(regularity.LongLabel());
            // The map turns a display number into the internal path number. Items carry the path
            // number, while labels fall back to the display number.
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            var pathCount = visibleDisplayNumbers.Count;
            for (var index = 1; index <= pathCount; index++)
            {
                // Display numbers come from the visible list, in display order, and so does the
                // loop bound; hidden paths get no entry.
                var displayNumber = visibleDisplayNumbers[index - 1];
                var pathNumber = displayToRegular[displayNumber];

                var pathLabel = GetPathLabel(regularity, pathNumber, displayNumber);
                var pathMenu = DisposeBitmap(pathLabel);

                // Every path gets Mute, whatever its regularity or event type. Non-route items
                // pass 0 in the fifth argument, where route items pass the target's path number.
                var muteItem = new SoftKeyFunctionMenuItem("Mute", "FaderMute", regularity, pathNumber, 0,
                    AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                pathMenu.AddChild(new FunctionMenuListNode(muteItem));

                // Tone, Ident and Talkback are added together or not at all.
                if (PathRegularityConfig.HasToneIdTbInject(regularity))
                {
                    var toneItem = new SoftKeyFunctionMenuItem("Tone", "Tone", regularity, pathNumber, 0,
                        AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                    pathMenu.AddChild(new FunctionMenuListNode(toneItem));

                    var identItem = new SoftKeyFunctionMenuItem("Ident", "Ident", regularity, pathNumber, 0,
                        AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                    pathMenu.AddChild(new FunctionMenuListNode(identItem));

                    var talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "Talkback", regularity, pathNumber, 0,
                        AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                    pathMenu.AddChild(new FunctionMenuListNode(talkbackItem));
                }

                if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
                {
                    // Main event menus get separate Input A and Input B items, and destination
                    // menus get toggle items instead. Any other event type gets no input items,
                    // even when the regularity has A/B inputs.
                    if (eventMenuType == MenuListsManager.EventMenuType.EventMain)
                    {
                        var inputAItem = new SoftKeyFunctionMenuItem("Input A", "SourceAIn", regularity,
                            pathNumber, 0, AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                        pathMenu.AddChild(new FunctionMenuListNode(inputAItem));
                        var inputBItem = new SoftKeyFunctionMenuItem("Input B", "SourceBIn", regularity,
                            pathNumber, 0, AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                        pathMenu.AddChild(new FunctionMenuListNode(inputBItem));
                    }
                    else
                    {
                        if (eventMenuType == MenuListsManager.EventMenuType.EventDestination)
                        {
                            var inputToggleItem = new SoftKeyFunctionMenuItem("Input A/B", "SourceInToggle", regularity,
                                pathNumber, 0, AssignerFunctionLocation.MainPathMenu,
                                true, pathLabel);
                            pathMenu.AddChild(new FunctionMenuListNode(inputToggleItem));
                            var inputBToggleItem = new SoftKeyFunctionMenuItem("Input B", "SourceBInToggle", regularity,
                                pathNumber, 0, AssignerFunctionLocation.MainPathMenu,
                                true, pathLabel);
                            pathMenu.AddChild(new FunctionMenuListNode(inputBToggleItem));
                        }
                    }
                }

                if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
                {
                    var insertItem = new SoftKeyFunctionMenuItem("Insert", "InsertInA",
                        regularity, pathNumber, 0, AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                    pathMenu.AddChild(new FunctionMenuListNode(insertItem));
                    // InsertB can appear only together with Insert, because HasTwoInserts is
                    // checked inside the one-or-more test.
                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        var insertBItem = new SoftKeyFunctionMenuItem("InsertB", "InsertInB", regularity,
                            pathNumber, 0, AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                        pathMenu.AddChild(new FunctionMenuListNode(insertBItem));
                    }
                }

                if (PathRegularityConfig.HasDirectOutMute(regularity))
                {
                    var outputMuteItem = new SoftKeyFunctionMenuItem("Output Mute", "OutputMute", regularity,
                        pathNumber, 0, AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                    pathMenu.AddChild(new FunctionMenuListNode(outputMuteItem));
                }


                // Built for every path, but added to the path menu only if at least one route-in
                // submenu ends up in it.
                var routingMenu = DisposeBitmap("Routing");

                // Each route-in block lists the visible paths of the target regularity in display
                // order. When the path being built belongs to that same regularity it skips
                // itself, so master path 2's Master Route In lists every visible master except 2.
                if (PathRegularityConfig.RoutesToMasters(regularity))
                {
                    #region Routes to Masters

                    var masterMenu = DisposeBitmap("Master Route In");
                    var masterDisplayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Master);
                    foreach (var masterDisplayNumber in PathNumMapViewer.TheViewer
                        .GetVisibleDisplayNumbers(AssignerRegularity.Master))
                    {
                        var masterPathNumber = masterDisplayToRegular[masterDisplayNumber];
                        if (AssignerRegularity.Master != regularity || masterPathNumber != pathNumber)
                        {
                            // The item's own label names the target master, while the last
                            // argument still carries the source path's label. The third numeric
                            // argument is the target's internal path number.
                            var masterItem = new SoftKeyFunctionMenuItem(
                            GetPathLabel(AssignerRegularity.Master, masterPathNumber, masterDisplayNumber),
                            "PerMasterRouteIn",
                            regularity, pathNumber, masterPathNumber,
                            AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                            masterMenu.AddChild(new FunctionMenuListNode(masterItem));
                        }
                    }

                    // If the target list is empty, for example when no masters are visible or the
                    // only visible one is this path, nothing is added to Routing.
                    if (masterMenu.HasSubMenu)
                    {
                        // The node returned by FragmentNodeItems, not masterMenu itself, is what
                        // goes under Routing.
                        routingMenu.AddChild(masterMenu.FragmentNodeItems(childSession));
                    }

                    #endregion
                }

                // Same pattern as the master block, over visible stems, with the PerStemRouteIn
                // function.
                if (PathRegularityConfig.RoutesToStems(regularity))
                {
                    #region Routes to Stems

                    var stemMenu = DisposeBitmap("Stem Route In");
                    var stemDisplayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Stem);
                    foreach (var stemDisplayNumber in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                        AssignerRegularity.Stem))
                    {
                        var stemPathNumber = stemDisplayToRegular[stemDisplayNumber];
                        if (AssignerRegularity.Stem != regularity || stemPathNumber != pathNumber)
                        {
                            var stemItem = new SoftKeyFunctionMenuItem(
                            GetPathLabel(AssignerRegularity.Stem, stemPathNumber, stemDisplayNumber), "PerStemRouteIn",
                            regularity, pathNumber, stemPathNumber, AssignerFunctionLocation.MainPathMenu, true, pathLabel);
                            stemMenu.AddChild(new FunctionMenuListNode(stemItem));
                        }
                    }

                    if (stemMenu.HasSubMenu)
                    {
                        routingMenu.AddChild(stemMenu.FragmentNodeItems(childSession));
                    }

                    #endregion
                }

                // Same pattern, over visible auxes, with the PerAuxRouteIn function.
                if (PathRegularityConfig.RoutesToAuxes(regularity))
                {
                    #region Routes to Auxes
                    var auxMenu = DisposeBitmap("Aux Route In");
                    var auxDisplayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Aux);
                    foreach (var auxDisplayNumber in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                        AssignerRegularity.Aux))
                    {
                        var auxPathNumber = auxDisplayToRegular[auxDisplayNumber];
                        if (AssignerRegularity.Aux != regularity || auxPathNumber != pathNumber)
                        {
                            var auxItem = new SoftKeyFunctionMenuItem(
                            GetPathLabel(AssignerRegularity.Aux, auxPathNumber, auxDisplayNumber), "PerAuxRouteIn",
                            regularity, pathNumber, auxPathNumber, AssignerFunctionLocation.MainPathMenu, true,
                            pathLabel);
                            auxMenu.AddChild(new FunctionMenuListNode(auxItem));
                        }
                    }

                    if (auxMenu.HasSubMenu)
                    {
                        routingMenu.AddChild(auxMenu.FragmentNodeItems(childSession));
                    }

                    #endregion
                }

                // Same pattern over visible mix minuses, except for the last argument of each
                // item.
                if (PathRegularityConfig.RoutesToMixMinuses(regularity))
                {
                    #region Routes to Mix Minuses

                    var mixMinusMenu = DisposeBitmap("Mix Minus Route In");
                    var mixMinusDisplayToRegular =
                        PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MixMinus);
                    foreach (var mixMinusDisplayNumber in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                        AssignerRegularity.MixMinus))
                    {
                        var mixMinusPathNumber = mixMinusDisplayToRegular[mixMinusDisplayNumber];
                        if (AssignerRegularity.MixMinus != regularity || mixMinusPathNumber != pathNumber)
                        {
                            var mixMinusLabel = GetPathLabel(AssignerRegularity.MixMinus, mixMinusPathNumber, mixMinusDisplayNumber);
                            // Unlike the other route blocks, the last argument joins the source
                            // and target labels. A path labelled "5" routed to a mix minus
                            // labelled "2" gets "5: 2".
                            var mixMinusItem = new SoftKeyFunctionMenuItem(
                            mixMinusLabel, "PerMixMinusRouteIn",
                            regularity, pathNumber, mixMinusPathNumber, AssignerFunctionLocation.MainPathMenu, true,
                            pathLabel + ": " + mixMinusLabel);
                            mixMinusMenu.AddChild(new FunctionMenuListNode(mixMinusItem));
                        }
                    }

                    if (mixMinusMenu.HasSubMenu)
                    {
                        routingMenu.AddChild(mixMinusMenu.FragmentNodeItems(childSession));
                    }

                    #endregion
                }

                // Same pattern as the master block, over visible track busses, with the
                // PerTrackBusRouteIn function.
                if (PathRegularityConfig.RoutesToTrackBusses(regularity))
                {
                    #region Routes to Track Busses

                    var trackMenu = DisposeBitmap("Track Route In");
                    var trackDisplayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.TrackBus);
                    foreach (var trackDisplayNumber in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                        AssignerRegularity.TrackBus))
                    {
                        var trackPathNumber = trackDisplayToRegular[trackDisplayNumber];
                        if (AssignerRegularity.TrackBus != regularity || trackPathNumber != pathNumber)
                        {
                            var trackItem = new SoftKeyFunctionMenuItem(
                            GetPathLabel(AssignerRegularity.TrackBus, trackPathNumber, trackDisplayNumber), "PerTrackBusRouteIn",
                            regularity, pathNumber, trackPathNumber, AssignerFunctionLocation.MainPathMenu, true,
                            pathLabel);
                            trackMenu.AddChild(new FunctionMenuListNode(trackItem));
                        }
                    }

                    if (trackMenu.HasSubMenu)
                    {
                        routingMenu.AddChild(trackMenu.FragmentNodeItems(childSession));
                    }

                    #endregion
                }

                if (routingMenu.HasSubMenu)
                {
                    pathMenu.AddChild(routingMenu);
                }

                // Every visible path is added, even one that holds only Mute.
                regularityMenu.AddChild(pathMenu);
            }

            // Stores the FragmentNodeItems result of the whole regularity menu, which FreeQueue
            // later adds under its root. This overwrites any earlier build for the same event type
            // and regularity.
            regularityMenus[regularity] = regularityMenu.FragmentNodeItems(childSession);
        }
    }
}
