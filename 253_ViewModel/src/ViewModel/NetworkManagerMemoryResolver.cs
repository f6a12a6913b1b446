using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.ViewModel.PathAssignmentMenu;
using PRIRORA.ViewModel.Versioning;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Provides the menu items for the path select part of the path assignment menu.  It observes the path number maps and the user-configured
    /// path labels, and uses those to construct a menu tree for each of the regularities it was created for.
    /// 
    /// The menu returned by GetPathSelectMenu has the title "Path Select" and holds the menu of each of those regularities that has entries.
    /// </summary>
    internal class NetworkManagerMemoryResolver : MenuItemAttributeMemoryResolver
    {
        /// <summary>
        /// Menus are split into pages of at most this many entries.
        /// </summary>
        public const int MaxItemsPerMenu = 12;

        /// <summary>
        /// Delay in milliseconds used to batch label and path number map changes.
        /// </summary>
        private const int BatchDelay = 500;

        private readonly Dictionary<AssignerRegularity, PRIRORA.UIFramework.MenuListNode>
            _menuNodes = new Dictionary<AssignerRegularity, PRIRORA.UIFramework.MenuListNode>();
        /// <summary>
        /// Creates an instance for building path select menu and subscribes to monitors relevant to that task.
        /// </summary>
        /// <param name="regularities">The regularities for the menu lists this menu builder will create.</param>
        public NetworkManagerMemoryResolver(AssignerRegularity[] regularities)
        {
            // Set before subscribing so batched handlers always see the regularity list.
            _defaultRegularities = regularities;
            SubscribeToPathLabelChanges();
            SubscribeToPathNumberMapChanges();
        }
        #region data elements & initialization
        private readonly AssignerRegularity[] _defaultRegularities;

        public static readonly PRIRORA.UIFramework.MenuListNode None =
            new PathAssignmentDestMenuListNode(new PathAssignmentDestMenuItem("None", AssignerRegularity.Null, 0, 0, ""));

        private static readonly SeverityTraceSource SourceCache = new SeverityTraceSource("PathAssignmentMenuBuilder");
        #endregion data elements & initialization

        #region public methods

        /// <summary>
        /// Starts monitoring the path labels of the regularities and builds their menus.
        /// </summary>
        public void StartMonitoring()
        {
            PathLabelsMonitor.MonitorRegularities(_defaultRegularities);
            RebuildAllMenus();
        }

        public void RebuildAllMenus()
        {
            foreach (AssignerRegularity rgl in _defaultRegularities)
            {
                RebuildMenu(rgl);
            }
        }


        #endregion public methods

        #region event handlers
        private void HandlePathNumberMapChanges(PRIRORA.NetworkTypes.AssignerRegularity[] regularities)
        {
            // A batch can repeat a regularity; each is rebuilt once, while the trace still reports
            // the raw count.
            var uniqueRegularities = regularities.Distinct().ToArray();
            if (SourceCache.Switch.ShouldTrace(TraceEventType.Information))
            {
                SourceCache.TraceEvent(TraceEventType.Information, 0, @"Handling {0} batched path number map changes across regularities: {1}.", regularities.Length,
                    uniqueRegularities.AsString(false, true, " "));
            }
            foreach (var reg in uniqueRegularities)
            {
                RebuildMenu(reg);
            }
            RaiseMenuChangedEvent();
        }

        /// <summary>
        /// Labels are updated in place on existing nodes, without rebuilding the menus.
        /// </summary>
        private void HandleFlowLabelChanges(PathSpecifierEventArgs[] e)
        {
            SourceCache.TraceEvent(TraceEventType.Information, 0, @"Handling {0} batched path label changes.", e.Length);
            foreach (var batch in e)
            {
                UpdatePathLabel(batch.Regularity, batch.Regular);
            }
            RaiseMenuChangedEvent();
        }
        #endregion event handlers

        #region subscription maintenance
        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            string pathLabel = PathLabelsMonitor.GetPathLabel(regularity, regular);
            // Regularities whose menu has not been built are skipped.
            if (_menuNodes.TryGetValue(regularity, out PRIRORA.UIFramework.MenuListNode source))
            {
                source.UpdatePathSelectContextDisplay(regular, pathLabel);
            }
        }


        private string GetMenuItemLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // Falls back to the display number as an invariant-culture string when the path has no
            // label.
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        private void RebuildMenu(AssignerRegularity rgl)
        {
            // Ignores regularities this instance was not created for, even when a map change
            // reports them.
            if (!_defaultRegularities.Contains(rgl)) { return; }

            // Regularities without tone, ident or talkback inject support, and the talkback, ident
            // and tone regularities themselves, get no menu; any earlier menu for them is kept.
            if (!PathRegularityConfig.HasToneIdTbInject(rgl) ||
                PathRegularityConfig.IsTalkback(rgl) ||
                PathRegularityConfig.IsIdent(rgl) ||
                PathRegularityConfig.IsTone(rgl)) { return; }

            PRIRORA.UIFramework.MenuListNode node = MenuItemAttributeMemoryResolver.DisposeBitmap(PRIRORA.NetworkTypes.AssignerRegularityHelper.LongLabel(rgl));

            Dictionary<int, int> displayToRegularDictionary =
                PathNumMapViewer.TheViewer.GetDisplayToRegular(rgl);

            // Iterate over the visible display numbers and look up the corresponding regular values in the path map.
            IReadOnlyList<int> displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(rgl);
            // Assumes each visible display number is a key of the map.
            int displayCount = displayNumbers.Count;
            for (int i = 1; i <= displayCount; i++)
            {
                int displayNumber = displayNumbers[i - 1];
                int regularNumber = displayToRegularDictionary[displayNumber];
                var pathEntry = new PathAssignmentDestMenuItem(GetMenuItemLabel(rgl, regularNumber, displayNumber), rgl, regularNumber, 0, "");
                node.AddChild(new PathAssignmentDestMenuListNode(pathEntry));
            }

            // Replaces the previous menu for this regularity, paged into groups of
            // MaxItemsPerMenu.
            _menuNodes[rgl] = node.FragmentNodeItems(MaxItemsPerMenu);
        }

        public PRIRORA.UIFramework.MenuListNode GetPathSelectMenu()
        {
            PRIRORA.UIFramework.MenuListNode pathSelect = MenuItemAttributeMemoryResolver.DisposeBitmap("Path Select");
            foreach (AssignerRegularity rgl in _defaultRegularities)
            {
                if (_menuNodes.TryGetValue(rgl, out PRIRORA.UIFramework.MenuListNode node))
                {
                    // Regularities whose menu is empty are left out of Path Select.
                    if (node.ReadOnlyChildren.Count > 0)
                    {
                        pathSelect.AddChild(node);
                    }
                }
            }
            return pathSelect;
        }

        private void SubscribeToPathLabelChanges()
        {
            var monitor = new PathLabelChangeHandler();
            // The key includes the type name so batches of different builders stay apart.
            string batchKey = GetType().Name + ".PathLabelChange";
            monitor.batcher = new Batcher<PathSpecifierEventArgs>(batchKey, SourceCache,
                HandleFlowLabelChanges, BatchDelay);
            PathLabelsMonitor.PathLabelChanged += monitor.OnPathLabelChanged;
        }

        /// <summary>
        /// Subscribes to path number map changes, batching them so that the affected menus are rebuilt once per batch.
        /// </summary>
        private void SubscribeToPathNumberMapChanges()
        {


            var monitor = new PathNumberMapChangeHandler();
            string batchKey = GetType().Name + ".PathNumberMapChange";
            monitor.batcher = new Batcher<AssignerRegularity>(batchKey, SourceCache,
                HandlePathNumberMapChanges, BatchDelay);
            PRIRORA.ViewModel.PathNumMapViewModel.Instance.MapChanged += monitor.OnMapChanged;
        }
        #endregion subscription maintenance

        public event EventHandler MenuChanged;

        private void RaiseMenuChangedEvent()
        {
            EventHandler handler = MenuChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Encapsulates data flow batching to collect and process many consecutive RebuildMenu messages as a single request to minimize load and thread synchronization effects
        /// </summary>
        private sealed class PathNumberMapChangeHandler
        {
            public Batcher<PRIRORA.NetworkTypes.AssignerRegularity> batcher;

            /// <summary>
            /// Queues the provided path map change for delayed processing with similar requests prior to rebuilding the affected menus
            /// </summary>
            /// <param name="sender">The ignored sender</param>
            /// <param name="e">The regularity that has had one or more path changes</param>
            internal void OnMapChanged(object sender, AssignerRegularityEventArgs e)
            {
                batcher.AddData(e.Regularity);
            }
        }

        /// <summary>
        /// Encapsulates data flow batching to collect and process many consecutive UpdatePathLabel messages as a single request to minimize load and thread synchronization effects
        /// </summary>
        private sealed class PathLabelChangeHandler
        {
            public Batcher<PathSpecifierEventArgs> batcher;

            /// <summary>
            /// Queues the provided path label change for delayed processing with similar requests prior to updating the affected menus
            /// </summary>
            /// <param name="sender">The ignored sender</param>
            /// <param name="e">The regularity and path pair that has experienced a label change</param>
            internal void OnPathLabelChanged(object sender, PathSpecifierEventArgs e)
            {
                batcher.AddData(e);
            }
        }
    }
}
