/*
 * Builds and caches per-path function menus for each selectable path kind, grouped by event menu
 * type. The static constructor fixes the set and order of path kinds once, from the Options flags.
 * RebuildMemory must run for an EventMenuType before SelectXmlFile can return anything for it.
 * RebuildMemory builds one tree per kind and stores it in namesToken. SelectXmlFile later copies
 * the non-empty cached trees into a fresh "Path Functions" root, in the order of currentUserData.
 * TestOptions hands the same kind set to PathLabelsMonitor, which supplies the path labels used
 * when the trees are built.
 */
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
using PathLabelsMonitor = PRIRORA.DisplayUtils.PathLabelsMonitor;

namespace ViewModel
{
    /// <summary>
    /// Provides activity-filtered MenuListNodes containing functions for client endpoints (Fader, Monitor, and Line).
    /// </summary>
    internal sealed class GroupTreeActivityService : DriveActivityService
    {
        /// <summary>
        /// Cast to AssignerRegularity, this is one of the routing target kinds. It is also the
        /// argument passed to every FragmentNodeItems call in this class.
        /// </summary>
        public const int managerList = 12;
        /// <summary>
        /// The path kinds this service handles, filled once by the static constructor. Its order is
        /// the order of the branches under the root built by SelectXmlFile. It also acts as the
        /// filter that IncreaseQueue checks before building anything.
        /// </summary>
        private static readonly AssignerRegularity[] currentUserData;
        /// <summary>
        /// Cache of built path trees, keyed first by event menu type and then by path kind. Each
        /// inner dictionary is created the first time its event type is rebuilt. A later rebuild of
        /// the same type and kind overwrites that entry.
        /// </summary>
        private readonly Dictionary<EventMenuType, Dictionary<AssignerRegularity, MenuListNode>> namesToken =
            new Dictionary<EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

        /// <summary>
        /// Runs once per type, so the Options flags are read only at type initialisation. Flags
        /// that change later do not alter currentUserData.
        /// </summary>
        static GroupTreeActivityService()
        {
            List<AssignerRegularity> availableOptions;
            if (!Options.Options.HasDryPaths)
            {
                // Without dry paths only the four base kinds are offered.
                availableOptions = new List<AssignerRegularity>
                {
                    AssignerRegularity.AuxCues,
                    AssignerRegularity.Stems,
                    AssignerRegularity.Auxes,
                    AssignerRegularity.Mixes
                };
            }
            else
            {
                // With dry paths the list grows to eight kinds. Each base kind is followed by its
                // dry-path counterpart, except that the talkback dry paths come second and the
                // external-input dry paths come last.
                availableOptions = new List<AssignerRegularity>
                {
                    AssignerRegularity.AuxCues,
                    AssignerRegularity.TalkbackDryPaths,
                    AssignerRegularity.Stems,
                    AssignerRegularity.StemDryPaths,
                    AssignerRegularity.Auxes,
                    AssignerRegularity.AuxDryPaths,
                    AssignerRegularity.Mixes,
                    AssignerRegularity.ExternalInputDryPaths
                };
            }

            // res points to the same list as availableOptions, so the additions below append to
            // it. The optional kinds therefore always follow the base kinds, in the order
            // Matrices, Talkbacks, Solos, TrackBusses, MixMinuses, skipping any whose flag is off.
            List<AssignerRegularity> res = availableOptions;
            if (Options.Options.HasMatrices)
            {
                res.Add(AssignerRegularity.Matrices);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                res.Add(AssignerRegularity.Talkbacks);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                res.Add(AssignerRegularity.Solos);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                res.Add(AssignerRegularity.TrackBusses);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                res.Add(AssignerRegularity.MixMinuses);
            }

            // The array snapshot is what every other member reads.
            currentUserData = res.ToArray();
        }

        public GroupTreeActivityService()
        {
        }

        public void TestOptions()
        {
            // Hands PathLabelsMonitor the whole configured kind set at once. The label lookups in
            // ProcessClient query path kinds from this set and the routing target kinds.
            PathLabelsMonitor.MonitorRegularities(currentUserData);
        }

        /// <summary>
        /// The label comes from PathLabelsMonitor, keyed by kind and internal instance. When that
        /// returns null, the visible display number is formatted with the invariant culture
        /// instead. Example: an unnamed path with internal instance 7 shown as display number 4 is
        /// labelled "4".
        /// </summary>
        private static string ProcessClient(AssignerRegularity categoryHeader, int containerInstance, int logCount)
        {
            // First try looking it up by regular value
            return PathLabelsMonitor.GetPathLabel(categoryHeader, containerInstance) ??
                   logCount.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A new root is created on every call. If RebuildMemory has never run for this event type,
        /// the root comes back with no children. A kind is included only if it has a cached node
        /// with at least one child.
        /// </summary>
        public MenuListNode SelectXmlFile(EventMenuType categoryHeader)
        {
            MenuListNode endRoot = FormatToolbox("Path Functions");
            if (namesToken.TryGetValue(categoryHeader, out Dictionary<AssignerRegularity, MenuListNode> quaternaryDict))
            {
                foreach (AssignerRegularity option in currentUserData)
                {
                    if (quaternaryDict.TryGetValue(option, out MenuListNode opt) && opt.ReadOnlyChildren.Count > 0)
                    {
                        endRoot.AddChild(opt);
                    }
                }
            }

            return endRoot;
        }

        /// <summary>
        /// Rebuilds every configured kind for the given event type and replaces any trees cached
        /// earlier for it. SelectXmlFile only sees the new trees after this returns.
        /// </summary>
        public void RebuildMemory(EventMenuType categoryHeader)
        {
            foreach (AssignerRegularity val in currentUserData)
            {
                IncreaseQueue(categoryHeader, val);
            }
        }

        /// <summary>
        /// Builds the tree for one path kind: one node per visible path, holding that path's
        /// functions and its routing submenus. The finished tree is stored in namesToken under the
        /// event type and kind. Kinds outside currentUserData are ignored, so nothing is cached for
        /// them.
        /// </summary>
        private void IncreaseQueue(EventMenuType categoryHeader, AssignerRegularity containerInstance)
        {
            if (!currentUserData.Contains(containerInstance))
            {
                return;
            }

            // Creates the inner dictionary for an event type the first time that type is rebuilt.
            if (!namesToken.TryGetValue(categoryHeader,
                out Dictionary<AssignerRegularity, MenuListNode> pathRegularDict))
            {
                pathRegularDict = new Dictionary<AssignerRegularity, MenuListNode>();
                namesToken[categoryHeader] = pathRegularDict;
            }


            MenuListNode thePath = FormatToolbox(containerInstance.LongLabel());
            // Maps display number to internal instance; the loop reads the visible display numbers
            // by position, so hidden paths get no entry.
            Dictionary<int, int> regularToDisplay = PathNumMapViewer.TheViewer.GetDisplayToRegular(containerInstance);
            IReadOnlyList<int> displayValues = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(containerInstance);
            // The loop is 1-based, so displayValues is read at i - 1.
            int countOfPaths = displayValues.Count;
            for (int i = 1; i <= countOfPaths; i++)
            {
                int logCount = displayValues[i - 1];
                // Every visible display number must be a key in the map, otherwise the indexer
                // throws KeyNotFoundException. Example: visible numbers [1, 2, 4] with map {1→1,
                // 2→2, 4→7}. At i = 3, logCount is 4 and currentRegular is 7.
                int currentRegular = regularToDisplay[logCount];
                // The same label becomes the path node's caption. It is also passed as the last
                // argument of each item built for this path.
                string dynamicLabel = ProcessClient(containerInstance, currentRegular, logCount);
                MenuListNode secondaryDivider = FormatToolbox(dynamicLabel);

                // Mute is the only function that every path gets, and it always comes first.
                SoftKeyFunctionMenuItem faderMuteItem = new SoftKeyFunctionMenuItem("Mute", "FaderMute",
                    containerInstance, currentRegular, 0, AssignerFunctionLocation.Client,
                    true, dynamicLabel);

                secondaryDivider.AddChild(new FunctionMenuListNode(faderMuteItem));

                // Tone, Ident and Talkback are added together, or not at all, depending on the one
                // config check.
                if (PathRegularityConfig.HasToneIdTbInject(containerInstance))
                {
                    SoftKeyFunctionMenuItem idItem = new SoftKeyFunctionMenuItem("Tone", "Tone", containerInstance,
                        currentRegular, 0, AssignerFunctionLocation.Client, true, dynamicLabel);
                    secondaryDivider.AddChild(new FunctionMenuListNode(idItem));


                    SoftKeyFunctionMenuItem identItem = new SoftKeyFunctionMenuItem("Ident", "Ident",
                        containerInstance,
                        currentRegular, 0, AssignerFunctionLocation.Client, true, dynamicLabel);
                    secondaryDivider.AddChild(new FunctionMenuListNode(identItem));

                    SoftKeyFunctionMenuItem tbItem = new SoftKeyFunctionMenuItem("Talkback",
                        "Talkback", containerInstance, currentRegular, 0,
                        AssignerFunctionLocation.Client, true, dynamicLabel);
                    secondaryDivider.AddChild(new FunctionMenuListNode(tbItem));
                }

                // How the A/B inputs appear depends on the event type. Path events get separate
                // "Input A" and "Input B" items, destination events get toggle items, and any
                // other event type gets neither.
                if (PathRegularityConfig.HasIntercancellingABInputs(containerInstance))
                {
                    if (categoryHeader == EventMenuType.EventPath)
                    {
                        SoftKeyFunctionMenuItem aItem = new SoftKeyFunctionMenuItem("Input A", "SourceAIn",
                            containerInstance,
                            currentRegular, 0, AssignerFunctionLocation.Client, true, dynamicLabel);

                        secondaryDivider.AddChild(new FunctionMenuListNode(aItem));
                        SoftKeyFunctionMenuItem bItem = new SoftKeyFunctionMenuItem("Input B", "SourceBIn",
                            containerInstance,
                            currentRegular, 0, AssignerFunctionLocation.Client, true, dynamicLabel);
                        secondaryDivider.AddChild(new FunctionMenuListNode(bItem));
                    }
                    else if (categoryHeader == EventMenuType.EventDestination)
                    {
                        SoftKeyFunctionMenuItem toggleItem = new SoftKeyFunctionMenuItem("Input A/B",
                            "SourceInToggle", containerInstance,
                            currentRegular, 0, AssignerFunctionLocation.Client, true, dynamicLabel);

                        secondaryDivider.AddChild(new FunctionMenuListNode(toggleItem));
                        SoftKeyFunctionMenuItem bItem = new SoftKeyFunctionMenuItem("Input B", "SourceBInToggle",
                            containerInstance, currentRegular, 0, AssignerFunctionLocation.Client,
                            true, dynamicLabel);
                        secondaryDivider.AddChild(new FunctionMenuListNode(bItem));
                    }
                }


                // A second insert item is only considered when the path has at least one insert.
                if (PathRegularityConfig.HasOneOrMoreInserts(containerInstance))
                {
                    SoftKeyFunctionMenuItem insertAItem = new SoftKeyFunctionMenuItem("Insert", "InsertInA",
                        containerInstance, currentRegular, 0, AssignerFunctionLocation.Client, true,
                        dynamicLabel);

                    secondaryDivider.AddChild(new FunctionMenuListNode(insertAItem));
                    if (PathRegularityConfig.HasTwoInserts(containerInstance))
                    {
                        SoftKeyFunctionMenuItem insertBItem = new SoftKeyFunctionMenuItem("InsertB", "InsertInB",
                            containerInstance, currentRegular, 0, AssignerFunctionLocation.Client,
                            true, dynamicLabel);
                        secondaryDivider.AddChild(new FunctionMenuListNode(insertBItem));
                    }
                }

                if (PathRegularityConfig.HasDirectOutMute(containerInstance))
                {
                    SoftKeyFunctionMenuItem psetItem = new SoftKeyFunctionMenuItem("Output Mute",
                        "OutputMute", containerInstance, currentRegular, 0,
                        AssignerFunctionLocation.Client, true, dynamicLabel);
                    secondaryDivider.AddChild(new FunctionMenuListNode(psetItem));
                }

                // Collects one submenu per routing target kind that the path supports. Each
                // submenu lists the visible instances of the target kind in display order.
                MenuListNode routingDivider = FormatToolbox("Routing");
                if (PathRegularityConfig.RoutesToMasters(containerInstance))
                {
                    MenuListNode mmetRoot = FormatToolbox("Master Route In");
                    Dictionary<int, int> mmLabelsWithRegular =
                        PathNumMapViewer.TheViewer.GetDisplayToRegular((AssignerRegularity)managerList);
                    foreach (int mmetCount in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                        (AssignerRegularity)managerList))
                    {
                        int mmetRegular = mmLabelsWithRegular[mmetCount];
                        // Skips routing a path into itself. The only entry left out is the one
                        // whose kind and internal instance both match the current path. Example:
                        // when building the tree for this kind with instance 3, target instance 3
                        // is omitted.
                        if ((AssignerRegularity)managerList != containerInstance || mmetRegular != currentRegular)
                        {
                            SoftKeyFunctionMenuItem mmetItem = new SoftKeyFunctionMenuItem(
                                ProcessClient((AssignerRegularity)managerList, mmetRegular, mmetCount),
                                "PerMasterRouteIn",
                                containerInstance, currentRegular, mmetRegular,
                                AssignerFunctionLocation.Client, true, dynamicLabel);
                            mmetRoot.AddChild(new FunctionMenuListNode(mmetItem));
                        }
                    }

                    // An empty route submenu is dropped. One can end up empty when the only
                    // visible target is the path itself or nothing is visible.
                    if (mmetRoot.HasSubMenu)
                    {
                        routingDivider.AddChild(mmetRoot.FragmentNodeItems(managerList));
                    }
                }

                if (PathRegularityConfig.RoutesToStems(containerInstance))
                {
                    MenuListNode stemRoot = FormatToolbox("Stem Route In");
                    Dictionary<int, int> stemLabelsWithRegular =
                        PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Stems);
                    foreach (int stemCount in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                        AssignerRegularity.Stems))
                    {
                        int stemRegular = stemLabelsWithRegular[stemCount];
                        // The same self-route exclusion as above, applied to stems. It means a
                        // stem never lists itself as a route target.
                        if (AssignerRegularity.Stems != containerInstance || stemRegular != currentRegular)
                        {
                            SoftKeyFunctionMenuItem stemItem = new SoftKeyFunctionMenuItem(
                                ProcessClient(AssignerRegularity.Stems, stemRegular, stemCount), "PerStemRouteIn",
                                containerInstance, currentRegular, stemRegular,
                                AssignerFunctionLocation.Client, true, dynamicLabel);
                            stemRoot.AddChild(new FunctionMenuListNode(stemItem));
                        }
                    }

                    if (stemRoot.HasSubMenu)
                    {
                        routingDivider.AddChild(stemRoot.FragmentNodeItems(managerList));
                    }
                }

                if (PathRegularityConfig.RoutesToAuxes(containerInstance))
                {
                    MenuListNode auxRoot = FormatToolbox("Aux Route In");
                    Dictionary<int, int> auxLabelsWithRegular =
                        PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.Auxes);
                    foreach (int auxCount in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                        AssignerRegularity.Auxes))
                    {
                        int auxRegular = auxLabelsWithRegular[auxCount];
                        if (AssignerRegularity.Auxes != containerInstance || auxRegular != currentRegular)
                        {
                            SoftKeyFunctionMenuItem auxItem = new SoftKeyFunctionMenuItem(
                                ProcessClient(AssignerRegularity.Auxes, auxRegular, auxCount), "PerAuxRouteIn",
                                containerInstance, currentRegular, auxRegular,
                                AssignerFunctionLocation.Client, true, dynamicLabel);
                            auxRoot.AddChild(new FunctionMenuListNode(auxItem));
                        }
                    }

                    if (auxRoot.HasSubMenu)
                    {
                        routingDivider.AddChild(auxRoot.FragmentNodeItems(managerList));
                    }
                }

                if (PathRegularityConfig.RoutesToMixMinuses(containerInstance))
                {
                    MenuListNode mmRoot = FormatToolbox("Mix Minus Route In");
                    Dictionary<int, int> mmLabelsWithRegular =
                        PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MixMinuses);
                    foreach (int mmCount in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                        AssignerRegularity.MixMinuses))
                    {
                        int mmRegular = mmLabelsWithRegular[mmCount];
                        if (AssignerRegularity.MixMinuses != containerInstance || mmRegular != currentRegular)
                        {
                            // The mix-minus label is computed once because it is used twice. It is
                            // the item caption, and it is also joined to the path label (for
                            // example "Path 3: MM 2") as the last argument. The other route kinds
                            // pass only the path label there.
                            string mmText = ProcessClient(AssignerRegularity.MixMinuses, mmRegular, mmCount);
                            SoftKeyFunctionMenuItem mmItem = new SoftKeyFunctionMenuItem(mmText,
                                "PerMixMinusRouteIn",
                                containerInstance, currentRegular, mmRegular,
                                AssignerFunctionLocation.Client, true, dynamicLabel + ": " + mmText);
                            mmRoot.AddChild(new FunctionMenuListNode(mmItem));
                        }
                    }

                    if (mmRoot.HasSubMenu)
                    {
                        routingDivider.AddChild(mmRoot.FragmentNodeItems(managerList));
                    }
                }

                if (PathRegularityConfig.RoutesToTrackBusses(containerInstance))
                {
                    // Reuses the name mmRoot, but this node holds the track bus routes.
                    MenuListNode mmRoot = FormatToolbox("Track Route In");
                    Dictionary<int, int> trLabelsWithRegular =
                        PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.TrackBusses);
                    foreach (int trCount in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(
                        AssignerRegularity.TrackBusses))
                    {
                        int trRegular = trLabelsWithRegular[trCount];
                        if (AssignerRegularity.TrackBusses != containerInstance || trRegular != currentRegular)
                        {
                            SoftKeyFunctionMenuItem trItem = new SoftKeyFunctionMenuItem(
                                ProcessClient(AssignerRegularity.TrackBusses, trRegular, trCount),
                                "PerTrackBusRouteIn",
                                containerInstance, currentRegular, trRegular,
                                AssignerFunctionLocation.Client, true, dynamicLabel);
                            mmRoot.AddChild(new FunctionMenuListNode(trItem));
                        }
                    }

                    if (mmRoot.HasSubMenu)
                    {
                        routingDivider.AddChild(mmRoot.FragmentNodeItems(managerList));
                    }
                }

                // The Routing node is attached only if at least one route submenu survived.
                if (routingDivider.HasSubMenu)
                {
                    secondaryDivider.AddChild(routingDivider);
                }

                // Each visible path gets a node, even one that has only its Mute item.
                thePath.AddChild(secondaryDivider);
            }

            // Stores the result of FragmentNodeItems, not thePath itself. This replaces any
            // earlier entry for the same event type and kind.
            pathRegularDict[containerInstance] = thePath.FragmentNodeItems(managerList);
        }
    }
}
