/*
 * Builds one path-selection submenu per configured regularity and combines them into a "Path
 * Select" branch. The constructor subscribes to path label changes and to path number map changes
 * through two Batchers, so their handlers receive arrays of collected changes. Map changes rebuild
 * the affected regularity menus. Label changes only rename items in menus that already exist. Both
 * handlers end by raising activeQuery. Menus exist only after BuildPathLabelAssignerControls or
 * UpdatePathMenuItems has run or a map change has arrived. Until then, BuildPathSelectBranch
 * returns an empty branch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.PathAssignmentMenu;
using PRIRORA.ViewModel.MenuLists;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;

namespace ViewModel
{
    internal class PathTreeBuilderType : MenuProviderBuilderType
    {
        /// <summary>
        /// Used as the limit passed to FragmentNodeItems, both here and by
        /// ConnectionStreamBuilderType for its event branch.
        /// </summary>
        public const int AssignMoreTolerefMaximumDestinations = 12;
        /// <summary>
        /// Given to both Batchers as their delay argument.
        /// </summary>
        private const int BatchDelay = 500;

        private readonly AssignerRegularity[] regularities;
        private readonly PathLabelsMonitor pathLabelsMonitor;
        public static readonly MenuListNode NonePathNode = new PathAssignmentDestMenuListNode(new PathAssignmentDestMenuItem("None", AssignerRegularity.None, 0, 0, ""));
        /// <summary>
        /// Holds one built menu per regularity. A rebuild replaces the entry for that regularity,
        /// and a regularity that was never built or never passed the filters in BuildPathMenu has
        /// no entry.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, MenuListNode> regularityMenus = new Dictionary<AssignerRegularity, MenuListNode>();

        public PathTreeBuilderType(PathLabelsMonitor pathLabelsMonitor, AssignerRegularity[] regularities)
        {
            this.pathLabelsMonitor = pathLabelsMonitor;
            this.regularities = regularities;

            // Only subscribes here; no menu is built yet, so label or map changes that arrive
            // first are handled against whatever menus exist at that moment.
            HandlePathLabelChanges();
            HandlePathNumberMapChanges();
        }
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("PathAssignmentMenuBuilder", true);
        
        public void BuildPathLabelAssignerControls()
        {
            // The monitor's assigner controls are built before the menus, so the labels read while
            // building the menus come from the monitor after that step.
            this.pathLabelsMonitor.BuildPathLabelAssignerControls(this.regularities);
            UpdatePathMenuItems();
        }

        public void UpdatePathMenuItems()
        {
            foreach (var regularity in this.regularities)
            {
                BuildPathMenu(regularity);
            }
        }

        private void HandlePathNumberMapChanges()
        {
            var trigger = new Batcher<AssignerRegularity>(
               GetType().Name + ".PathNumberMapChange",
               Trace,
               this.HandleMapChanged,
               BatchDelay);
            // Only the regularity of each map change is queued; the menu for it is rebuilt from
            // the current map when the batch is handled.
            PathNumMapViewModel.Instance.MapChanged += (_, e) => trigger.AddData(e.Regularity);
        }

        private void HandleMapChanged(AssignerRegularity[] regularities)
        {
            // A batch can repeat a regularity. For example, [A, B, A] gives affectedRegs [A, B],
            // so each menu is rebuilt once while the trace still reports 3 changes.
            var affectedRegs = regularities.Distinct().ToArray();
            if (Trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                Trace.TraceEvent(TraceEventType.Information,0, "Handling {0} batched path number map changes across regularities: {1}.", regularities.Length, affectedRegs.AsString(false, true));

            foreach (var regularity in affectedRegs)
            {
                BuildPathMenu(regularity);
            }

            ActionPerformed();
        }

        private void HandlePathLabelChanges()
        {
            var trigger = new Batcher<PathSpecifierEventArgs>(
               GetType().Name + ".PathLabelChange",
               Trace,
               this.HandlePathLabelChanged,
               BatchDelay);
            this.pathLabelsMonitor.PathLabelChanged += (_, e) => trigger.AddData(e);
        }

        private void UpdatePathMenuItemLabel(AssignerRegularity parentName, int interfaceName)
        {
            string pathLabel = this.pathLabelsMonitor.GetPathLabel(parentName, interfaceName);
            // A label change for a regularity without a built menu is dropped; the label is picked
            // up the next time that menu is built.
            if (this.regularityMenus.TryGetValue(parentName, out MenuListNode view))
            {
                view.UpdatePathSelectDisplayName(interfaceName, pathLabel);
            }
        }

        private string GetControlPathString(AssignerRegularity regularity, int regular, int display)
        {
            // Falls back to the displayed number, not the regular one. For example, display 7
            // mapped to regular 3 with no label gives "7".
            return this.pathLabelsMonitor.GetPathLabel(regularity, regular) ?? display.ToString(CultureInfo.InvariantCulture);
        }

        private void BuildPathMenu(AssignerRegularity parentName)
        {
            // Regularities outside the configured list, or rejected by the config checks, return
            // early and keep any menu already stored for them.
            if (!this.regularities.Contains(parentName)) return;
            if (!PathRegularityConfig.HasToneIdTbInject(parentName) ||
                PathRegularityConfig.IsTalkback(parentName) ||
                PathRegularityConfig.IsIdent(parentName) ||
                PathRegularityConfig.IsTone(parentName)) return;

            var regularityMenu = MenuProviderBuilderType.SortCondition(parentName.LongLabel());

            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(parentName);

            // Order by the path's displayed number not the regular number
            var displayedPaths = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(parentName);
            var numPaths = displayedPaths.Count;
            // Items follow the order of the visible display numbers. For example, visible [3, 1]
            // gives the item for display 3 first, then the item for display 1, each carrying its
            // mapped regular number.
            for (int i = 1; i <= numPaths; i++)
            {
                var displayed = displayedPaths[i - 1];
                var regular = displayToRegular[displayed];
                var pathString= GetControlPathString(parentName, regular, displayed);
                var menuItem = new PathAssignmentDestMenuItem(pathString, parentName, regular, 0,"");
                
                var pathSelectPathNode = new PathAssignmentDestMenuListNode(menuItem);
                regularityMenu.AddChild(pathSelectPathNode);
            }
            // The menu is stored only after it is fragmented, so BuildPathSelectBranch and label
            // updates use the fragmented node.
            regularityMenus[parentName] = regularityMenu.FragmentNodeItems(AssignMoreTolerefMaximumDestinations);
        }

        public MenuListNode BuildPathSelectBranch()
        {
            // A new parent is created on every call, but it reuses the stored regularity menus as
            // children rather than copying them.
            var pathSelectBranch = MenuProviderBuilderType.SortCondition("Path Select");
            foreach (var regularity in this.regularities)
            {
                // Regularities with no menu or an empty menu are left out; the rest keep the order
                // of the regularities array.
                if (regularityMenus.TryGetValue(regularity, out MenuListNode regularityMenu) && regularityMenu.ReadOnlyChildren.Count > 0)
                {
                    pathSelectBranch.AddChild(regularityMenu);
                }
            }
            return pathSelectBranch;
        }

        private void HandlePathLabelChanged(PathSpecifierEventArgs[] pathSpecEvents)
        {
            Trace.TraceEvent(TraceEventType.Information,0, "Handling {0} batched path label changes.", pathSpecEvents.Length);
            // Events are not deduplicated. Each one re-reads the current label from the monitor,
            // so a repeated path receives the same label again.
            foreach (var pathSpecEvent in pathSpecEvents)
            {
                UpdatePathMenuItemLabel(pathSpecEvent.Regularity, pathSpecEvent.Regular);
            }

            ActionPerformed();
        }

        public event EventHandler activeQuery;

        private void ActionPerformed()
        {
            // Reading the delegate into a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler handler = this.activeQuery;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
