/*
 * Acts as a select switch for one bus: pressing it makes the shared bus select function choose
 * this switch's regularity and regular, and ToggleBitmap lights the switch only while that
 * function's current selection matches it. Several such switches can hold the same
 * BusSelectFunction, and each refreshes its own LED by comparing against the shared selection.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.GraphicsAssignerLib;

namespace GraphicsAssigner
{
    internal class BusSelectSwitchFunction : AssignerFunction
    {
        private readonly BusSelectFunction busSelectFunction;

        public BusSelectSwitchFunction(string name, AssignerRegularity regularity, int regular, int index, BusSelectFunction selFunction)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            AddLegends(legends);
            busSelectFunction = selFunction;
        }

        #region Implementation

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusSelectSwitchFunction");

        /// <summary>
        /// The single legend shown on the switch, added in the constructor.
        /// </summary>
        private static readonly string[] legends = new[] { "Sel" };

        /// <summary>
        /// Non-switch values are traced as errors and dropped; a press passes this switch's own
        /// regularity and regular to the bus select function as the new selection.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchEvent = e as SwitchValueEventArgs;

            if (switchEvent == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                           "Input() received unsupported value {0}.", e);
                return;
            }

            if (switchEvent.SwitchValue == SwitchEventType.Press ||
                switchEvent.SwitchValue == SwitchEventType.Press)
                busSelectFunction.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular), false);
        }

        /// <summary>
        /// Show on the displays whether the Bus Select function is currently selecting this bus function.
        /// </summary>
        public void ToggleBitmap()
        {
            RegularityRegularValueEventArgs re = busSelectFunction.CurrentSelection;
            // Both parts must match, so a switch with the same regular but another regularity
            // stays off.
            LedValueEventArgs bitmapEvent = (re.Regularity == Regularity && re.Regular == Regular) ? LedValueEventArgs.On : LedValueEventArgs.Off;
            SendToDisplays(bitmapEvent);
        }

        #endregion Implementation
    }
}
