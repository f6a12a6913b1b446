/*
 * A press or hold on this switch sets the shared BusSelectFunction to this function's own
 * regularity and regular. ExitCondition later compares the current selection with that pair and
 * lights or clears the LED. The LED starts off, and input does not refresh it, so the LED changes
 * only when ExitCondition is called.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    // Evaluates the selected bus select
    // Turns on indicator if the selected bus select is linked to the same action
    // CP300-1169
    internal class EmulatorTreeConditionSet : AssignerFunction
    {
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("BusSelectSwitchFunction");

        private static readonly string[] _legends =
        {
            "Sel"
        };

        private readonly BusSelectFunction _busSelectFunction;

        public EmulatorTreeConditionSet(string name, AssignerRegularity regularity, int regular, int index, BusSelectFunction busSelectFunction)
            : base(name, regularity, regular, index, DisplayAs.OnOffLed,
                LedValueEventArgs.Off, InputValidity.Assignment, OutputValidity.Display)
        {
            AddLegends(_legends);
            _busSelectFunction = busSelectFunction;
        }

        protected override void Input(ValueEventArgs e)
        {
            var switchValue = e as SwitchValueEventArgs;
            if (switchValue == null)
            {
                // Non-switch values are traced as errors and ignored.
                _trace.TraceEvent(TraceEventType.Error, 0, "Input() received unsupported value {0}.",
                    e);
                return;
            }

            // Only Press and Hold select this bus. Any other switch event, such as a release, does
            // nothing.
            if (switchValue.SwitchValue == SwitchEventType.Press || switchValue.SwitchValue == SwitchEventType.Hold)
            {
                _busSelectFunction.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular));
            }
        }

        public void ExitCondition ()
        {
            // Only the display is updated here. Selection changes happen only through Input.
            var selectedBusSwitch = _busSelectFunction.CurrentSelection;
            var ledValue = selectedBusSwitch.Regularity == Regularity
                               && selectedBusSwitch.Regular == Regular
                ? LedValueEventArgs.On
                : LedValueEventArgs.Off;
            SendToDisplays(ledValue);
        }
    }
}
