/*
 * Builds "Path Select" assignment menus, with one submenu per configured regularity, and keeps
 * them current. The constructor sends path label changes and path number map changes through two
 * Batchers with a 500 ms delay. The batched handlers update labels in built submenus or rebuild
 * the affected submenus, then raise addressAvailable. RegisterEmulator starts label monitoring and
 * builds every submenu. UnregisterImage gathers the non-empty built submenus under a new top-level
 * node. regularityMenus is the state shared by the builder, the label updater and the assembler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.PathAssignmentMenu;

namespace ViewModel
{
    internal class BookmarkServiceDatabaseEditor : PathSettingsDatabaseEditor
    {
        #region Fields
        /// <summary>
        /// The regularities this editor serves; BuildRegularityMenu ignores any other regularity.
        /// </summary>
        private readonly AssignerRegularity[] regularities;
        /// <summary>
        /// Passed as the second argument to FragmentNodeItems when a submenu is stored.
        /// </summary>
        public const int variableHandle = 12;
        /// <summary>
        /// Delay in milliseconds given to both Batchers.
        /// </summary>
        private const int BatchDelayMilliseconds = 500;
        /// <summary>
        /// Latest built submenu per regularity. BuildRegularityMenu writes it, and UpdatePathLabel
        /// and UnregisterImage read it.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, MenuListNode> regularityMenus = new Dictionary<AssignerRegularity, MenuListNode>();

        public static readonly MenuListNode outputID = new PathAssignmentDestMenuListNode(new PathAssignmentDestMenuItem(
            "None", AssignerRegularity.None, 0, 0, ""));

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PathAssignmentMenuBuilder");

        #endregion Fields


    #region Constructor

        public BookmarkServiceDatabaseEditor(AssignerRegularity[] regularities)
        {
            this.regularities = regularities;
          
            MonitorPathLabelChanges();
            MonitorPathNumberMapChanges();
          
        }
        #endregion Constructor


        /// <summary>
        /// Make sure the path labels are accurate
        /// </summary>
        public void RegisterEmulator()
        {
            // Monitoring starts before the menus are built, so the labels read while building come
            // from the monitor.
            PathLabelsMonitor.MonitorRegularities(regularities);
            PrintPane();                  
        }

        public void PrintPane()
        {
            // Builds every submenu but does not raise addressAvailable, unlike the batched
            // handlers.
            foreach (AssignerRegularity regularity in regularities)
                BuildRegularityMenu(regularity);
        }

        /// <summary>
        /// Updates the path select assignment menu.
        /// CALLED FROM BATCHER.
        /// </summary>
        /// <param name="changedRegularities">All the changes along any regularity, though not every regularity,
        /// since the last batch.</param>
        private void OnPathNumberMapChangesBatched(AssignerRegularity[] changedRegularities)
        {
            // Duplicates are removed so each regularity is rebuilt once. Example: [A, B, A] traces
            // a count of 3 and rebuilds A and B.
            AssignerRegularity[] distinctRegularities = changedRegularities.Distinct().ToArray();
            // The check avoids formatting the regularity list when Information tracing is off.
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "Handling {0} batched path number map changes across regularities: {1}.",
                    changedRegularities.Length, distinctRegularities.AsString(false, true, " "));
            }

            foreach (AssignerRegularity regularity in distinctRegularities)
                BuildRegularityMenu(regularity);

            RaiseMenuChanged();
        }

        private void MonitorPathNumberMapChanges()
        {
            // The name is built from the runtime type, so a derived class gets its own batcher
            // names.
            string name = GetType().Name + ".PathNumberMapChange";
            
            var batcher = new Batcher<AssignerRegularity>(name, traceSource, OnPathNumberMapChangesBatched, BatchDelayMilliseconds);
            // Only the event's regularity is queued; the handler receives the batch as an array.
            PathNumMapViewModel.Instance.MapChanged += (sender, e) => batcher.AddData(e.Regularity);
        }

        private void MonitorPathLabelChanges()
        {
            string name = GetType().Name + ".PathLabelChange";
            var batcher = new Batcher<PathSpecifierEventArgs>(name, traceSource, OnPathLabelChangesBatched, BatchDelayMilliseconds);
            // The whole event args are queued, because the handler needs both regularity and
            // regular number.
            PathLabelsMonitor.PathLabelChanged += (sender, e) => batcher.AddData(e);
        }

        #region Batcher

        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            string label = PathLabelsMonitor.GetPathLabel(regularity, regular);
            MenuListNode node;
            // A label change for a regularity with no built submenu is dropped.
            if (regularityMenus.TryGetValue(regularity, out node))
            {
                node.UpdatePathSelectContextDisplay(regular, label);
            }

        }
        #endregion Batcher

        #region Help Methods

        /// <summary>
        /// Get the label for the path (i.e. "In 01", "Master Out L", etc.
        /// </summary>
        private string GetPathLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // With no label, the display number is used in invariant culture; display number 7
            // gives "7".
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ??
                displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Updates the submenu for a specific regularity.
        /// </summary>
        /// <param name="regularity">The regularity to process.</param>
        private void BuildRegularityMenu(AssignerRegularity regularity)
        {
            if (!regularities.Contains(regularity))
                return;

            // Only regularities with tone/ident/talkback injection that are not talkback, ident or
            // tone get a submenu. A skipped regularity keeps any submenu built earlier.
            if (!PathRegularityConfig.HasToneIdTbInject(regularity) ||
                PathRegularityConfig.IsTalkback(regularity) ||
                PathRegularityConfig.IsIdent(regularity) ||
                PathRegularityConfig.IsTone(regularity))
            {
                return;
            }

            MenuListNode remotingNode = IncreaseAssembly(regularity.LongLabel());
            Dictionary<int, int> displayToRegularNumbers =
                PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            IReadOnlyList<int> displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            // Walks the visible display numbers 1..count by position; requires each visible
            // number to be a key in the display-to-regular map.
            for (int index = 0, count = displayNumbers.Count, nextDisplayNumber = 1;
                nextDisplayNumber <= count;
                nextDisplayNumber += 1, index += 1)
            {
                // nextDisplayNumber only counts iterations; the actual display number is read by
                // position. A number missing from the map makes the Dictionary indexer throw
                // KeyNotFoundException, and the previous submenu stays stored.
                int displayNumber = displayNumbers[index];
                int regularNumber =
                    displayToRegularNumbers[displayNumber];
                PathAssignmentDestMenuItem settings = new PathAssignmentDestMenuItem(
                    GetPathLabel(regularity, regularNumber, displayNumber), regularity, regularNumber, 0, "");
                remotingNode.AddChild(new PathAssignmentDestMenuListNode(settings));
            }

            // Stores the result of FragmentNodeItems, not remotingNode itself, and replaces the
            // previous submenu for this regularity.
            regularityMenus[regularity] = remotingNode.FragmentNodeItems(displayNumbers, variableHandle);
        }

        /// <summary>
        /// Gets a copy of the Path Select assignment menu.
        /// </summary>
        /// <returns>Path Select assignment menu.</returns>
        public MenuListNode UnregisterImage()
        {
            // Each call builds a new top-level node, in the order of the regularities array.
            MenuListNode toplevelNode = IncreaseAssembly("Path Select");

            foreach (AssignerRegularity regularity in regularities)
            {
                MenuListNode node;
                // Leaves out regularities that were never built or whose submenu has no children.
                if (regularityMenus.TryGetValue(regularity, out node) &&
                    node.ReadOnlyChildren.Count > 0)
                {
                    toplevelNode.AddChild(node);
                }
            }

            return toplevelNode;
        }
        #endregion Help Methods

        #region Events

        private void OnPathLabelChangesBatched(PathSpecifierEventArgs[] changes)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.",
                changes.Length);
            // Duplicate changes are harmless, because UpdatePathLabel reads the current label from
            // the monitor each time.
            foreach (PathSpecifierEventArgs change in changes)
                UpdatePathLabel(change.Regularity, change.Regular);
            RaiseMenuChanged();
        }
        /// <summary>
        /// Event raised when one or several IO Path Assignment Chooser menu events are changed.
        /// </summary>
        public event EventHandler addressAvailable;
        private void RaiseMenuChanged()
        {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            EventHandler handler = addressAvailable;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion Events
    }
}
