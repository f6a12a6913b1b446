/*
 * LED switch that, when pushed, asks a shared bus selector to select this function's regularity
 * and regular. It lights only while the selector's current selection matches both. ReduceAction
 * recomputes the LED and is not tied to any event here, so it has to be called from outside after
 * the selection changes.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;



namespace GraphicsAssigner
{
    internal class TeltanexTable : AssignerFunction
    {
        readonly DatabaseQueue busSelector;

        public TeltanexTable(string name, AssignerRegularity regularity, int regular, int index,
            DatabaseQueue busSelector)
            : base(name, regularity, regular, index, DisplayAs.kLedBlock, LedValueEventArgs.Off,
                  InputValidity.kInputOutputValid, OutputValidity.kAlwaysValid)
        {
            AddLegends("Sel");
            this.busSelector = busSelector;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusSelectSwitchFunction", true);

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;

            if (switchArgs == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Input() received unsupported value {0}.", e);
                return;
            }

            // Only kPushed and kGoodPush act. Any other switch event is ignored.
            if (switchArgs.SwitchValue == SwitchEventType.kPushed || switchArgs.SwitchValue == SwitchEventType.kGoodPush)
            {
                busSelector.EnableAssembly(Regularity, Regular);
            }
        }

        public void ReduceAction()
        {
            RegularAndRegularity selected = busSelector.DeployDeployment;
            // Both the regularity and the regular must match for the LED to be on.
            LedValueEventArgs led = (selected.Regularity == Regularity && selected.Regular == Regular) ? LedValueEventArgs.On : LedValueEventArgs.Off;
            SendToDisplays(led);
        }
    }
}
