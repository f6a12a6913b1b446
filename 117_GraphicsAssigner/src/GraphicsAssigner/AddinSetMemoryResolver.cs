using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    ///     Selector for a transition mode of busSelect.
    /// </summary>
    internal class AddinSetMemoryResolver : AssignerFunction
    {
        private readonly BusSelectFunction busSelectFunction;

        /// <summary>
        ///     Creates a new BusSelectSwitchFunction that selects a path function from a BusSelect function.
        /// </summary>
        public AddinSetMemoryResolver(string name, AssignerRegularity regularity, int regular, int index, BusSelectFunction busSelect)
            : base(
                name,
                regularity,
                regular,
                index,
                DisplayAs.State,
                LedValueEventArgs.Off,
                InputValidity.Valid,
                OutputValidity.Valid,
                DisplayUnits.Up,
                LedColourType.Off)
        {
            // The static legends array is declared below the constructor, but static initializers
            // run before any instance is built, so it is already set here.
            AddLegends(legends);
            busSelectFunction = busSelect;
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("BusSelectSwitchFunction");
        private static readonly string[] legends = { "Sel" };

        /// <summary>
        ///     Handles switch input that causes this function to be selected.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var switchValue = e as SwitchValueEventArgs;
            if (switchValue == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
                return;
            }
            // Only the press edges select this mode; releases and other switch events are ignored.
            if (switchValue.SwitchValue == SwitchEventType.On1Pressed || switchValue.SwitchValue == SwitchEventType.On2Pressed)
            {
                // Selection goes through the BusSelect function, which then calls back so every
                // mode's lamp is refreshed, not just this one.
                busSelectFunction.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular), false);
            }
        }

        /// <summary>
        ///     indicate whether this mode is selected, ensures selector is updated if selected by other mode
        /// </summary>
        public void ReplaceMenuItemAndJoinDirectory()
        {
            var current = busSelectFunction.CurrentSelection;
            // A mode counts as selected only when both regularity and regular match the current
            // selection.
            var isSelected = current.Regularity == Regularity && current.Regular == Regular;
            var evArgs = isSelected ? LedValueEventArgs.On : LedValueEventArgs.Off;
            // Called for every mode whenever the selection changes, so a mode picked from
            // elsewhere still turns its lamp off here.
            SendToDisplays(evArgs);
        }
    }
}
