/*
 * Provides an LED select button, with legend "Sel", for one regularity and regular pair on a
 * BusSelectFunction. Pressing or selecting it makes that pair the bus selection.
 * ReduceLineAndDisconnectNetwork sets the LED from whether the bus's current selection matches
 * this button.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    internal class DatabaseInfoConditionInfo : AssignerFunction
    {
        private static readonly SeverityTraceSource mSeverity = new SeverityTraceSource("BusSelectSwitchFunction");
        private readonly BusSelectFunction mBus;

        public DatabaseInfoConditionInfo(string name, AssignerRegularity regularity, int regular, int index, BusSelectFunction bus)
            : base(name, regularity, regular, index, DisplayAs.LED, LedValueEventArgs.Off,
            InputValidity.Both, OutputValidity.Both, DisplayUnits.Value, LedColourType.Undefined)
        {
            AddLegends(new[] { "Sel" });
            mBus = bus;
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs v = e as SwitchValueEventArgs;
            if (v == null)
            {
                // Non-switch input is traced as an error and otherwise ignored.
                mSeverity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
                return;
            }

            // Other switch events, such as a release, change nothing.
            if (v.SwitchValue == SwitchEventType.Pressed || v.SwitchValue == SwitchEventType.Selected)
            {
                mBus.SetRegularityRegular(Regularity, Regular);
            }
        }

        public void ReduceLineAndDisconnectNetwork()
        {
            RegularAndRegularity current = mBus.CurrentSelection;
            // Both parts must match. For example, a current selection with the same regular but a
            // different regularity leaves the LED off.
            LedValueEventArgs e = (current.Regularity == Regularity && current.Regular == Regular) ? LedValueEventArgs.On : LedValueEventArgs.Off;
            SendToDisplays(e);
        }
    }
}
