/*
 * Builds cached menu trees of per-path functions for the event source and destination settings.
 * The static constructor fixes the ordered list of path regularities once, from the Options flags.
 * SetFilterWords must run for an event menu type before PatchPlacementMenu is called for it: it
 * builds one node per regularity through CleanDirectory and stores it in captionPosition, and
 * PatchPlacementMenu then gathers the stored nodes that have children under a new "Path Functions"
 * root. Each regularity node holds one submenu per visible path, with function items and a
 * "Routing" submenu of target paths. Every such list is split through FragmentNodeItems with
 * variableHandle.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    /// <summary>
    /// Builds the per-path function menus for source/destination event settings
    /// </summary>
    internal sealed class PatchCabinetMenuList:PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Ordered regularity list, set only by the static constructor. Its order fixes both the
        /// build order in SetFilterWords and the child order in PatchPlacementMenu.
        /// </summary>
        private static readonly AssignerRegularity[] childLine;

        /// <summary>
        /// Cache keyed by event menu type and then by regularity. CleanDirectory fills it and
        /// PatchPlacementMenu reads it; building a regularity again overwrites its earlier entry.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>> captionPosition =
            new Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

        /// <summary>
        /// Passed as the second argument to every FragmentNodeItems call here, so changing it
        /// affects the regularity lists and all route lists alike.
        /// </summary>
        public const int variableHandle = 12;

        /// <summary>
        /// Runs once, before the type is first used, so the Options flags are read only at that
        /// moment; later changes to them are not reflected in childLine.
        /// </summary>
        static PatchCabinetMenuList()
        {
         
            // Without dry paths the base list has four entries; with them, each base regularity is
            // followed by its dry counterpart, giving eight.
            if (!Options.Options.HasDryPaths)
            {
                var items = new List<AssignerRegularity>
                {
                    AssignerRegularity.PerChan, AssignerRegularity.PerStem,
                    AssignerRegularity.PerAux,AssignerRegularity.PerMaster
                };
                childLine = items.ToArray();
            }
            else
            {
                var items = new List<AssignerRegularity>
                {
                    AssignerRegularity.PerChan,AssignerRegularity.PerDryChan,AssignerRegularity.PerStem,AssignerRegularity.PerDryStem,AssignerRegularity.PerAux,AssignerRegularity.PerDryAux,
                    AssignerRegularity.PerMaster,AssignerRegularity.PerDryMaster
                };
                childLine = items.ToArray();
            }

            // Optional regularities are appended after the base ones in a fixed order: matrix,
            // talkback, solo bus, track bus, mix minus. For example, with no dry paths but with
            // matrices and mix minuses, the result is PerChan, PerStem, PerAux, PerMaster,
            // PerMatrixChan, PerMixMinus.
            var list = new List<AssignerRegularity>(childLine);

            if (Options.Options.HasMatrices)
            {
                list.Add(AssignerRegularity.PerMatrixChan);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                list.Add(AssignerRegularity.PerTalkbackChan);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                list.Add(AssignerRegularity.PerSoloBus);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                list.Add(AssignerRegularity.PerTrackBus);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                list.Add(AssignerRegularity.PerMixMinus);
            }

            // Replaces the base array with the extended list, so childLine holds the final set
            // from here on.
            childLine = list.ToArray();

        }

        public void SetupMenu()
        {
            // Passes the same regularity list that the menus are built from, so labels are
            // monitored for exactly the path types that get menus.
            PathLabelsMonitor.MonitorRegularities(childLine);
        }


        /// <summary>
        /// Returns the monitored label for the path's regular number, or, when that is null, the
        /// display number as an invariant-culture string. Callers pass the regular number second
        /// and the display number third; for example, a path with regular number 5 shown as display
        /// number 3 that has no label gives "3".
        /// </summary>
        static string BuildRegistry(AssignerRegularity outputID, int firstLog, int timerHandle)
        {
            return PathLabelsMonitor.GetPathLabel(outputID, firstLog) ?? timerHandle.ToString(CultureInfo.InvariantCulture);
        }

        
        /// <summary>
        /// Create view
        /// </summary>
        /// <param name="outputID"></param>
        /// <returns></returns>
        public MenuListNode PatchPlacementMenu(MenuListsManager.EventMenuType outputID)
        {
            // A new root is made on each call, and the cached nodes themselves are attached to it;
            // none are built here.
            var result = IncreaseAssembly("Path Functions");

            // If SetFilterWords has not been called for this event type, the root is returned with
            // no children.
            if (captionPosition.TryGetValue(outputID, out var values))
            {
                // Walking childLine rather than the dictionary keeps the menu in the fixed
                // regularity order.
                foreach (var i in childLine)
                {
                    // A regularity whose node has no children, such as one with no visible paths,
                    // is left out of the menu.
                    if (values.TryGetValue(i, out var childItem) && childItem.ReadOnlyChildren.Count > 0)
                    {
                        result.AddChild(childItem);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Build the per-path menu entries for the given event menu type
        /// </summary>
        /// <param name="outputID"></param>
        public void SetFilterWords(MenuListsManager.EventMenuType outputID)
        {
            // Builds or rebuilds the node for every regularity in childLine for this event type.
            foreach (var i in childLine)
            {
                this.CleanDirectory(outputID, i);
            }
        }

        void CleanDirectory(MenuListsManager.EventMenuType outputID,AssignerRegularity firstLog)
        {
            // Regularities not in childLine are ignored, so no node is ever stored for them.
            if (childLine.Contains(firstLog))
            {

                // The inner dictionary is created the first time an event type is built.
                if (!captionPosition.TryGetValue(outputID, out var listLimits))
                {
                    listLimits = new Dictionary<AssignerRegularity, MenuListNode>();

                    captionPosition[outputID] = listLimits;
                }

                var tagText = IncreaseAssembly(firstLog.LongLabel());

                // Indexed by display number and yielding the regular number, which every function
                // item uses to address the path.
                var displayNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(firstLog);

                // Only visible display numbers are iterated, so hidden paths get no submenu.
                var inhibitions = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(firstLog);
                var count = inhibitions.Count;

                for (int i = 1; i <= count; i++)
                {
                    // Display numbers are taken in visible order, so the i-th submenu follows the
                    // i-th visible entry; hidden paths get no submenu.
                    var insertHeight = inhibitions[i - 1];
                    // The regular number identifies the path in every item below; the display
                    // number is used only as the fallback label.
                    var lminimumChildWidth = displayNumbers[insertHeight];

                    // This label becomes both the submenu caption and the final argument of every
                    // item in it, except the mix minus items, which extend it.
                    var p = BuildRegistry(firstLog, lminimumChildWidth, insertHeight);


                    var setting = IncreaseAssembly(p);

                    // Mute is added without any condition, so every path submenu has at least one
                    // child and is always attached at the end of the loop body.
                    var childItem=new SoftKeyFunctionMenuItem("Mute", "FaderMute",
                        firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer, true, p);
                    setting.AddChild(new FunctionMenuListNode(childItem));

                    // Tone, Ident and Talkback are added together or not at all.
                    if (PathRegularityConfig.HasToneIdTbInject(firstLog))
                    {
                        childItem = new SoftKeyFunctionMenuItem("Tone",
                            "Tone", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer, true, p);
                        setting.AddChild(new FunctionMenuListNode(childItem));

                        childItem = new SoftKeyFunctionMenuItem("Ident",
                            "Ident", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer, true, p);
                        setting.AddChild(new FunctionMenuListNode(childItem));

                        childItem = new SoftKeyFunctionMenuItem("Talkback",
                            "Talkback", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer, true, p);
                        setting.AddChild(new FunctionMenuListNode(childItem));
                    }

                    // The A/B items depend on the event type: a source gets "SourceAIn" and
                    // "SourceBIn", a destination gets "SourceInToggle" and "SourceBInToggle", and
                    // any other event type gets neither.
                    if (PathRegularityConfig.HasIntercancellingABInputs(firstLog))
                    {
                        if (outputID == MenuListsManager.EventMenuType.EventSource)
                        {
                            childItem = new SoftKeyFunctionMenuItem("Input A",
                                "SourceAIn", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer,
                                true, p);
                            setting.AddChild(new FunctionMenuListNode(childItem));

                            childItem = new SoftKeyFunctionMenuItem("Input B",
                                "SourceBIn", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer,
                                true, p);
                            setting.AddChild(new FunctionMenuListNode(childItem));
                        }
                        else if (outputID == MenuListsManager.EventMenuType.EventDestination)
                        {
                            childItem = new SoftKeyFunctionMenuItem("Input A/B",
                                "SourceInToggle", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer,
                                true, p);
                            setting.AddChild(new FunctionMenuListNode(childItem));

                            childItem = new SoftKeyFunctionMenuItem("Input B",
                                "SourceBInToggle", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer,
                                true, p);
                            setting.AddChild(new FunctionMenuListNode(childItem));
                        }
                    }

                    // The second insert is checked only inside this block, so a path reporting two
                    // inserts but not one or more gets no insert items.
                    if (PathRegularityConfig.HasOneOrMoreInserts(firstLog))
                    {
                        childItem = new SoftKeyFunctionMenuItem("Insert",
                            "InsertInA", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer, true, p);
                        setting.AddChild(new FunctionMenuListNode(childItem));

                        if (PathRegularityConfig.HasTwoInserts(firstLog))
                        {
                            childItem = new SoftKeyFunctionMenuItem("InsertB",
                                "InsertInB", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer, true, p);
                            setting.AddChild(new FunctionMenuListNode(childItem));
                        }
                    }

                    if (PathRegularityConfig.HasDirectOutMute(firstLog))
                    {
                        childItem = new SoftKeyFunctionMenuItem("Output Mute",
                            "OutputMute", firstLog, lminimumChildWidth, index:0, AssignerFunctionLocation.AudioServer,
                            true, p);
                        setting.AddChild(new FunctionMenuListNode(childItem));
                    }


                    // A routing node is made for each path but is attached only if at least one
                    // route list was added to it.
                    var routing = IncreaseAssembly("Routing");

                    // Lists every visible master as a route target. The stem, aux, mix minus and
                    // track bus blocks below follow the same pattern with their own regularity and
                    // function name.
                    if (PathRegularityConfig.RoutesToMasters(firstLog))
                    {
                        var mstrItem = IncreaseAssembly("Master Route In");

                        var mstrNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.PerMaster);
                        var mstrInhibitions = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.PerMaster);

                        foreach (var i1 in mstrInhibitions)
                        {
                            var minimumChildDisplayWidth = mstrNumbers[i1];

                            // When the path being built is itself a master, its own entry is
                            // skipped; for example, while building master regular number 2, target
                            // master 2 is left out.
                            if (AssignerRegularity.PerMaster == firstLog)
                            {
                                if (minimumChildDisplayWidth == lminimumChildWidth)
                                {
                                    continue;
                                }
                            }

                            // The item carries the source path's regularity and regular number,
                            // with the target's regular number in the index position, where the
                            // function items above pass 0.
                            childItem = new SoftKeyFunctionMenuItem(BuildRegistry(AssignerRegularity.PerMaster, minimumChildDisplayWidth, i1), "PerMasterRouteIn", firstLog, lminimumChildWidth,
                                minimumChildDisplayWidth, AssignerFunctionLocation.AudioServer, true, p);
                            mstrItem.AddChild(new FunctionMenuListNode(childItem));

                        }

                        // The route list is split by the visible target display numbers and added
                        // only when it has items, which can be empty, for example when the only
                        // visible master is the path itself.
                        if (mstrItem.HasSubMenu)
                        {
                            routing.AddChild(mstrItem.FragmentNodeItems(mstrInhibitions, variableHandle));
                        }
                    }


                    if (PathRegularityConfig.RoutesToStems(firstLog))
                    {
                        var mstrItem = IncreaseAssembly("Stem Route In");

                        var mstrNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.PerStem);
                        var mstrInhibitions = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.PerStem);

                        foreach (var i1 in mstrInhibitions)
                        {
                            var minimumChildDisplayWidth = mstrNumbers[i1];

                            if (AssignerRegularity.PerStem == firstLog)
                            {
                                if (minimumChildDisplayWidth == lminimumChildWidth)
                                {
                                    continue;
                                }
                            }

                            childItem = new SoftKeyFunctionMenuItem(BuildRegistry(AssignerRegularity.PerStem, minimumChildDisplayWidth, i1), "PerStemRouteIn", firstLog, lminimumChildWidth,
                                minimumChildDisplayWidth, AssignerFunctionLocation.AudioServer, true, p);
                            mstrItem.AddChild(new FunctionMenuListNode(childItem));

                        }

                        if (mstrItem.HasSubMenu)
                        {
                            routing.AddChild(mstrItem.FragmentNodeItems(mstrInhibitions, variableHandle));
                        }
                    }


                    if (PathRegularityConfig.RoutesToAuxes(firstLog))
                    {
                        var mstrItem = IncreaseAssembly("Aux Route In");

                        var mstrNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.PerAux);
                        var mstrInhibitions = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.PerAux);

                        foreach (var i1 in mstrInhibitions)
                        {
                            var minimumChildDisplayWidth = mstrNumbers[i1];

                            if (AssignerRegularity.PerAux == firstLog)
                            {
                                if (minimumChildDisplayWidth == lminimumChildWidth)
                                {
                                    continue;
                                }
                            }

                            childItem = new SoftKeyFunctionMenuItem(BuildRegistry(AssignerRegularity.PerAux, minimumChildDisplayWidth, i1), "PerAuxRouteIn", firstLog, lminimumChildWidth,
                                minimumChildDisplayWidth, AssignerFunctionLocation.AudioServer, true, p);
                            mstrItem.AddChild(new FunctionMenuListNode(childItem));

                        }

                        if (mstrItem.HasSubMenu)
                        {
                            routing.AddChild(mstrItem.FragmentNodeItems(mstrInhibitions, variableHandle));
                        }
                    }

                    if (PathRegularityConfig.RoutesToMixMinuses(firstLog))
                    {
                        var mstrItem = IncreaseAssembly("Mix Minus Route In");

                        var mstrNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.PerMixMinus);
                        var mstrInhibitions = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.PerMixMinus);

                        foreach (var i1 in mstrInhibitions)
                        {
                            var minimumChildDisplayWidth = mstrNumbers[i1];

                            if (AssignerRegularity.PerMixMinus == firstLog)
                            {
                                if (minimumChildDisplayWidth == lminimumChildWidth)
                                {
                                    continue;
                                }
                            }

                            // Unlike the other route lists, the mix minus label is also reused to
                            // build the item's final argument.
                            string arg1 = BuildRegistry(AssignerRegularity.PerMixMinus, minimumChildDisplayWidth, i1);
                            // The final argument joins both labels, so a path labelled "4" routing
                            // to a mix minus labelled "2" gives "4: 2".
                            childItem = new SoftKeyFunctionMenuItem(arg1, "PerMixMinusRouteIn", firstLog, lminimumChildWidth,
                                minimumChildDisplayWidth, AssignerFunctionLocation.AudioServer, true, $"{p}: {arg1}");

                          
                            mstrItem.AddChild(new FunctionMenuListNode(childItem));
                            
                        }

                        if (mstrItem.HasSubMenu)
                        {
                            routing.AddChild(mstrItem.FragmentNodeItems(mstrInhibitions, variableHandle));
                        }
                    }

                    if (PathRegularityConfig.RoutesToTrackBusses(firstLog))
                    {
                        var mstrItem = IncreaseAssembly("Track Route In");

                        var mstrNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.PerTrackBus);
                        var mstrInhibitions = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.PerTrackBus);

                        foreach (var i1 in mstrInhibitions)
                        {
                            var minimumChildDisplayWidth = mstrNumbers[i1];

                            if (AssignerRegularity.PerTrackBus == firstLog)
                            {
                                if (minimumChildDisplayWidth == lminimumChildWidth)
                                {
                                    continue;
                                }
                            }

                            childItem = new SoftKeyFunctionMenuItem(BuildRegistry(AssignerRegularity.PerTrackBus, minimumChildDisplayWidth, i1), "PerTrackBusRouteIn", firstLog, lminimumChildWidth,
                                minimumChildDisplayWidth, AssignerFunctionLocation.AudioServer, true, p);
                            mstrItem.AddChild(new FunctionMenuListNode(childItem));

                        }

                        if (mstrItem.HasSubMenu)
                        {
                            routing.AddChild(mstrItem.FragmentNodeItems(mstrInhibitions, variableHandle));
                        }
                    }

                    // Routing appears only when at least one target list had entries.
                    if (routing.HasSubMenu)
                    {
                        setting.AddChild(routing);
                    }

                    // Each path submenu is appended in visible order, so the i-th child matches
                    // the i-th visible display number passed to FragmentNodeItems below.
                    tagText.AddChild(setting);
                }

                // The finished node is split by this regularity's visible display numbers and
                // stored, replacing any earlier node for this event type and regularity.
                listLimits[firstLog] = tagText.FragmentNodeItems(inhibitions, variableHandle);
            }
        }
    }
}
