/*
 * Switch function labelled "Sel" that, when pressed, selects its own Regularity and Regular in a
 * shared BusSelectFunction. Through SplitTreeNode it lights its LED only while that bus selection
 * matches its own pair.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    internal class DialogLoaderSymbolSite : AssignerFunction
    {
        private static readonly SeverityTraceSource logger =
            new SeverityTraceSource("BusSelectSwitchFunction");

        private static readonly string[] legends = new[] { "Sel" };

        private readonly BusSelectFunction busSelectFunction;

        public DialogLoaderSymbolSite(string name, AssignerRegularity regularity, int regular,
            int index, BusSelectFunction busSelect)
            : base(name, regularity, regular, index, DisplayAs.Switches, LedValueEventArgs.Off)
        {
            AddLegends(legends);
            busSelectFunction = busSelect;
        }

        protected override void Input(ValueEventArgs e)
        {
            var eAsSwitch = e as SwitchValueEventArgs;
            if (eAsSwitch == null)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
                return;
            }
            // Both press-down and press-up select; any other switch event leaves the selection
            // unchanged.
            if (eAsSwitch.SwitchValue == SwitchEventType.PressedDown ||
                eAsSwitch.SwitchValue == SwitchEventType.PressedUp)
            {
                busSelectFunction.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular));
            }
        }

        public void SplitTreeNode()
        {
            var selected = busSelectFunction.CurrentSelection;
            // For example, with this site at PerBay and 3, a current selection of PerBay and 3
            // sends On, while PerBay and 4 sends Off.
            var eventArgs =
                selected.Regularity == Regularity && selected.Regular == Regular
                    ? LedValueEventArgs.On
                    : LedValueEventArgs.Off;
            SendToDisplays(eventArgs);
        }
    }
}
