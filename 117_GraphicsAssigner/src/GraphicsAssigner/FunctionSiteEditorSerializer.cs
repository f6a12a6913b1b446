using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace GraphicsAssigner
{
    /// <summary>
    /// Reflects the Bus Select inputs - is lit if it is assigned
    /// </summary>
    class FunctionSiteEditorSerializer : AssignerFunction
    {
        /// <summary>
        /// The trace source name differs from the class name, so trace filters must use this
        /// string.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusSelectSwitchFunction");
        private static readonly string[] legends = new string[] { "Sel" };
        private readonly BusSelectFunction busSelectFunction;

        /// <summary>
        /// Constructor
        /// </summary>
        public FunctionSiteEditorSerializer( string featureName,
                                AssignerRegularity regularity,
                                int fbIndex,
                                int functionIndex,
                                BusSelectFunction busSelect )
            : base(featureName, regularity, fbIndex, functionIndex, DisplayAs.Push, LedValueEventArgs.Off,
                    InputValidity.Set, OutputValidity.Set, DisplayUnits.Text, LedColourType.Amber, true)
        {
            AddLegends(legends);
            busSelectFunction = busSelect;
        }

        /// <summary>
        /// Handle input values
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // Only switch events are handled; any other value type is traced as an error and
            // dropped.
            SwitchValueEventArgs value = e as SwitchValueEventArgs;
            if (value == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
                return;
            }

            // Update the select function if the pressed function has been released
            if(value.SwitchValue == SwitchEventType.Released || value.SwitchValue == SwitchEventType.DoubleReleased)
            {
                // This switch's own regularity and regular become the bus selection.
                busSelectFunction.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular));
            }
        }

        /// <summary>
        /// Light the switch if this function is the current bus selection
        /// </summary>
        public void OrderProject()
        {
            // The LED is recomputed from the shared selection, so every switch must be refreshed
            // when the selection changes.
            RegularityRegularValueEventArgs selection = busSelectFunction.CurrentSelection;
            // Both the regularity and the regular must match; the same regular under another
            // regularity stays off.
            LedValueEventArgs ledValue = (selection.Regularity == Regularity && selection.Regular == Regular) ? LedValueEventArgs.On : LedValueEventArgs.Off;
            SendToDisplays(ledValue);
        }
    }
}
