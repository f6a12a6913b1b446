/*
 * Keeps one process-wide set of ResourceTable functions, one per regularity and regular listed in
 * ExtractPackage, and tracks which one is selected. A selection can come from a function through
 * SaveStub, which reports it out through the MasterSelectedPath control. It can also come from
 * that control through OnDisplayChanged, which only updates the tables' ReduceStore flags. The
 * selected field is the shared state, and each path switches the previous table off as it takes
 * the new one. Tile switch events are passed through ReplaceToolbar to one control per screen.
 */
namespace GraphicsAssigner
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "PRIRORA")]
    public class PluginService
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MasterSelectedPathBlock", true);
        /// <summary>
        /// Created during type initialisation, before SortVector can return it, so the
        /// constructor's assignments happen once per process.
        /// </summary>
        private static readonly PluginService instance = new PluginService();
        private readonly AutoEventAssignerControl control;
        private ResourceTable selected;
        private readonly AutoEventAssignerControl screenSelectControl;
        private readonly List<AutoEventAssignerControl> screenSelectControls = new List<AutoEventAssignerControl>();
        private readonly Dictionary<RegularAndRegularity, ResourceTable> selectFunctions =
            new Dictionary<RegularAndRegularity, ResourceTable>();

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "PRIRORA")]
        private PluginService()
        {
            foreach (AssignerRegularity regularity in PRIRORA.UIConfig.StubQueueAspectToken.ExtractPackage)
            {
                foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
                {
                    this.selectFunctions[new RegularAndRegularity(regularity, regular)] = this.CreateSelectFunction(regularity, regular);
                }
            }
            control = new AutoEventAssignerControl("MasterSelectedPathBlockCtrl", AssignerRegularity.MasterSwitch);
            control.DisplayChanged += this.OnDisplayChanged;
            control.PrepareChanged += this.OnPrepareChanged;
            Assigner.TheAssigner.AssignByName(control, "MasterSelectedPath", AssignerRegularity.MasterConfiguration, 0, 0);

            // One screen-select control is created per Screen regular, and each is assigned to
            // "PathSelectToScreenSelect" at that regular.
            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Screen))
            {
                screenSelectControl = new AutoEventAssignerControl("PathSelectScreenSelectCtrl", AssignerRegularity.MasterSwitch);
                this.screenSelectControls.Add(screenSelectControl);
                Assigner.TheAssigner.AssignByName(screenSelectControl, "PathSelectToScreenSelect", AssignerRegularity.Screen, regular, 0);
            }
        }

        /// <summary>
        /// Re-sends the current selection when the control prepares; with nothing selected it sends
        /// nothing.
        /// </summary>
        private void OnPrepareChanged(object sender, PrepareEventArgs e)
        {
            if (this.selected != null)
            {
                this.control.Send(new RegularityRegularValueEventArgs(this.selected.Regularity, this.selected.Regular));
            }
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs regRegArgs = e as RegularityRegularValueEventArgs;
            if (regRegArgs == null)
            {
                return;
            }

            // An Invalid regularity from the control means deselection.
            if (regRegArgs.Regularity == AssignerRegularity.Invalid)
            {
                // The control port has been deselected, so deselect the PathSelect.
                if (this.selected != null)
                {
                    this.selected.ReduceStore = false;
                    this.selected = null;
                }
            }
            else
            {
                // ReduceStore is set directly rather than through AttachProject. The change
                // therefore shows on the table's displays without going back through SaveStub and
                // echoing to the control. If switcher is already selected, only the repeated set
                // happens, and the setter ignores it.
                ResourceTable switcher = this.UncheckRegistry(regRegArgs.Regularity, regRegArgs.Regular);
                switcher.ReduceStore = true;
                if (this.selected != switcher)
                {
                    if (this.selected != null)
                    {
                        this.selected.ReduceStore = false;
                    }
                    this.selected = switcher;
                }
            }
        }

        public ResourceTable UncheckRegistry(AssignerRegularity regularity, int regular)
        {
            ResourceTable out_newSwitcher;
            // Logs and returns null when the pair has no table.
            if (!this.selectFunctions.TryGetValue(new RegularAndRegularity(regularity, regular), out out_newSwitcher))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "No Selected Function exists for {0} {1}.", regularity, regular);
            }
            return out_newSwitcher;
        }

        private ResourceTable CreateSelectFunction(AssignerRegularity regularity, int regular)
        {
            ResourceTable newSelectedPassthrough = new ResourceTable(
                "IsMasterSelectedPath",
                regularity,
                regular,
                0,
                this);
            return newSelectedPassthrough;
        }

        /// <summary>
        /// Called by a ResourceTable when its selection changes, and always returns true, which
        /// lets the caller commit its ReduceStore. Selecting makes the function current, clears the
        /// previous one's flag, and sends the pair to the control even when the function was
        /// already current.
        /// </summary>
        public bool SaveStub(ResourceTable function, bool isSelected)
        {
            if (isSelected)
            {
                if (this.selected != function)
                {
                    ResourceTable oldSelectedPassthrough = this.selected;
                    this.selected = function;
                    if (oldSelectedPassthrough != null)
                    {
                        oldSelectedPassthrough.ReduceStore = false;
                    }
                }
                this.control.Send(new RegularityRegularValueEventArgs(function.Regularity, function.Regular));
            }
            else
            {
                // Must be false
                if (this.selected == function)
                {
                    this.selected = null;
                    this.control.Send(new RegularityRegularValueEventArgs(AssignerRegularity.Invalid, 0));
                }
            }
            return true;
        }

        /// <summary>
        /// Passes the same tile switch event to every screen-select control, in creation order.
        /// </summary>
        public void ReplaceToolbar(TileSwitchValueEventArgs args)
        {
            foreach (AutoEventAssignerControl uriCode in this.screenSelectControls)
            {
                uriCode.Send(args);
            }
        }

        public static PluginService SortVector()
        {
            return instance;
        }
    }
}
