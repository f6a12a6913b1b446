/*
 * Builds the soft-key "Path Functions" menu. The static constructor fixes, once, an ordered set of
 * path types that depends on the console options, and for each menu origin the instance caches one
 * built menu per type. ProcessPlugin rebuilds every type's menu for an origin through
 * DeployRegistry. DeployRegistry makes a node per visible path holding its function items, a
 * Routing group filled by ReduceContext and optional backfeed controls. SearchClient then collects
 * the cached non-empty menus under a fresh root, so it returns an empty root for an origin until
 * ProcessPlugin has run for it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UIFramework;
using PRIRORA.UIConfig;
using PRIRORA.DisplayUtils;

namespace ViewModel
{
    /// <summary>Handles the Path section of the soft keys.</summary>
    internal sealed class TextFileInvokerPartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>This is the index in the children list where this node's
        /// childen need to be injected.</summary>
        public const int valuesPosition = 12;

        /// <summary>
        /// Runs once per process, on first use of the type, so the option flags read here are fixed
        /// for the life of the process. Later option changes do not alter the type list or its
        /// order. The same list decides which types ProcessPlugin builds, which ones DeployRegistry
        /// accepts and the order SearchClient adds them in.
        /// </summary>
        static TextFileInvokerPartitionOptions()
        {
            // The order of this array determines the order in which the
            // MenusListNode will be presented in the user menu.

            List<AssignerRegularity> cutFirstNode;

            // Without dry paths only the four main types are listed. With them, each dry type is
            // placed right after its normal counterpart: Channel, DryChannel, Stem, DryStem, and
            // so on. That gives eight entries before the optional types are added.
            if (!Options.Options.HasDryPaths)
            {
                cutFirstNode = new List<AssignerRegularity>
                {
                    AssignerRegularity.Channel,
                    AssignerRegularity.Stem,
                    AssignerRegularity.Aux,
                    AssignerRegularity.Destination,
                };
            }
            else
            {
                cutFirstNode = new List<AssignerRegularity>
                {
                    AssignerRegularity.Channel,
                    AssignerRegularity.DryChannel,
                    AssignerRegularity.Stem,
                    AssignerRegularity.DryStem,
                    AssignerRegularity.Aux,
                    AssignerRegularity.DryAux,
                    AssignerRegularity.Destination,
                    AssignerRegularity.DryDestination,
                };
            }

            // Optionals.

            List<AssignerRegularity> regularitiesOfInvoker = cutFirstNode;

            // The optional types are appended to the same list object, because the assignment
            // above only copies the reference. They always come after the main types, in this
            // fixed order, and each is added only when its option is on.
            if (Options.Options.HasMatrices)
            {
                regularitiesOfInvoker.Add(AssignerRegularity.Matrix);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                regularitiesOfInvoker.Add(AssignerRegularity.TalkbackPath);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                regularitiesOfInvoker.Add(AssignerRegularity.SoloBus);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                regularitiesOfInvoker.Add(AssignerRegularity.TrackBus);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                regularitiesOfInvoker.Add(AssignerRegularity.MixMinus);
            }

            // CueSend is added whatever the options, so it is always the last type. With no
            // optional types and no dry paths the final array holds five entries, Channel, Stem,
            // Aux, Destination and CueSend.
            regularitiesOfInvoker.Add(AssignerRegularity.CueSend);

            // The array copy is what every other member reads. Nothing writes to it after this
            // point, so its order is also the display order of the per-type menus.
            activeCaption = regularitiesOfInvoker.ToArray();
        }
        /// <summary>
        /// Ordered path types handled by this menu. It is filled by the static constructor and
        /// never reassigned.
        /// </summary>
        private static readonly AssignerRegularity[] activeCaption;


        /// <summary>
        /// Cache of built menus, keyed first by menu origin and then by path type. DeployRegistry
        /// writes one entry per type, or removes it when that type yields no content. SearchClient
        /// only reads the cache. An origin is absent until DeployRegistry has run for it at least
        /// once.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>
        cancelDisposed =
        new Dictionary<MenuListsManager.EventMenuType, Dictionary<AssignerRegularity, MenuListNode>>();

        public TextFileInvokerPartitionOptions()
        {

        }

        /// <summary>
        /// Registers the same type list with the label monitor, so the labels GeneratePath looks up
        /// are tracked for every type this menu can show. Call it before building menus if the
        /// captions should show labels rather than bare numbers.
        /// </summary>
        public void CheckWindow()
        {
            PathLabelsMonitor.MonitorRegularities(activeCaption);
        }

        /// <summary>
        /// Caption for one path: the monitored label for the type and regular number when one
        /// exists. For example, Channel 7 with no label but shown as display number 3 gets the
        /// caption "3".
        /// </summary>
        private static string GeneratePath(
        AssignerRegularity regularity,
        int regularNumber,
        int displayNumber)
        {
            var pathLabel = PathLabelsMonitor.GetPathLabel(regularity, regularNumber);

            // The fallback is used only when the label lookup returns null. It is formatted with
            // the invariant culture so the digits do not depend on the machine's locale.
            return (pathLabel ?? displayNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns a newly created root on every call, but the children it attaches are the cached
        /// nodes themselves, not copies. Nothing is built here, so the contents reflect the last
        /// ProcessPlugin call for this origin.
        /// </summary>
        public MenuListNode SearchClient(MenuListsManager.EventMenuType origin)
        {
            var source = DisposeAssembly("Path Functions");
            Dictionary<AssignerRegularity, MenuListNode> outgoing;

            // With an origin that was never built, the lookup fails and the empty "Path Functions"
            // root is returned.
            if (cancelDisposed.TryGetValue(origin, out outgoing))
            {
                // Walks the fixed type order rather than the dictionary, so the menu order is
                // stable whatever order the cache entries were written in.
                foreach (var regularity in activeCaption)
                {
                    MenuListNode node;

                    // Skips types that have no cached entry and cached nodes that have no
                    // children, so the root never shows an empty type entry.
                    if (
                    outgoing.TryGetValue(regularity, out node) &&
                    node.ReadOnlyChildren.Count > 0)
                    {
                        source.AddChild(node);
                    }
                }
            }
            return source;
        }

        /// <summary>
        /// Rebuilds, for one origin, the cached menu of every type in the fixed list. It must run
        /// before SearchClient for that origin to return anything but an empty root. Because
        /// DeployRegistry replaces or removes each entry, calling it again refreshes the menus
        /// after paths or labels change.
        /// </summary>
        public void ProcessPlugin(MenuListsManager.EventMenuType origin)
        {
            foreach (var regularity in activeCaption)
            {
                DeployRegistry(origin, regularity);
            }
        }

        /// <summary>
        /// Builds one "Route In" submenu for the path described by the destination arguments. It
        /// has one item per visible path of the type given in regularity. Each item carries the
        /// function name "&lt;type&gt;RouteIn" and targets the destination path, with the listed
        /// path's regular number as the extra numeric argument that other items set to 0.
        /// </summary>
        private MenuListNode ReduceContext(
        AssignerRegularity regularity,
        string title,
        AssignerRegularity destinationRegularity,
        int destinationRegularNumber,
        string destinationPath)
        {
            var knot = DisposeAssembly(title);
            // The first map turns a display number into a regular number and is indexed by the
            // display number itself, not by position. The second lists the display numbers
            // currently visible, and these set both the items and their order.
            var regularNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            foreach (var displayNumber in displayNumbers)
            {
                var regularNumber = regularNumbers[displayNumber];

                // Don't route to self.

                if ((regularity != destinationRegularity) ||
                    (regularNumber != destinationRegularNumber))
                {
                    var item = new SoftKeyFunctionMenuItem(
                        GeneratePath(regularity, regularNumber, displayNumber),
                        regularity.ToString() + "RouteIn",
                        destinationRegularity,
                        destinationRegularNumber,
                        regularNumber,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        destinationPath);

                    knot.AddChild(new FunctionMenuListNode(item));
                }
            }

            // A non-empty submenu is split into pages at valuesPosition using the visible display
            // numbers. An empty one is returned unsplit, and the callers then drop it because it
            // has no submenu.
            return knot.HasSubMenu
                ? MenuListExtensions.FragmentNodeItems(knot, displayNumbers, valuesPosition)
                : knot;
        }

        /// <summary>
        /// Builds and caches the menu of one path type for one origin. For each visible path it
        /// makes a node captioned by GeneratePath, adds items for each feature the type's config
        /// allows, and adds the Routing and backfeed groups. Only paths whose node ends up with
        /// children are kept.
        /// </summary>
        private void DeployRegistry(
        MenuListsManager.EventMenuType origin,
        AssignerRegularity regularity)
        {
            // Only types in the fixed list are built. Any other type returns at once and leaves
            // the cache unchanged, without even creating the origin's dictionary.
            if (!activeCaption.Contains(regularity))
            {
                return;
            }

            Dictionary<AssignerRegularity, MenuListNode> mainDisplays;

            // The per-origin dictionary is created on first use and stored before any type is
            // built. After that, an origin with no content still has an empty dictionary.
            if (!cancelDisposed.TryGetValue(origin, out mainDisplays))
            {
                mainDisplays = new Dictionary<AssignerRegularity, MenuListNode>();
                cancelDisposed[origin] = mainDisplays;
            }

            var list = DisposeAssembly(regularity.LongLabel());
            var regularNumbers = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            // The loop counts positions among the visible paths, from 1 to their number, rather
            // than the display numbers themselves.
            int last = displayNumbers.Count;

            for (int displayNumber = 1; displayNumber <= last; ++displayNumber)
            {
                // Converts the 1-based position into the actual display number. Example: if
                // display numbers 1, 2 and 5 are visible, last is 3 and this yields 1, 2, then 5.
                // Each of those then indexes the display-to-regular map.
                var originalDisplayNumber = displayNumbers[displayNumber - 1];
                var regularNumber = regularNumbers[originalDisplayNumber];
                var pathString = GeneratePath(regularity, regularNumber, originalDisplayNumber);
                // Every item below is added to this node. It and its items also carry the same
                // caption as the path string passed on to each item.
                var node = DisposeAssembly(pathString);

                // Each feature item below follows the same pattern: caption, function name, this
                // path's type and regular number, 0 as the extra argument, front panel location
                // and true. The config check for the type decides whether the item appears at all.
                if (PathRegularityConfig.HasMute(regularity))
                {
                    var item = new SoftKeyFunctionMenuItem(
                        "Mute",
                        "FaderMute",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item));
                }

                if (PathRegularityConfig.HasSolo(regularity))
                {
                    var item = new SoftKeyFunctionMenuItem(
                        "Solo",
                        "Solo",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item));
                }

                // AFL and PFL are controlled by a single config check and so always appear
                // together.
                if (PathRegularityConfig.HasAflPfl(regularity))
                {
                    var item1 = new SoftKeyFunctionMenuItem(
                        "AFL",
                        "AFL",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item1));

                    var item2 = new SoftKeyFunctionMenuItem(
                        "PFL",
                        "PFL",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item2));
                }

                if (PathRegularityConfig.HasInputTone(regularity))
                {
                    var item = new SoftKeyFunctionMenuItem(
                        "Input Tone",
                        "InputTone",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item));
                }

                // One check adds four items at once, Tone, Ident, Talkback and Local Talkback, in
                // that order.
                if (PathRegularityConfig.HasToneIdTbInject(regularity))
                {
                    var item1 = new SoftKeyFunctionMenuItem(
                        "Tone",
                        "Tone",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item1));

                    var item2 = new SoftKeyFunctionMenuItem(
                        "Ident",
                        "Ident",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item2));

                    var item3 = new SoftKeyFunctionMenuItem(
                        "Talkback",
                        "Talkback",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item3));

                    var item4 = new SoftKeyFunctionMenuItem(
                        "Local Talkback",
                        "LocalTalkback",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item4));
                }
                if (PathRegularityConfig.HasTalkbackInject(regularity))
                {
                    var item = new SoftKeyFunctionMenuItem(
                        "TB IN",
                        "TalkbackOnOffSwitch",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item));
                }

                if (PathRegularityConfig.HasCueInput(regularity))
                {
                    var item = new SoftKeyFunctionMenuItem(
                        "Cue",
                        "Cue",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item));
                }

                // Which A/B items appear depends on the origin. An event source gets the Input A
                // and Input B items, an event destination gets the two toggle items, and any other
                // origin gets neither, even when the type supports A/B inputs.
                if (PathRegularityConfig.HasIntercancellingABInputs(regularity))
                {
                    if (origin == MenuListsManager.EventMenuType.EventSource)
                    {
                        var item1 = new SoftKeyFunctionMenuItem(
                            "Input A",
                            "SourceAIn",
                            regularity,
                            regularNumber,
                            0,
                            AssignerFunctionLocation.FrontPanel,
                            true,
                            pathString);

                        node.AddChild(new FunctionMenuListNode(item1));

                        var item2 = new SoftKeyFunctionMenuItem(
                            "Input B",
                            "SourceBIn",
                            regularity,
                            regularNumber,
                            0,
                            AssignerFunctionLocation.FrontPanel,
                            true,
                            pathString);

                        node.AddChild(new FunctionMenuListNode(item2));
                    }
                    else if (origin == MenuListsManager.EventMenuType.EventDestination)
                    {
                        var item1 = new SoftKeyFunctionMenuItem(
                            "Input A/B",
                            "SourceInToggle",
                            regularity,
                            regularNumber,
                            0,
                            AssignerFunctionLocation.FrontPanel,
                            true,
                            pathString);

                        node.AddChild(new FunctionMenuListNode(item1));

                        var item2 = new SoftKeyFunctionMenuItem(
                            "Input B",
                            "SourceBInToggle",
                            regularity,
                            regularNumber,
                            0,
                            AssignerFunctionLocation.FrontPanel,
                            true,
                            pathString);

                        node.AddChild(new FunctionMenuListNode(item2));
                    }
                }

                // Insert B is checked only inside this branch, so a type with two inserts but no
                // reported first insert shows neither item.
                if (PathRegularityConfig.HasOneOrMoreInserts(regularity))
                {
                    SoftKeyFunctionMenuItem item1 = new SoftKeyFunctionMenuItem(
                        "Insert A",
                        "InsertInA",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item1));

                    // The second insert is added after the first, so Insert A always comes first
                    // in the menu.
                    if (PathRegularityConfig.HasTwoInserts(regularity))
                    {
                        var item2 = new SoftKeyFunctionMenuItem(
                            "Insert B",
                            "InsertInB",
                            regularity,
                            regularNumber,
                            0,
                            AssignerFunctionLocation.FrontPanel,
                            true,
                            pathString);

                        node.AddChild(new FunctionMenuListNode(item2));
                    }
                }

                if (PathRegularityConfig.HasDirectOutMute(regularity))
                {
                    var item = new SoftKeyFunctionMenuItem(
                        "Output Mute",
                        "OutputMute",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item));
                }

                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    var item1 = new SoftKeyFunctionMenuItem(
                        "Comp IN",
                        "CompIn",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item1));

                    var item2 = new SoftKeyFunctionMenuItem(
                        "Gate IN",
                        "GateIn",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item2));
                }

                if (PathRegularityConfig.HasEQ(regularity))
                {
                    var item1 = new SoftKeyFunctionMenuItem(
                        "EQ IN",
                        "EQIn",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item1));

                    var item2 = new SoftKeyFunctionMenuItem(
                        "Filter IN",
                        "FilterIn",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item2));
                }

                if (PathRegularityConfig.HasDelay(regularity))
                {
                    var item = new SoftKeyFunctionMenuItem(
                        "Delay IN",
                        "DelayIn",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item));
                }

                if (PathRegularityConfig.HasAllPass(regularity))
                {
                    var item = new SoftKeyFunctionMenuItem(
                        "All Pass IN",
                        "AllPassIn",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    node.AddChild(new FunctionMenuListNode(item));
                }

                // Routing menu

                MenuListNode routingNode = DisposeAssembly("Routing");

                // Each routing target follows the same steps: build its submenu, then attach it
                // only if it has entries. The dry variant is built only when the dry-paths option
                // is on. Master routing lists Destination paths as the routing choices for this
                // path.
                if (PathRegularityConfig.RoutesToMasters(regularity))
                {
                    var masterNode = ReduceContext(
                        AssignerRegularity.Destination,
                        "Master Route In",
                        regularity,
                        regularNumber,
                        pathString);

                    // An empty submenu can occur when no paths of the target type are visible, or
                    // when the only visible one is this path itself.
                    if (masterNode.HasSubMenu)
                    {
                        routingNode.AddChild(masterNode);
                    }

                    // Options are read again here rather than from the type list, but the value
                    // matches, because the static constructor read the same flag.
                    if (Options.Options.HasDryPaths)
                    {
                        var dryMasterNode = ReduceContext(
                        AssignerRegularity.DryDestination,
                        "Dry Master Route In",
                        regularity,
                        regularNumber,
                        pathString);

                        if (dryMasterNode.HasSubMenu)
                        {
                            routingNode.AddChild(dryMasterNode);
                        }
                    }
                }

                if (PathRegularityConfig.RoutesToStems(regularity))
                {
                    var stemNode = ReduceContext(
                        AssignerRegularity.Stem,
                        "Stem Route In",
                        regularity,
                        regularNumber,
                        pathString);

                    if (stemNode.HasSubMenu)
                    {
                        routingNode.AddChild(stemNode);
                    }

                    if (Options.Options.HasDryPaths)
                    {
                        var dryStemNode = ReduceContext(
                        AssignerRegularity.DryStem,
                        "Dry Stem Route In",
                        regularity,
                        regularNumber,
                        pathString);

                        if (dryStemNode.HasSubMenu)
                        {
                            routingNode.AddChild(dryStemNode);
                        }
                    }
                }

                if (PathRegularityConfig.RoutesToAuxes(regularity))
                {
                    var auxNode = ReduceContext(
                        AssignerRegularity.Aux,
                        "Aux Route In",
                        regularity,
                        regularNumber,
                        pathString);

                    if (auxNode.HasSubMenu)
                    {
                        routingNode.AddChild(auxNode);
                    }

                    if (Options.Options.HasDryPaths)
                    {
                        var dryAuxNode = ReduceContext(
                        AssignerRegularity.DryAux,
                        "Dry Aux Route In",
                        regularity,
                        regularNumber,
                        pathString);

                        if (dryAuxNode.HasSubMenu)
                        {
                            routingNode.AddChild(dryAuxNode);
                        }
                    }
                }

                // Mix minus and track bus routing have no dry variants.
                if (PathRegularityConfig.RoutesToMixMinuses(regularity))
                {
                    var mnNode = ReduceContext(
                        AssignerRegularity.MixMinus,
                        "Mix Minus Route In",
                        regularity,
                        regularNumber,
                        pathString);

                    if (mnNode.HasSubMenu)
                    {
                        routingNode.AddChild(mnNode);
                    }
                }

                if (PathRegularityConfig.RoutesToTrackBusses(regularity))
                {
                    var tkNode = ReduceContext(
                        AssignerRegularity.TrackBus,
                        "Track Route In",
                        regularity,
                        regularNumber,
                        pathString);

                    if (tkNode.HasSubMenu)
                    {
                        routingNode.AddChild(tkNode);
                    }
                }
               
                // The Routing group is attached only when at least one target submenu survived, so
                // paths with no routing choices show no empty Routing entry.
                if (routingNode.HasSubMenu)
                {
                    node.AddChild(routingNode);
                }

                // The backfeed group always holds its seven items: AutoCue, then the BF cue, solo,
                // talkback, local talkback, tone and ident items. Unlike Routing, it is attached
                // without checking for children.
                if (PathRegularityConfig.HasBackfeedControl(regularity))
                {
                    var item = DisposeAssembly("Backfeed Controls");
                    var auto = new SoftKeyFunctionMenuItem(
                        "AutoCue",
                        "AutoCue",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    item.AddChild(new FunctionMenuListNode(auto));

                    var pst = new SoftKeyFunctionMenuItem(
                        "BF Cue",
                        "Backfeed.Cue",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    item.AddChild(new FunctionMenuListNode(pst));

                    var pfl = new SoftKeyFunctionMenuItem(
                        "BF Solo",
                        "Backfeed.OutputSolo",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    item.AddChild(new FunctionMenuListNode(pfl));

                    var momTb = new SoftKeyFunctionMenuItem(
                        "BF TB",
                        "Backfeed.Momentary.Talkback",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    item.AddChild(new FunctionMenuListNode(momTb));

                    var localTb = new SoftKeyFunctionMenuItem(
                        "BF Local TB",
                        "Backfeed.Momentary.LocalTalkback",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    item.AddChild(new FunctionMenuListNode(localTb));

                    var tone = new SoftKeyFunctionMenuItem(
                        "BF Tone",
                        "Backfeed.Tone",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    item.AddChild(new FunctionMenuListNode(tone));

                    var ident = new SoftKeyFunctionMenuItem(
                        "BF Ident",
                        "Backfeed.Ident",
                        regularity,
                        regularNumber,
                        0,
                        AssignerFunctionLocation.FrontPanel,
                        true,
                        pathString);

                    item.AddChild(new FunctionMenuListNode(ident));

                    node.AddChild(item);
                }

                // A path with no supported features and no routing is left out, so the per-type
                // list holds only paths with content.
                if (node.HasSubMenu)
                {
                    list.AddChild(node);
                }
            }

            // The per-type menu is stored, split into pages at valuesPosition, only when at least
            // one path has content. When no path has content, this call removes any earlier
            // entry for the type.
            if (list.HasSubMenu)
            {
                // The page split uses all visible display numbers, including those of paths that
                // were left out above. The stored value is the split node, not the list itself.
                mainDisplays[regularity] =
                MenuListExtensions.FragmentNodeItems(list, displayNumbers, valuesPosition);
            }
            else
            {
                // Removing the entry, rather than storing an empty node, keeps SearchClient from
                // finding a stale menu for this type after a rebuild that found nothing.
                mainDisplays.Remove(regularity);
            }
        }
    }
}
