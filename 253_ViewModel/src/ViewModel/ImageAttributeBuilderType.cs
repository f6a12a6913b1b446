/*
 * Builds the soft-key menu trees for path selection, input-source selection and fixed channel-view
 * functions, using labels from PathLabelsMonitor with the display number as a fallback.
 * Path-select nodes are cached per regularity in pathSelectNodes; EnableAction or CheckSymbol
 * fills that cache, and EnableMemory assembles it into a root node. Path number map changes and
 * path label changes are both fed into batchers. Their callbacks rebuild or relabel the cached
 * nodes and then raise activeQuery once per batch. DeleteAssembly must run before input-select
 * labels can be updated, because it creates inputSelectNode.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;
using PathLabelsMonitor = PRIRORA.ViewModel.MenuLists.PathLabelsMonitor;

namespace ViewModel
{
    /// <summary>
    /// Builds a different menu for the Path Soft Key Menu based on path numbers.
    /// </summary>
    internal sealed class ImageAttributeBuilderType : MenuProviderBuilderType
    {
        /// <summary>
        /// Passed to FragmentNodeItems for both the input-select nodes and the path-select nodes.
        /// </summary>
        public const int lastSyncObject = 12;
        private readonly PathLabelsMonitor pathLabelsMonitor;
        private MenuListNode channelViewNode;
        private MenuListNode inputSelectNode;
        private const int BatchInterval = 500;
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("PathSoftKeyMenuBuilder", true);
        /// <summary>
        /// Written only by BuildPathSelectNode. A missing entry means that regularity has not been
        /// built yet, and both EnableMemory and UpdatePathLabel then skip it.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, MenuListNode> pathSelectNodes = new Dictionary<AssignerRegularity, MenuListNode>();
        /// <summary>
        /// Each entry becomes one Local, path-independent menu item, with the key as its display
        /// text and the value as its function name.
        /// </summary>
        private static readonly Dictionary<string, string> RoutingFunctions = new Dictionary<string, string>
        {
            { "Input", "SelectInput" },
            { "Mute Groups", "SelectMG" },
            { "VCA", "SelectVCA" },
            { "Fader/TB", "SelectFader" },
            { "Master", "SelectMaster" },
            { "Stem", "SelectStem" },
            { "Aux", "SelectAux" }
        };
        private static readonly Dictionary<string, string> ProcessingFunctions = new Dictionary<string, string>
        {
            { "EQ", "SelectEQ" },
            { "Dynamics", "SelectDynamics" },
            { "Pan", "SelectPanner" },
            { "Time", "SelectAllPassDelay" },
            { "Insert A", "SelectInsertA" },
            { "Insert B", "SelectInsertB" },
            { "Config", "SelectConfig" }
        };
        /// <summary>
        /// These items are added under every input path, targeting that path's regularity and
        /// regular at the Outside location.
        /// </summary>
        private static readonly Dictionary<string, string> InputSourceFunctions = new Dictionary<string, string>
        {
            { "Input A", "PressHold.SourceAIn" },
            { "Input B", "PressHold.SourceBIn" },
            { "Input B Toggle", "PressHold.SourceBInToggle" }
        };
        /// <summary>
        /// Evaluated once, at type initialization, so the Options flags are read only then. The
        /// order here sets the order of entries in EnableMemory. For example, with every option off
        /// the array is Input, Aux, Stem, Bus.
        /// </summary>
        private static readonly AssignerRegularity[] PathSelectRegularities = Enumerable.Empty<AssignerRegularity>()
                                                                             .Concat(new[] {AssignerRegularity.Input})
                                                                             .Concat(Options.Options.HasDryPaths ? new[] {AssignerRegularity.DryInput} : Enumerable.Empty<AssignerRegularity>())
                                                                             .Concat(new[] {AssignerRegularity.Aux})
                                                                             .Concat(Options.Options.HasDryPaths ? new[] {AssignerRegularity.DryAux} : Enumerable.Empty<AssignerRegularity>())
                                                                             .Concat(new[] {AssignerRegularity.Stem})
                                                                             .Concat(Options.Options.HasDryPaths ? new[] {AssignerRegularity.DryStem} : Enumerable.Empty<AssignerRegularity>())
                                                                             .Concat(new[] {AssignerRegularity.Bus})
                                                                             .Concat(Options.Options.HasDryPaths ? new[] {AssignerRegularity.DryBus} : Enumerable.Empty<AssignerRegularity>())
                                                                         .Concat(Options.Options.HasMatrices ? new[] {AssignerRegularity.Matrix} : Enumerable.Empty<AssignerRegularity>())
                                                                         .Concat(Options.Options.HasTalkbackPaths ? new[] {AssignerRegularity.Talkback} : Enumerable.Empty<AssignerRegularity>())
                                                                         .Concat(Options.Options.HasSoloBussesAndChans ? new[] {AssignerRegularity.SoloBus} : Enumerable.Empty<AssignerRegularity>())
                                                                         .Concat(Options.Options.HasTrackBusPaths ? new[] {AssignerRegularity.TrackBus} : Enumerable.Empty<AssignerRegularity>())
                                                                         .Concat(Options.Options.HasMixMinusPaths ? new[] {AssignerRegularity.MixMinus} : Enumerable.Empty<AssignerRegularity>())
                                                                         .ToArray();

        /// <summary>
        /// The regularities that get an Input Select submenu: Input, plus DryInput when dry paths
        /// exist.
        /// </summary>
        private static readonly AssignerRegularity[] InputSelectRegularities = Enumerable.Empty<AssignerRegularity>()
                                                                          .Concat(new[] {AssignerRegularity.Input})
                                                                          .Concat(Options.Options.HasDryPaths ? new[] {AssignerRegularity.DryInput} : Enumerable.Empty<AssignerRegularity>())
                                                                      .ToArray();

        /// <summary>
        /// Subscribing here means label and map changes are batched from construction on, even
        /// before any menu has been built.
        /// </summary>
        public ImageAttributeBuilderType(PathLabelsMonitor pathLabelsMonitor)
        {
            this.pathLabelsMonitor = pathLabelsMonitor;
            SubscribeToPathLabelChanges();
            SubscribeToPathNumberMapChanges();
        }

        public void EnableAction()
        {
            // This throws if the monitor's controls were already built, so EnableAction can run
            // only once per monitor.
            pathLabelsMonitor.BuildPathLabelAssignerControls(PathSelectRegularities);
            CheckSymbol();
        }

        private void SubscribeToPathNumberMapChanges()
        {
            var signalName = GetType().Name + ".PathNumberMapChange";
            var batcher = new PRIRORA.UtilsLib.Batcher<AssignerRegularity>(signalName,
                                                          traceSource,
                                                          HandlePathNumberMapChanges,
                                                          BatchInterval);
            // The handler only queues the regularity; the actual rebuild happens later, in
            // HandlePathNumberMapChanges.
            PathNumMapViewModel.Instance.MapChanged += (sender, p) =>
                                                       {
                                                           batcher.AddData(p.Regularity);
                                                       };
        }

        private void HandlePathNumberMapChanges(AssignerRegularity[] regularities)
        {
            // One batch can hold many changes to the same regularity. For example, Input, Input,
            // Aux is reported as 3 changes but rebuilds only Input and Aux, once each.
            var distinctRegularities = regularities.Distinct().ToArray();

            // The check skips building the AsString text when Information tracing is off.
            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Handling {0} batched path number map changes across regularities: {1}.", regularities.Length, distinctRegularities.AsString());
            }

            foreach (var regularity in distinctRegularities)
            {
                // Regularities outside PathSelectRegularities are ignored inside
                // BuildPathSelectNode.
                BuildPathSelectNode(regularity);
            }

            // A single menu-changed notification covers the whole batch.
            OnMenuChanged();
        }

        /// <summary>
        /// Waits for path label changes and coalesces them into reasonable bursts.
        /// </summary>
        private void SubscribeToPathLabelChanges()
        {
            var signalName = GetType().Name + ".PathLabelChange";
            var batcher = new PRIRORA.UtilsLib.Batcher<PathSpecifierEventArgs>(signalName,
                                                          traceSource,
                                                          HandlePathLabelChanges,
                                                          BatchInterval);
            pathLabelsMonitor.PathLabelChanged += (sender, p) =>
                                          {
                                              batcher.AddData(p);
                                          };
        }

        /// <summary>
        /// Fired when the pathLabel assigner controls change.
        /// </summary>
        private void HandlePathLabelChanges(PathSpecifierEventArgs[] changes)
        {
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Handling {0} batched path label changes.", changes.Length);

            // Changes are not deduplicated here, but each update reads the current label, so a
            // repeated path simply ends with its latest label.
            foreach (var pathSpecifierEventArgs in changes)
            {
                UpdatePathLabel(pathSpecifierEventArgs.Regularity, pathSpecifierEventArgs.Regular);
            }
            OnMenuChanged();
        }

        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            // The label is read now rather than taken from the event, and it may be null if none
            // is stored.
            var label = pathLabelsMonitor.GetPathLabel(regularity, regular);
            if (pathSelectNodes.TryGetValue(regularity, out var node))
            {
                node.UpdatePathSelectDisplayName(regular, label);
            }
            // inputSelectNode stays null until DeleteAssembly has run, and only input-type
            // regularities appear under it.
            if (InputSelectRegularities.Contains(regularity) && inputSelectNode != null)
            {
                inputSelectNode.UpdateInputSelectDisplayName(regularity, regular, label);
            }
        }

        /// <summary>
        /// Returns the path label for the given AssignerRegularity and
        /// (display) path number
        /// </summary>
        private string GetPathDisplayName(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // Falls back to the display number, formatted in the invariant culture. For example, a
            // path with no label shown as display number 3 gets the text "3".
            return pathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the root node for the entire soft key menu structure
        /// </summary>
        public PRIRORA.UIFramework.MenuListNode DeleteAssembly()
        {
            // Each call builds a new Path Functions and Input Select tree and replaces
            // inputSelectNode, so later label updates reach only the newest input-select tree.
            var node = SortCondition("Path Functions");
            inputSelectNode = SortCondition("Input Select");
            foreach (var n in InputSelectRegularities.Select(BuildInputSelectNode))
            {
                inputSelectNode.AddChild(n);
            }
            node.AddChild(inputSelectNode);
            // The channel-view subtree does not depend on any path, so it is built once and reused
            // by later calls.
            if (channelViewNode == null)
            {
                channelViewNode = BuildChannelViewNode();
            }
            node.AddChild(channelViewNode);
            return node;
        }
		
        /// <summary>
        /// Returns the select node in the settings menu for the given regularity
        /// </summary>
        private MenuListNode BuildInputSelectNode(AssignerRegularity regularity)
        {
            var node = SortCondition(regularity.LongLabel());
            // Maps display numbers to regular numbers, and lists the visible display numbers in
            // menu order.
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            var pathCount = visibleDisplayNumbers.Count;

            // Iterates over every visible display number; each one must be a key in the map.
            for (var i = 1; i <= pathCount; ++i)
            {
                // pathNumber = Display Path Number
                var pathNumber = visibleDisplayNumbers[i-1];
                // regular = Regular Path Number
                var regular = displayToRegular[pathNumber];
                // For example, if the visible display numbers are 1, 2 and 4 and display number 4
                // maps to regular 7, the third entry is labelled from regular 7, with "4" as the
                // fallback text.
                var pathLabel = GetPathDisplayName(regularity, regular, pathNumber);
                var pathNode = SortCondition(pathLabel);

                foreach (var kvp in InputSourceFunctions)
                {
                    // Every input path gets one item per InputSourceFunctions entry, with the path
                    // label as extra text.
                    pathNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(kvp.Key, kvp.Value,
                                                                                           regularity, regular,
                                                                                           0, AssignerFunctionLocation.Outside, true,
                                                                                           pathLabel, "")));
                }
                node.AddChild(pathNode);
            }

            return node.FragmentNodeItems(lastSyncObject);
        }

        /// <summary>
        /// Returns the sub-node in the menu for the special channel-view cases
        /// </summary>
        private static MenuListNode BuildChannelViewNode()
        {
            // Every item here uses AssignerRegularity.None, regular 0 and the Local location, so
            // these functions act on no particular path.
            var node = SortCondition("Channel View");

            var routingNode = SortCondition("Routing");
            
            foreach (var item in RoutingFunctions)
            {
                routingNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.Key, item.Value,
                                                                                          AssignerRegularity.None, 0,
                                                                                          0, AssignerFunctionLocation.Local, false, "", "")));
            }

            node.AddChild(routingNode);

            var processingNode = SortCondition("Processing");

            foreach (var kvp in ProcessingFunctions)
            {
                processingNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(kvp.Key, kvp.Value,
                                                                                          AssignerRegularity.None, 0,
                                                                                          0, AssignerFunctionLocation.Local, false, "", "")));
            }

            node.AddChild(processingNode);

            return node;
        }
	    
        /// <summary>
        /// Returns the node in the function menu corresponding to user-assignable soft key functions.
        /// </summary>
        public PRIRORA.UIFramework.MenuListNode EnableMemory()
        {
            // Live-family consoles title this root "Path Select"; all others title it "Path
            // Functions".
            var menuListNode = Options.Options.IsLiveFamily ? SortCondition("Path Select") : SortCondition("Path Functions");

            foreach (var regularity in PathSelectRegularities)
            {
                // Regularities that are not yet built, or whose cached node has no children, are
                // left out. The rest keep the PathSelectRegularities order.
                if (pathSelectNodes.TryGetValue(regularity, out var node) && node.ReadOnlyChildren.Count > 0)
                {
                    menuListNode.AddChild(node);
                }
            }

            return menuListNode;
        }

        /// <summary>
        /// Rebuilds the cached node for every supported regularity, reading the current map and
        /// labels.
        /// </summary>
        public void CheckSymbol()
        {
            foreach (var regularity in PathSelectRegularities)
            {
                BuildPathSelectNode(regularity);
            }
        }

        private void BuildPathSelectNode(AssignerRegularity regularity)
        {
            // Map-change events can name any regularity; one that is not in
            // PathSelectRegularities, such as Output, gets no node.
            var supported = PathSelectRegularities.Contains(regularity);

            if (!supported)
            {
                return;
            }

            var node = SortCondition(regularity.LongLabel());
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            var pathCount = visibleDisplayNumbers.Count;

            for (var i = 1; i <= pathCount; ++i)
            {
                // pathNumber = Display Path Number
                var pathNumber = visibleDisplayNumbers[i-1];
                // regular = Regular Path Number
                var regular = displayToRegular[pathNumber];
                var pathLabel = GetPathDisplayName(regularity, regular, pathNumber);
                // The item's display text is the path label, and it targets this path's regularity
                // and regular at the Local location.
                var item = new SoftKeyFunctionMenuItem(pathLabel, "Follow.IsMasterSelectedPath", regularity, regular,
                                                       0, AssignerFunctionLocation.Local, true,
                                                       pathLabel, "");
                node.AddChild(new FunctionMenuListNode(item));
            }

            // Replaces the cached entry, so only EnableMemory calls made after this point include
            // the new node.
            pathSelectNodes[regularity] = node.FragmentNodeItems(lastSyncObject);
        }
	    
        public event EventHandler activeQuery;

        private void OnMenuChanged()
        {
            // The local copy guards against the handler list becoming null between the check and
            // the call.
            var handler = activeQuery;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
