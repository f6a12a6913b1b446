/*
 * Builds the "Path Functions" soft-key menus: for each path type (regularity) enabled by the
 * console options, and for each visible path of that type, it builds a node that holds that path's
 * switchable functions and a Routing section. The static constructor fixes the list and order of
 * regularities once, from the Options flags. ReplacePath builds one menu per regularity for an
 * event menu type and caches it in menusByEventType. IncreaseBuilder later collects the cached,
 * non-empty menus under a new root, so ReplacePath must run for an event type before
 * IncreaseBuilder returns anything but an empty root. OpenActivity registers the same regularities
 * with PathLabelsMonitor, which is where GetPathLabel reads path labels from.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ViewModel
{
    internal sealed class BitmapSerializerBookmarkConverter : ContextFactoryBookmarkConverter
    {
        /// <summary>
        /// Passed together with the visible display numbers to FragmentNodeItems each time a
        /// non-empty regularity menu or route-in menu is returned.
        /// </summary>
        public const int generatorInstance = 12;

        /// <summary>
        /// Set once when the type loads and never changed. Its order decides both the order in
        /// which ReplacePath builds menus and the order in which IncreaseBuilder attaches them. It
        /// also acts as the allow-list that BuildRegularityMenu checks.
        /// </summary>
        private static readonly AssignerRegularity[] regularities;

        static BitmapSerializerBookmarkConverter()
        {
            List<AssignerRegularity> regularityList;

            // Without dry paths there are four base types. With dry paths, Omni_Inputs is added
            // and each dry variant follows its wet counterpart, so menus for a bus and its dry bus
            // appear next to each other.
            if (!Options.Options.HasDryPaths)
            {
                regularityList = new List<AssignerRegularity>
                {
                    AssignerRegularity.PhysicalInputs,
                    AssignerRegularity.Stems,
                    AssignerRegularity.Auxes,
                    AssignerRegularity.MasterBus,

                };
            }
            else
            {
                regularityList = new List<AssignerRegularity>
                {
                    AssignerRegularity.PhysicalInputs,
                    AssignerRegularity.Omni_Inputs,
                    AssignerRegularity.Stems,
                    AssignerRegularity.Stems_Dry,
                    AssignerRegularity.Auxes,
                    AssignerRegularity.Auxes_Dry,
                    AssignerRegularity.MasterBus,
                    AssignerRegularity.MasterBus_Dry

                };
            }

            // Optional types are appended after the base list in a fixed order. Each appears only
            // when its option flag is set.
            if (Options.Options.HasMatrices)
            {
                regularityList.Add(AssignerRegularity.Matrices);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                regularityList.Add(AssignerRegularity.TalkbackPaths);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                regularityList.Add(AssignerRegularity.Solo);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                regularityList.Add(AssignerRegularity.TrackBus);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                regularityList.Add(AssignerRegularity.MixMinus);
            }

            // Button_Panel is appended unconditionally, so it is always the last regularity
            // whatever options are set.
            regularityList.Add(AssignerRegularity.Button_Panel);

            regularities = regularityList.ToArray();
        }

        /// <summary>
        /// Cache of built menus, keyed by event menu type and then by regularity.
        /// BuildRegularityMenu fills or clears an entry, and IncreaseBuilder only reads it. A
        /// regularity has an entry only if its last build produced at least one path node.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>> menusByEventType
            = new Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

        public void OpenActivity()
        {
            // Registers the same regularity list that the menus are built from, so the labels
            // GetPathLabel asks for cover every regularity that can appear.
            PathLabelsMonitor.MonitorRegularities(regularities);
        }

        private static string GetPathLabel(AssignerRegularity regularity, int pathNumber, int displayNumber)
        {
            // Falls back to the display number when the monitor has no label. For example, a path
            // numbered 17 internally but shown as display 5 gets the title "5". Invariant culture
            // keeps the digits free of locale formatting.
            return PathLabelsMonitor.GetPathLabel(regularity, pathNumber) ??
                displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        public MenuListNode IncreaseBuilder(MenuListsManager.EventMenuType parentUri)
        {
            // A new root is made on every call, but its children are the cached nodes from
            // menusByEventType, which are attached rather than rebuilt. If no menus were cached
            // for this event type, the root is returned with no children.
            var rootSection = PublishAssembly("Path Functions");
            if (this.menusByEventType.TryGetValue(parentUri, out var menus))
            {
                foreach (var regularity in regularities)
                {
                    // A cached menu with no children is left out, and so is a regularity that
                    // never got an entry.
                    if (menus.TryGetValue(regularity, out var menuNode) && menuNode.ReadOnlyChildren.Count > 0)
                    {
                        rootSection.AddChild(menuNode);
                    }
                }
            }
            return rootSection;
        }

        /// <summary>
        /// Rebuilds every enabled regularity's menu for this event type, replacing or removing
        /// cached entries one by one in the order of the regularities list.
        /// </summary>
        public void ReplacePath(MenuListsManager.EventMenuType parentUri)
        {
            foreach (var regularity in regularities)
            {
                this.BuildRegularityMenu(parentUri, regularity);
            }
        }

        /// <summary>
        /// Builds a list of destinations of targetRegularity that the source path can be routed
        /// into. Each item carries the source regularity and path, the target path number, and the
        /// source label.
        /// </summary>
        private MenuListNode BuildRouteInMenu(AssignerRegularity targetRegularity, string title, AssignerRegularity sourceRegularity, int sourcePath, string sourceLabel)
        {

            var section = PublishAssembly(title);
            // displayToRegular maps the numbers users see to internal path numbers. For example,
            // display 1 might map to path 7, and that path's item is then built with 7.
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(targetRegularity);

            var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(targetRegularity);

            foreach (var displayNumber in visibleNumbers)
            {
                var pathNumber = displayToRegular[displayNumber];

                // A path is not offered as a route into itself. With source Auxes path 3 and
                // target Auxes, only path 3 is skipped. With target MasterBus, every visible
                // master is listed.
                if (targetRegularity != sourceRegularity || pathNumber != sourcePath)
                {
                    // The function name joins the enum name to "RouteIn", giving for example
                    // "MasterBusRouteIn". The target path number takes the slot that the per-path
                    // function items fill with 0.
                    var routeItem = new SoftKeyFunctionMenuItem(GetPathLabel(targetRegularity, pathNumber, displayNumber), targetRegularity + "RouteIn", sourceRegularity, sourcePath, pathNumber, AssignerFunctionLocation.NoChange, true, sourceLabel);
                    section.AddChild(new FunctionMenuListNode(routeItem));
                }
            }

            // An empty section is returned as is. Callers test HasSubMenu and drop it, so empty
            // route menus never reach the Routing section.
            return section.HasSubMenu ? section.FragmentNodeItems(visibleNumbers, generatorInstance) : section;
        }

        private void BuildRegularityMenu(MenuListsManager.EventMenuType eventMenuType, AssignerRegularity regularity)
        {
            // Rejects a regularity left out by the options, so no menu is cached for a path type
            // the console lacks.
            if (!regularities.Contains(regularity))
            {
                return;
            }

            // The per-event-type dictionary is created on first use and kept for later rebuilds.
            if (!this.menusByEventType.TryGetValue(eventMenuType, out var menus))
            {
                menus = new Dictionary<AssignerRegularity, MenuListNode>();
                this.menusByEventType[eventMenuType] = menus;
            }

            // Top-level node for this path type, titled by its long label. Path nodes are added
            // only if they end up with content.
            var section = PublishAssembly(regularity.LongLabel());

            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            // The loop runs to the count of visibleNumbers and indexes it by position; every
            // entry must be a key of displayToRegular, or this throws.
            for (int count = visibleNumbers.Count, i = 1; i <= count; i++)
            {
                var displayNumber = visibleNumbers[i - 1];
                var pathNumber = displayToRegular[displayNumber];

                // The same label is used as the path node's title and passed as the last argument
                // of every item on this path. Route-in items receive it as their source label.
                var label = GetPathLabel(regularity, pathNumber, displayNumber);
                var pathNode = PublishAssembly(label);

                // Each function block below is controlled by its own PathRegularityConfig query,
                // so a path type gets only the functions it supports. Every per-path item passes 0
                // in the slot where route items pass a target path.
                if (PathRegularityConfig.HasMute(regularity))
                {
                    var muteItem = new SoftKeyFunctionMenuItem("Mute", "FaderMute", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(muteItem));
                }

                if (PathRegularityConfig.HasSolo(regularity))
                {
                    var soloItem = new SoftKeyFunctionMenuItem("Solo", "Solo", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(soloItem));
                }

                if (PathRegularityConfig.HasAflPfl(regularity))
                {
                    var aflItem = new SoftKeyFunctionMenuItem("AFL", "AFL", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(aflItem));
                    var pflItem = new SoftKeyFunctionMenuItem("PFL", "PFL", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(pflItem));
                }

                if (PathRegularityConfig.HasInputTone(regularity))
                {
                    var inputToneItem = new SoftKeyFunctionMenuItem("Input Tone", "InputTone", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(inputToneItem));
                }

                if (PathRegularityConfig.HasToneIdTbInject(regularity))
                {
                    var toneItem = new SoftKeyFunctionMenuItem("Tone", "Tone", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(toneItem));
                    var identItem = new SoftKeyFunctionMenuItem("Ident", "Ident", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(identItem));
                    var talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "Talkback", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(talkbackItem));
                    var localTalkbackItem = new SoftKeyFunctionMenuItem("Local Talkback", "LocalTalkback", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(localTalkbackItem));
                }

                if (PathRegularityConfig.HasTalkbackInject(regularity))
                {
                    var talkbackInItem = new SoftKeyFunctionMenuItem("TB IN", "TalkbackOnOffSwitch", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(talkbackInItem));
                }

                if (PathRegularityConfig.HasCueInput(regularity))
                {
                    var cueItem = new SoftKeyFunctionMenuItem("Cue", "Cue", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(cueItem));
                }

                if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
                {
                    // Event sources get separate Input A and Input B items, and event destinations
                    // get the toggle items. Any other event menu type gets no input-selection
                    // items, even for regularities that support A/B inputs.
                    if (eventMenuType == MenuListsManager.EventMenuType.EventSource)
                    {
                        var inputAItem = new SoftKeyFunctionMenuItem("Input A", "SourceAIn", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                        pathNode.AddChild(new FunctionMenuListNode(inputAItem));
                        var inputBItem = new SoftKeyFunctionMenuItem("Input B", "SourceBIn", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                        pathNode.AddChild(new FunctionMenuListNode(inputBItem));
                    }
                    else if (eventMenuType == MenuListsManager.EventMenuType.EventDestination)
                    {
                        var inputToggleItem = new SoftKeyFunctionMenuItem("Input A/B", "SourceInToggle", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                        pathNode.AddChild(new FunctionMenuListNode(inputToggleItem));
                        var inputBToggleItem = new SoftKeyFunctionMenuItem("Input B", "SourceBInToggle", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                        pathNode.AddChild(new FunctionMenuListNode(inputBToggleItem));
                    }
                }

                if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
                {
                    var insertAItem = new SoftKeyFunctionMenuItem("Insert A", "InsertInA", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(insertAItem));
                    // Insert B is checked only inside the one-or-more branch, so it is added only
                    // when both queries return true.
                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        var insertBItem = new SoftKeyFunctionMenuItem("Insert B", "InsertInB", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                        pathNode.AddChild(new FunctionMenuListNode(insertBItem));
                    }
                }

                if (PathRegularityConfig.HasDirectOutMute(regularity))
                {
                    var outputMuteItem = new SoftKeyFunctionMenuItem("Output Mute", "OutputMute", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(outputMuteItem));
                }

                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    var compItem = new SoftKeyFunctionMenuItem("Comp IN", "CompIn", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(compItem));
                    var gateItem = new SoftKeyFunctionMenuItem("Gate IN", "GateIn", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(gateItem));
                }

                if (PathRegularityConfig.HasEQ(regularity))
                {
                    var eqItem = new SoftKeyFunctionMenuItem("EQ IN", "EQIn", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(eqItem));
                    var filterItem = new SoftKeyFunctionMenuItem("Filter IN", "FilterIn", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(filterItem));
                }

                if (PathRegularityConfig.HasDelay(regularity))
                {
                    var delayItem = new SoftKeyFunctionMenuItem("Delay IN", "DelayIn", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(delayItem));
                }

                if (PathRegularityConfig.HasAllPass(regularity))
                {
                    var allPassItem = new SoftKeyFunctionMenuItem("All Pass IN", "AllPassIn", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    pathNode.AddChild(new FunctionMenuListNode(allPassItem));
                }

                // Collects every route-in menu for this path. It is attached to the path node only
                // if at least one route menu has items.
                var routingSection = PublishAssembly("Routing");
                if (PathRegularityConfig.RoutesToMasters(regularity, false))
                {
                    var masterRoute = this.BuildRouteInMenu(AssignerRegularity.MasterBus, "Master Route In", regularity, pathNumber, label);
                    if (masterRoute.HasSubMenu)
                    {
                        routingSection.AddChild(masterRoute);
                    }

                    // Dry master routes are built only when dry paths are enabled, which matches
                    // MasterBus_Dry being in the regularity list only under that same option. The
                    // stem and aux blocks below follow the same rule.
                    if (Options.Options.HasDryPaths)
                    {
                        var dryMasterRoute = this.BuildRouteInMenu(AssignerRegularity.MasterBus_Dry, "Dry Master Route In", regularity, pathNumber, label);
                        if (dryMasterRoute.HasSubMenu)
                        {
                            routingSection.AddChild(dryMasterRoute);
                        }
                    }
                }

                if (PathRegularityConfig.RoutesToStems(regularity, false))
                {
                    var stemRoute = this.BuildRouteInMenu(AssignerRegularity.Stems, "Stem Route In", regularity, pathNumber, label);
                    if (stemRoute.HasSubMenu)
                    {
                        routingSection.AddChild(stemRoute);
                    }

                    if (Options.Options.HasDryPaths)
                    {
                        var dryStemRoute = this.BuildRouteInMenu(AssignerRegularity.Stems_Dry, "Dry Stem Route In", regularity, pathNumber, label);
                        if (dryStemRoute.HasSubMenu)
                        {
                            routingSection.AddChild(dryStemRoute);
                        }
                    }
                }

                if (PathRegularityConfig.RoutesToAuxes(regularity, false))
                {
                    var auxRoute = this.BuildRouteInMenu(AssignerRegularity.Auxes, "Aux Route In", regularity, pathNumber, label);
                    if (auxRoute.HasSubMenu)
                    {
                        routingSection.AddChild(auxRoute);
                    }

                    if (Options.Options.HasDryPaths)
                    {
                        var dryAuxRoute = this.BuildRouteInMenu(AssignerRegularity.Auxes_Dry, "Dry Aux Route In", regularity, pathNumber, label);
                        if (dryAuxRoute.HasSubMenu)
                        {
                            routingSection.AddChild(dryAuxRoute);
                        }
                    }
                }

                // Mix-minus and track-bus routing have no dry variant, so each builds a single
                // route menu.
                if (PathRegularityConfig.RoutesToMixMinuses(regularity, false))
                {
                    var mixMinusRoute = this.BuildRouteInMenu(AssignerRegularity.MixMinus, "Mix Minus Route In", regularity, pathNumber, label);
                    if (mixMinusRoute.HasSubMenu)
                    {
                        routingSection.AddChild(mixMinusRoute);
                    }
                }

                if (PathRegularityConfig.RoutesToTrackBusses(regularity, false))
                {
                    var trackRoute = this.BuildRouteInMenu(AssignerRegularity.TrackBus, "Track Route In", regularity, pathNumber, label);
                    if (trackRoute.HasSubMenu)
                    {
                        routingSection.AddChild(trackRoute);
                    }
                }

                if (routingSection.HasSubMenu)
                {
                    pathNode.AddChild(routingSection);
                }

                // The backfeed section always holds the seven items below, so it is attached
                // without a HasSubMenu check.
                if (PathRegularityConfig.HasBackfeedControl(regularity))
                {
                    var backfeedSection = PublishAssembly("Backfeed Controls");
                    var autoCueItem = new SoftKeyFunctionMenuItem("AutoCue", "AutoCue", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    backfeedSection.AddChild(new FunctionMenuListNode(autoCueItem));
                    var backfeedCueItem = new SoftKeyFunctionMenuItem("BF Cue", "Backfeed.Cue", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    backfeedSection.AddChild(new FunctionMenuListNode(backfeedCueItem));
                    var backfeedSoloItem = new SoftKeyFunctionMenuItem("BF Solo", "Backfeed.OutputSolo", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    backfeedSection.AddChild(new FunctionMenuListNode(backfeedSoloItem));
                    var backfeedTalkbackItem = new SoftKeyFunctionMenuItem("BF TB", "Backfeed.Momentary.Talkback", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    backfeedSection.AddChild(new FunctionMenuListNode(backfeedTalkbackItem));
                    var backfeedLocalTalkbackItem = new SoftKeyFunctionMenuItem("BF Local TB", "Backfeed.Momentary.LocalTalkback", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    backfeedSection.AddChild(new FunctionMenuListNode(backfeedLocalTalkbackItem));
                    var backfeedToneItem = new SoftKeyFunctionMenuItem("BF Tone", "Backfeed.Tone", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    backfeedSection.AddChild(new FunctionMenuListNode(backfeedToneItem));
                    var backfeedIdentItem = new SoftKeyFunctionMenuItem("BF Ident", "Backfeed.Ident", regularity, pathNumber, 0, AssignerFunctionLocation.NoChange, true, label);
                    backfeedSection.AddChild(new FunctionMenuListNode(backfeedIdentItem));
                    pathNode.AddChild(backfeedSection);
                }

                // A path with no supported functions and no routes is left out of the regularity
                // menu entirely.
                if (pathNode.HasSubMenu)
                {
                    section.AddChild(pathNode);
                }

            }

            if (section.HasSubMenu)
            {
                // The fragmented section replaces any earlier cached menu for this regularity and
                // event type, and IncreaseBuilder uses it as is.
                menus[regularity] = section.FragmentNodeItems(visibleNumbers, generatorInstance);
            }
            else
            {
                // A path type whose paths all came out empty has any entry built by an earlier
                // call cleared.
                menus.Remove(regularity);
            }
        }
    }
}
