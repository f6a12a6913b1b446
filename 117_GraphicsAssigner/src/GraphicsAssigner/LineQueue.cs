/*
 * Follows the console's master fader path and, on a switch press, acts on the table for that path.
 * A helper control assigned to "MasterFaderPath" reports path changes, which are cached in two
 * fields. Input then looks up a ResourceTable by the cached regularity and regular through
 * PluginService.SortVector() and calls AttachProject(true) on it. Presses are ignored until a path
 * with non-zero regularity has been received.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigner Function that follows the master fader path
    /// and acts on it when the switch is toggled.
    /// </summary>
    public class LineQueue : AssignerFunction
    {
        /// <summary>
        /// Cached master fader path; both fields stay at their defaults (zero) until the first
        /// RegularityRegularValueEventArgs arrives.
        /// </summary>
        private int masterRegular;
        private AssignerRegularity masterRegularity;

        public LineQueue(string funcName, AssignerRegularity regularity, int regular, int strip = 0)
            : base(funcName, regularity, regular, strip, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            EventAssignerControl helperControl = new EventAssignerControl("SelectMasterFaderPathFn.Helper", regularity, regular, strip);
            helperControl.DisplayChanged += MasterFaderPathChanged;
            // The helper sits at this function's location but is bound to the per-console
            // "MasterFaderPath" at 0, 0, so every instance follows the same path.
            Assigner.TheAssigner.AssignByName(helperControl, "MasterFaderPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        }

        private void MasterFaderPathChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs r = e as RegularityRegularValueEventArgs;
            // Display events of any other type leave the cached path unchanged.
            if (r == null)
            {
                return;
            }
            masterRegular = r.Regular;
            masterRegularity = r.Regularity;
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs sa = e as SwitchValueEventArgs;
            // Only a Press acts; releases and other event types are dropped, and a zero regularity
            // means no path is known yet.
            if (sa == null || sa.SwitchValue != SwitchEventType.Press || masterRegularity == 0)
            {
                return;
            }
            // Both cached values are passed to UncheckRegistry, regularity before regular.
            ResourceTable table = PluginService.SortVector().UncheckRegistry(masterRegularity, masterRegular);
            table.AttachProject(true);
        }
    }
}
