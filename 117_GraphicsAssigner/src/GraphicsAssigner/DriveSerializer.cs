/*
 * A two-state LED function with the legend "Sel". It selects its own regularity and regular on a
 * shared BusSelectFunction and shows whether it is the current selection. Input only changes the
 * bus selection. The LED is refreshed only when UpdateNodeAndClearCommand is called, so that call
 * has to follow a selection change before the LED shows it.
 */
namespace GraphicsAssigner {
    internal class DriveSerializer : PRIRORA.AssignerLib.AssignerFunction  {
        private readonly PRIRORA.GraphicsAssignerLib.BusSelectFunction _busSelectFunction;


        public DriveSerializer(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, int index,
            PRIRORA.GraphicsAssignerLib.BusSelectFunction busSelectFunction)
            : base (name, regularity, regular, index, PRIRORA.NetworkTypes.DisplayAs.TwoStateLed, 
            PRIRORA.NetworkTypes.LedValueEventArgs.Off, PRIRORA.NetworkTypes.InputValidity.Unvalidated, PRIRORA.NetworkTypes.OutputValidity.Unvalidated, PRIRORA.NetworkTypes.DisplayUnits.Hex, 
            PRIRORA.NetworkTypes.LedColourType.Yellow, true)
        {
            AddLegends(new[] { "Sel" });
            _busSelectFunction = busSelectFunction;
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource("BusSelectSwitchFunction", true);

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e) {
            var valueEventArgs = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;
            // Anything other than a switch value is logged as an error and ignored.
            if (valueEventArgs == null) {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
                return;
            }
            // Only ReleaseData and On make a selection. Other switch events, such as Press or Off,
            // do nothing.
            if (valueEventArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.ReleaseData ||
                valueEventArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.On) {
                    _busSelectFunction.SetRegularityRegular(Regularity, Regular);
            }
        }

        public void UpdateNodeAndClearCommand() {
            var selection = _busSelectFunction.CurrentSelection;
            // Both fields must match, so the same regular under another regularity leaves the LED
            // off.
            PRIRORA.NetworkTypes.LedValueEventArgs value =
                (selection.Regularity == Regularity && selection.Regular == Regular)
                ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off;
            SendToDisplays(value);
        }
    }
}
