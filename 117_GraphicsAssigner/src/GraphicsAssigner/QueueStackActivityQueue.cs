/*
 * Bus-select switch with a "Sel" legend. An immediate press or release makes this function's
 * regularity and regular the current bus selection. QuoteDirectory lights the LED only while that
 * selection matches. Input does not touch the LED, so the LED changes only when QuoteDirectory is
 * called.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace GraphicsAssigner
{
    internal class QueueStackActivityQueue : AssignerFunction
    {
        private readonly BusSelectFunction busSelectFunction;
        public QueueStackActivityQueue(string name, AssignerRegularity regularity, int regular, int index, BusSelectFunction busSelect) : base(name, regularity, regular, index, DisplayAs.LedLight, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.NotApplicable, LedColourType.NoColours)
        {
            // legends is declared below, but it is static, so it is initialised before any
            // constructor runs.
            AddLegends(legends);
            busSelectFunction = busSelect;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusSelectSwitchFunction");
        private static readonly string[] legends = { "Sel" };

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs buttonStatus = e as SwitchValueEventArgs;
            if (buttonStatus == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
                return;
            }

            // Both edges set the same value, so one press and release writes the selection twice.
            // Other switch event types are ignored.
            if ((buttonStatus.SwitchValue == SwitchEventType.ReleaseImmediateEvent) ||
                (buttonStatus.SwitchValue == SwitchEventType.PressImmediateEvent))
            {
                busSelectFunction.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular));
            }
        }

        public void QuoteDirectory()
        {
            RegularityRegularValueEventArgs currentSelection = busSelectFunction.CurrentSelection;
            LedValueEventArgs ledValue =
                (currentSelection.Regularity == Regularity) && (currentSelection.Regular == Regular)
                ? LedValueEventArgs.On
                : LedValueEventArgs.Off;
            SendToDisplays(ledValue);
        }
    }
}
