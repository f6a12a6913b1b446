/*
 * Builds the "Path Select" production automation menu for the Input, Program, Preview and Special
 * destinations. UncheckMethod requests label controls from the PathLabelsMonitor and builds one
 * cached node per destination. CheckMenuItem then puts the cached, non-empty nodes under a new
 * root. Two batching helpers handle changes: a map change rebuilds the affected destination nodes,
 * and a label change renames items in the nodes already cached. Both paths finish by raising
 * firstKeywords so that subscribers rebuild their menus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.ViewModel.ProductionAutomation;
using PRIRORA.ViewModel.SoftKeys;
using PRIRORA.UtilsLib;


namespace ViewModel
{
    /// <summary>
    /// Builds a production automation destination menu structure using
    /// commands extracted from a given <see cref="PathLabelsMonitor"/>.
    /// </summary>
    internal class TeltanexServerLayout : ReferenceTypeServerLayout
    {
        #region Fields
        /// <summary>
        /// Order matters: it sets the build order and the order of branches under "Path Select". It
        /// also acts as the filter for map changes.
        /// </summary>
        private static readonly AssignerRegularity[] DestinationRegularities;
        /// <summary>
        /// Passed to FragmentNodeItems when each destination node is built.
        /// </summary>
        public const int syncObjectCache = 12;
        private readonly PathLabelsMonitor _pathLabels;
        /// <summary>
        /// Batch interval given to both the map-change helper and the label-change helper.
        /// </summary>
        private const int BatchInterval = 500;
        private static readonly PRIRORA.Severity.SeverityTraceSource Tracer;
        private EventHandler _dataChanged = null;
        /// <summary>
        /// One entry per destination that passed the configuration checks. An entry is replaced as
        /// a whole on each rebuild and is absent until its first build.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, ProductionAutomationDestMenuNode> _regularityNodes =
            new Dictionary<AssignerRegularity, ProductionAutomationDestMenuNode>();
        #endregion

        #region constructor and initializers
        public TeltanexServerLayout(PathLabelsMonitor pathLabels)
        {
            _pathLabels = pathLabels;

            // Listeners are attached before any node is built. A label change that arrives before
            // UncheckMethod finds no cached node and is ignored. A map change that arrives first
            // builds that destination's node.
            addPathLabelListener();

            addMapListener();
        }


        static TeltanexServerLayout()
        {
            var regulars = Enumerable.Empty<AssignerRegularity>()
                .Concat(new[] { AssignerRegularity.Input });

            // Produces Input, Program, Preview, Special in that order.
            AssignerRegularity[] temp = regulars
                .Concat(new[] { AssignerRegularity.Program })
                .Concat(new[] { AssignerRegularity.Preview })
                .Concat(new[] { AssignerRegularity.Special })
                .ToArray();
            DestinationRegularities = temp;
            Tracer = new PRIRORA.Severity.SeverityTraceSource("ChannelSelectProductionAutomationMenuBuilder", true);

        }
        #endregion


        /// <summary>
        /// Until this runs, or until a map change builds a node, CheckMenuItem returns an empty
        /// "Path Select" root. Calling it again rebuilds every destination.
        /// </summary>
        public void UncheckMethod()
        {
            _pathLabels.BuildPathLabelAssignerControls(DestinationRegularities);
            enqueueItemsByRegularity();
        }

        private void enqueueItemsByRegularity()
        {
            foreach (var regularity in DestinationRegularities)
            {
                buildRegularityNode(regularity);
            }
        }


        /// <summary>
        /// Handles a path number map change for specified regularities.
        /// </summary>
        /// <param name="regularities">Regularities whose map changed.</param>
        private void handleMapChanges(AssignerRegularity[] regularities)
        {
            // Duplicates are removed so each regularity is rebuilt once per batch. For example,
            // the batch [Input, Input, Program] rebuilds Input and Program once each, while the
            // trace reports 3 changes.
            var uniqueRegularities = regularities.Distinct().ToArray();

            // Checked first so the regularity list is formatted only when information tracing is
            // on.
            if (Tracer.Switch.ShouldTrace(TraceEventType.Information))
            {
                Tracer.TraceEvent(TraceEventType.Information, 0,
                   "Handling {0} batched path number map changes across regularities: {1}.",
                   regularities.Length, ToolboxOptionsServerLayout.SearchPartition(uniqueRegularities, false, true));
            }

            foreach (var regularity in uniqueRegularities)
            {
                buildRegularityNode(regularity);
            }

            // Raised once per batch, even if every regularity in it was skipped by
            // buildRegularityNode.
            raiseDataChanged();
        }

        /// <summary>
        /// Adds a listener to respond to path number map changes in the model.
        /// </summary>
        private void addMapListener()
        {
            // The helper name includes the runtime type name, so trace output can tell subclasses
            // apart. Single map-change regularities are fed to it and arrive at handleMapChanges
            // as an array.
            var eventHandlerHelper = new CommandTypeServerLayout<AssignerRegularity>(GetType().Name + ".PathNumberMapChange", Tracer,
                handleMapChanges, BatchInterval);
            PRIRORA.ViewModel.PathNumMapViewModel.Instance.MapChanged += (sender, e) => eventHandlerHelper.ExitActivator(e.Regularity);
        }

        /// <summary>
        /// Adds a listener to respond to path label changes in the model.
        /// </summary>
        private void addPathLabelListener()
        {
            // Same batching as for map changes, except that the whole event argument is queued so
            // that both regularity and regular reach parsePathLabelChanges.
            var pathLabelChangedEventHelper = new CommandTypeServerLayout<PathSpecifierEventArgs>(GetType().Name + ".PathLabelChange", Tracer,
                parsePathLabelChanges, BatchInterval);
            _pathLabels.PathLabelChanged += (sender, e) => pathLabelChangedEventHelper.ExitActivator(e);
        }

        /// <summary>
        /// Renames in place and does not rebuild. A change for a destination with no cached node
        /// does nothing. A null label is passed on as it is; only formatLabel falls back to a
        /// number.
        /// </summary>
        private void updatePathLabel(AssignerRegularity regularity, int regular)
        {
            string pathLabel = _pathLabels.GetPathLabel(regularity, regular);

            ProductionAutomationDestMenuNode regularNode;
            if (_regularityNodes.TryGetValue(regularity, out regularNode))
            {
                PRIRORA.ViewModel.ProductionAutomation.Extension.UpdatePathSelectDisplayName(regularNode, regular, pathLabel);
            }
        }

        private string formatLabel(AssignerRegularity regularity, int regular, int display)
        {
            var pathLabel = _pathLabels.GetPathLabel(regularity, regular);

            // With no label, the display number is used, formatted invariantly: display 7 gives
            // "7".
            return pathLabel ?? display.ToString(CultureInfo.InvariantCulture);
        }

        private void buildRegularityNode(AssignerRegularity regularity)
        {
            // Map changes can report any regularity; only the four destinations are built.
            bool regularityIsRKS = DestinationRegularities.Contains(regularity);
            if (!regularityIsRKS)
                return;

            // When configuration rejects the regularity, the method returns before touching the
            // cache, so a node built earlier stays in place.
            if (!PRIRORA.UIConfig.RegistryManagerServerLayout.OpenStore(regularity) || PRIRORA.UIConfig.RegistryManagerServerLayout.SplitFile(regularity) ||
                PRIRORA.UIConfig.RegistryManagerServerLayout.HideServer(regularity) || PRIRORA.UIConfig.RegistryManagerServerLayout.ToggleReference(regularity)) { return; }


            var menuNode = ReferenceTypeServerLayout.QuoteReference(AssignerRegularityHelper.LongLabel(regularity));
            var MapViewer = PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer;

            // Get pairs of (display, regular)
            var displayToRegular = MapViewer.GetDisplayToRegular(regularity);
            var visibleDisplayNumbers = MapViewer.GetVisibleDisplayNumbers(regularity);
            // Only visible displays are counted, so hidden paths produce no menu items.
            var numDisplays = visibleDisplayNumbers.Count;

            // The count and the index both come from visibleDisplayNumbers, which is indexed
            // from 0; hidden paths get no entry.
            for (int display = 1; display <= numDisplays; display++)
            {
                // The value at position display - 1 is a visible display number. With visible
                // numbers [1, 2, 4], the third pass uses 4 to find the regular and as the fallback
                // label.
                var index = visibleDisplayNumbers[display - 1];
                var regular = displayToRegular[index];
                string pathLabel = formatLabel(regularity, regular, index);
                // The item carries the regularity and the mapped regular; the label comes from the
                // path label or the display number.
                var menuItem = new ProductionAutomationDestMenuItem(pathLabel, regularity, regular, 0, "");
                menuNode.AddChild(new ProductionAutomationDestMenuNode(menuItem));
            }

            // The fragmented node replaces any earlier entry, so CheckMenuItem and updatePathLabel
            // work on the latest build.
            _regularityNodes[regularity] = PRIRORA.ViewModel.ProductionAutomation.Extension.FragmentNodeItems(menuNode, syncObjectCache);
        }

        /// <summary>
        /// Builds a production automation destination menu based on the available path labels.
        /// </summary>
        /// <returns>Node holding the production automation destination menu structure.</returns>
        public ProductionAutomationDestMenuNode CheckMenuItem()
        {
            // A new root is made on each call, but the destination nodes under it are the cached
            // instances shared with updatePathLabel.
            var menuNode = ReferenceTypeServerLayout.QuoteReference("Path Select");

            ProductionAutomationDestMenuNode regularNode;
            foreach (var regularity in DestinationRegularities)
            {
                if (!_regularityNodes.TryGetValue(regularity, out regularNode))
                    continue;
                // Destinations with no visible paths are left out instead of showing as empty
                // branches.
                if (regularNode.ReadOnlyChildren.Count > 0)
                    menuNode.AddChild(regularNode);
            }

            return menuNode;
        }

        /// <summary>
        /// Handles path label changes.
        /// </summary>
        /// <param name="pathLabelChanges">Path label changes to be handled.</param>
        private void parsePathLabelChanges(PathSpecifierEventArgs[] pathLabelChanges)
        {
            // Logged without a ShouldTrace check, unlike the map-change handler.
            Tracer.TraceEvent(TraceEventType.Information, 0,
                "Handling {0} batched path label changes.", pathLabelChanges.Length);

            foreach (var pathLabelChange in pathLabelChanges)
            {
                // Each change reads the current label again, so a regular repeated in one batch
                // ends up with its latest label.
                updatePathLabel(pathLabelChange.Regularity, pathLabelChange.Regular);
            }

            // Raised once per batch after all renames are done.
            raiseDataChanged();
        }

        /// <summary>
        /// Event raised when any changes occur in this class's data. Subscribers should rebuild menus.
        /// </summary>
        public event EventHandler firstKeywords
        {
            // Lock-free add: the combined list is stored only if the field has not changed since
            // it was read; otherwise the loop retries.
            add
            {
                EventHandler current = this._dataChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var combined = (EventHandler)System.Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._dataChanged, combined, original);
                } while (current != original);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                EventHandler current = this._dataChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var removed = (EventHandler)System.Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._dataChanged, removed, original);
                } while (current != original);
            }
        }

        /// <summary>
        /// Raises the data changed event.
        /// </summary>
        private void raiseDataChanged()
        {
            
            // A local copy keeps the null check and the call on the same delegate.
            var handler = _dataChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
