/*
 * Keeps soft-key menu trees for path selection and input selection, built from the path number map
 * and the path labels. The constructor subscribes to label changes and map changes through helpers
 * built with BatchDelay; their handlers receive the collected events as arrays, relabel or rebuild
 * the cached nodes, and then raise queryCache once per batch. PublishDockingPane fills the
 * per-regularity cache, which OrderLine only reads, so OrderLine returns an empty root until the
 * cache has been filled. ExitTreeNode rebuilds the input select subtree on every call but builds
 * the channel view subtree only once. The regularity lists are computed once from the options when
 * the type is initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using Options;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel.MenuLists;

namespace PRIRORA.ViewModel
{
    internal sealed class OptionsTokenStubLoader : ClientLayoutStubLoader
    {
        /// <summary>
        /// This is the per-node item limit passed to FragmentNodeItems when a long list of paths is
        /// split.
        /// </summary>
        public const int MaxItemsPerNode = 12;

        /// <summary>
        /// Both batch helpers are given this same delay value.
        /// </summary>
        private const int BatchDelay = 500;

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("PathSoftKeyMenuBuilder", true);

        /// <summary>
        /// Each key is the soft-key display name and each value is the function name it triggers;
        /// BuildChannelViewNode reads this and the next table.
        /// </summary>
        private static readonly Dictionary<string, string> ChannelViewRoutingFunctions = new Dictionary<string, string>
        {
            { "Input", "SelectInput" },
            { "Mute Groups", "SelectMG" },
            { "VCA", "SelectVCA" },
            { "Fader/TB", "SelectFader" },
            { "Master", "SelectMaster" },
            { "Stem", "SelectStem" },
            { "Aux", "SelectAux" }
        };

        private static readonly Dictionary<string, string> ChannelViewProcessingFunctions = new Dictionary<string, string>
        {
            { "EQ", "SelectEQ" },
            { "Dynamics", "SelectDynamics" },
            { "Pan", "SelectPanner" },
            { "Time", "SelectAllPassDelay" },
            { "Insert A", "SelectInsertA" },
            { "Insert B", "SelectInsertB" }
        };

        private static readonly Dictionary<string, string> InputSourceFunctions = new Dictionary<string, string>
        {
            { "Input A", "PressHold.SourceAIn" },
            { "Input B", "PressHold.SourceBIn" },
            { "Input B Toggle", "PressHold.SourceBInToggle" }
        };

        /// <summary>
        /// Static readonly, so option values are read only once, when the type is initialized; a
        /// later change to the options does not alter these lists.
        /// </summary>
        private static readonly AssignerRegularity[] PathRegularities = BuildPathRegularities();

        private static readonly AssignerRegularity[] InputSelectRegularities = BuildInputSelectRegularities();

        private readonly PathLabelsMonitor pathLabelsMonitor;

        /// <summary>
        /// This cache is filled by RebuildPathNode and read by OrderLine and UpdatePathLabel; a
        /// regularity has an entry only after it has been built once.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, MenuListNode> pathNodes = new Dictionary<AssignerRegularity, MenuListNode>();

        /// <summary>
        /// It is built on the first ExitTreeNode call and reused after that, because its items do
        /// not depend on the path map.
        /// </summary>
        private MenuListNode channelViewNode;

        /// <summary>
        /// It stays null until ExitTreeNode runs, and UpdatePathLabel skips it while it is null.
        /// </summary>
        private MenuListNode inputSelectNode;

        public OptionsTokenStubLoader(PathLabelsMonitor pathLabelsMonitor)
        {
            this.pathLabelsMonitor = pathLabelsMonitor;
            SubscribePathLabelChanges();
            SubscribePathNumberMapChanges();
        }

        /// <summary>
        /// OnMenuChanged raises this after each batch of label or map changes has been applied.
        /// </summary>
        public event EventHandler queryCache;

        /// <summary>
        /// Each wet path type is followed by its dry counterpart, and this order sets the child
        /// order in OrderLine. For example, with only HasDryPaths set the list is Channel,
        /// DryChannel, Stem, DryStem, Aux, DryAux, Master, DryMaster.
        /// </summary>
        private static AssignerRegularity[] BuildPathRegularities()
        {
            var regularities = new List<AssignerRegularity>();

            regularities.Add(AssignerRegularity.Channel);
            if (Options.Options.HasDryPaths)
            {
                regularities.Add(AssignerRegularity.DryChannel);
            }

            regularities.Add(AssignerRegularity.Stem);
            if (Options.Options.HasDryPaths)
            {
                regularities.Add(AssignerRegularity.DryStem);
            }

            regularities.Add(AssignerRegularity.Aux);
            if (Options.Options.HasDryPaths)
            {
                regularities.Add(AssignerRegularity.DryAux);
            }

            regularities.Add(AssignerRegularity.Master);
            if (Options.Options.HasDryPaths)
            {
                regularities.Add(AssignerRegularity.DryMaster);
            }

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

            return regularities.ToArray();
        }

        /// <summary>
        /// Input select covers only channel paths, plus dry channels when those exist;
        /// UpdatePathLabel uses this list to decide whether the input select tree needs
        /// relabelling.
        /// </summary>
        private static AssignerRegularity[] BuildInputSelectRegularities()
        {
            var regularities = new List<AssignerRegularity>();

            regularities.Add(AssignerRegularity.Channel);
            if (Options.Options.HasDryPaths)
            {
                regularities.Add(AssignerRegularity.DryChannel);
            }

            return regularities.ToArray();
        }

        /// <summary>
        /// The label controls are set up before every path node is rebuilt. This method does not
        /// raise queryCache.
        /// </summary>
        public void PublishDockingPane()
        {
            pathLabelsMonitor.BuildPathLabelAssignerControls(PathRegularities);
            RebuildAllPathNodes();
        }

        private void SubscribePathNumberMapChanges()
        {
            // The helper name combines the runtime type name with the kind of change, for example
            // "OptionsTokenStubLoader.PathNumberMapChange".
            string batcherName = GetType().Name + ".PathNumberMapChange";
            var batcher = new Utils.DockingPaneHelperStubLoader<AssignerRegularity>(batcherName, tracer, OnPathNumberMapChanges, BatchDelay);
            // Each map change forwards only its regularity; the handler later receives every
            // queued value as one array.
            PathNumMapViewModel.Instance.MapChanged += (sender, e) => batcher.LoadWindow(e.Regularity);
        }

        private void OnPathNumberMapChanges(AssignerRegularity[] regularities)
        {
            // Distinct makes a regularity that changed several times in one batch rebuild only
            // once. For example, [Channel, Channel, Aux] is traced as 3 changes but rebuilds only
            // Channel and Aux.
            AssignerRegularity[] distinctRegularities = regularities.Distinct().ToArray();

            // The check avoids formatting the regularity list when information tracing is off.
            if (tracer.Switch.ShouldTrace(TraceEventType.Information))
            {
                tracer.TraceEvent(TraceEventType.Information, 0,
                    "Handling {0} batched path number map changes across regularities: {1}.",
                    regularities.Length,
                    Utils.ProcessEventArgsStubLoader.DetachBookmark(distinctRegularities, false, true, " "));
            }

            foreach (AssignerRegularity regularity in distinctRegularities)
            {
                // RebuildPathNode returns at once for regularities that are not in
                // PathRegularities.
                RebuildPathNode(regularity);
            }

            OnMenuChanged();
        }

        private void SubscribePathLabelChanges()
        {
            string batcherName = GetType().Name + ".PathLabelChange";
            var batcher = new Utils.DockingPaneHelperStubLoader<PathSpecifierEventArgs>(batcherName, tracer, OnPathLabelChanges, BatchDelay);
            pathLabelsMonitor.PathLabelChanged += (sender, e) => batcher.LoadWindow(e);
        }

        private void OnPathLabelChanges(PathSpecifierEventArgs[] changes)
        {
            // Changes are not deduplicated, so a path relabelled twice in a batch is updated
            // twice; the last label wins.
            tracer.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", changes.Length);

            foreach (PathSpecifierEventArgs change in changes)
            {
                UpdatePathLabel(change.Regularity, change.Regular);
            }

            OnMenuChanged();
        }

        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            // The label is passed on as returned and may be null, without the display-number
            // fallback that GetPathLabel applies.
            string label = pathLabelsMonitor.GetPathLabel(regularity, regular);

            MenuListNode pathNode;
            // Regularities that have not been built yet have no cached node and are skipped.
            if (pathNodes.TryGetValue(regularity, out pathNode))
            {
                MenuLists.Extensions.UpdatePathSelectDisplayName(pathNode, regular, label);
            }

            // The input select tree is touched only for channel kinds, and only after ExitTreeNode
            // has created it.
            if (InputSelectRegularities.Contains(regularity) && inputSelectNode != null)
            {
                MenuLists.Extensions.UpdateInputSelectDisplayName(inputSelectNode, regularity, regular, label);
            }
        }

        private string GetPathLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // When no label exists, the display number is used as the text; for example, display
            // number 7 with no label becomes "7".
            return pathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A new Input Select node replaces the field on every call, so later label updates go to
        /// the most recently returned tree.
        /// </summary>
        public MenuListNode ExitTreeNode()
        {
            MenuListNode root = AllocateCommand("Path Functions");

            inputSelectNode = AllocateCommand("Input Select");
            foreach (MenuListNode node in InputSelectRegularities.Select(BuildInputSelectNode))
            {
                inputSelectNode.AddChild(node);
            }

            root.AddChild(inputSelectNode);

            if (channelViewNode == null)
            {
                channelViewNode = BuildChannelViewNode();
            }

            root.AddChild(channelViewNode);
            return root;
        }

        private MenuListNode BuildInputSelectNode(AssignerRegularity regularity)
        {
            MenuListNode regularityNode = AllocateCommand(AssignerRegularityHelper.LongLabel(regularity));
            // The visible list sets the order and which paths appear, and the dictionary maps each
            // display number to its regular.
            Dictionary<int, int> displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            List<int> visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            // This loop assumes that every visible display number has an entry in
            // displayToRegular.
            int count = visibleDisplayNumbers.Count;
            for (int index = 0; index < count; index++)
            {
                int displayNumber = visibleDisplayNumbers[index];
                int regular = displayToRegular[displayNumber];
                string label = GetPathLabel(regularity, regular, displayNumber);

                MenuListNode pathNode = AllocateCommand(label);
                // Each path gets one item per input source function, and each item carries the
                // path's regularity and regular plus its label.
                foreach (KeyValuePair<string, string> function in InputSourceFunctions)
                {
                    pathNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(function.Key, function.Value,
                        regularity, regular, 0, AssignerFunctionLocation.SoftKey2, true, label, "")));
                }

                regularityNode.AddChild(pathNode);
            }

            // Lists longer than MaxItemsPerNode are split, and the node that FragmentNodeItems
            // returns is the one added to the tree.
            return MenuListExtensions.FragmentNodeItems(regularityNode, MaxItemsPerNode);
        }

        /// <summary>
        /// Every item targets SelectedChannel with zeroes for the numeric arguments, which is why
        /// the result can be built once and shared.
        /// </summary>
        private static MenuListNode BuildChannelViewNode()
        {
            MenuListNode channelView = AllocateCommand("Channel View");

            MenuListNode routing = AllocateCommand("Routing");
            foreach (KeyValuePair<string, string> function in ChannelViewRoutingFunctions)
            {
                routing.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(function.Key, function.Value,
                    AssignerRegularity.SelectedChannel, 0, 0, AssignerFunctionLocation.SoftKey5, false)));
            }

            channelView.AddChild(routing);

            MenuListNode processing = AllocateCommand("Processing");
            foreach (KeyValuePair<string, string> function in ChannelViewProcessingFunctions)
            {
                processing.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(function.Key, function.Value,
                    AssignerRegularity.SelectedChannel, 0, 0, AssignerFunctionLocation.SoftKey5, false)));
            }

            channelView.AddChild(processing);
            return channelView;
        }

        /// <summary>
        /// The root label depends on IsLiveFamily. Only cached nodes that have at least one child
        /// are added, so a regularity with no visible paths does not appear.
        /// </summary>
        public MenuListNode OrderLine()
        {
            MenuListNode root;
            if (Options.Options.IsLiveFamily)
            {
                root = AllocateCommand("Path Select");
            }
            else
            {
                root = AllocateCommand("Path Functions");
            }

            foreach (AssignerRegularity regularity in PathRegularities)
            {
                MenuListNode pathNode;
                if (pathNodes.TryGetValue(regularity, out pathNode) && pathNode.ReadOnlyChildren.Count > 0)
                {
                    root.AddChild(pathNode);
                }
            }

            return root;
        }

        private void RebuildAllPathNodes()
        {
            foreach (AssignerRegularity regularity in PathRegularities)
            {
                RebuildPathNode(regularity);
            }
        }

        private void RebuildPathNode(AssignerRegularity regularity)
        {
            // A map change can report any regularity, but only the configured ones are kept in the
            // cache.
            if (!PathRegularities.Contains(regularity))
            {
                return;
            }

            // A fresh node is built and replaces the cache entry, so a root that OrderLine
            // returned earlier still holds the old node.
            MenuListNode regularityNode = AllocateCommand(AssignerRegularityHelper.LongLabel(regularity));
            Dictionary<int, int> displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            List<int> visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            int count = visibleDisplayNumbers.Count;
            for (int index = 0; index < count; index++)
            {
                int displayNumber = visibleDisplayNumbers[index];
                int regular = displayToRegular[displayNumber];
                string label = GetPathLabel(regularity, regular, displayNumber);

                // Each item shows the path label and triggers "Follow.IsMasterSelectedPath" for
                // that path's regularity and regular.
                var item = new SoftKeyFunctionMenuItem(label, "Follow.IsMasterSelectedPath",
                    regularity, regular, 0, AssignerFunctionLocation.SoftKey5, true, label, "");
                regularityNode.AddChild(new FunctionMenuListNode(item));
            }

            pathNodes[regularity] = MenuListExtensions.FragmentNodeItems(regularityNode, MaxItemsPerNode);
        }

        private void OnMenuChanged()
        {
            // Copying the delegate to a local variable keeps it from becoming null between the
            // check and the call.
            EventHandler handler = queryCache;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
