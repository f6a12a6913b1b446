namespace GraphicsAssigner
{
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// The bus select switch function class.
    /// </summary>
    internal class StubResolver : AssignerFunction
    {
        /// <summary>
        /// A non-selected LED value.
        /// </summary>
        private static readonly LedValueEventArgs notSelectedLed = new LedValueEventArgs(LedStatus.OnSteady, LedColourType.Off, LedColourType.Off);

        /// <summary>
        /// A select LED value.
        /// </summary>
        private static readonly LedValueEventArgs selectedLed = new LedValueEventArgs(LedStatus.OnFlashing, LedColourType.Off, LedColourType.Off);

        /// <summary>
        /// The trace source for this function.
        /// </summary>
        private static readonly SeverityTraceSource source = new SeverityTraceSource("BusSelectSwitchFunction");

        /// <summary>
        /// The parent.
        /// </summary>
        private readonly PaneSerializer parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="StubResolver"/> class.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="regularity">The regularity of function.</param>
        /// <param name="regular">The initial regular of the function.</param>
        /// <param name="card">The card address of the switcher.</param>
        /// <param name="function">The parent.</param>
        public StubResolver(string name, AssignerRegularity regularity, int regular, int card, PaneSerializer function)
            : base(name, regularity, regular, card, DisplayAs.DisplayLedArray, notSelectedLed, InputValidity.InputOk, OutputValidity.OutputOk, DisplayUnits.None)
        {
            this.AddLegends("Sel");
            this.parent = function;
        }

        /// <summary>
        /// Step that runs if the select switch function receives a value.
        /// Checks incoming value.
        /// If it is a selected value then the parent is updated.
        /// </summary>
        /// <param name="value">The value to be checked.</param>
        protected override void Input(ValueEventArgs value)
        {
            var switchValue = value as SwitchValueEventArgs;
            if (switchValue == null)
            {
                source.TraceEvent(TraceEventType.Error, 0, "Input() received unsupported value {0}.", value);
                return;
            }

            // Both a bus switch and a select button press count as selection. Every other switch
            // value is ignored.
            if (switchValue.SwitchValue == SwitchEventType.SwitchOnBus || switchValue.SwitchValue == SwitchEventType.SelectButtonPress)
            {
                // The parent decides the selection. This LED updates only when the parent calls
                // RemoveDeployment.
                this.parent.DeleteBookmark(this.Regularity, this.Regular);
            }
        }

        /// <summary>
        /// Correctly sets the LED when the parent updates.
        /// </summary>
        public void RemoveDeployment()
        {
            var selection = this.parent.HideBitmap;
            // The LED flashes only when the parent's selection matches this function's regularity
            // and regular. Otherwise it stays steady.
            var ledValue = selection.Regularity == this.Regularity && selection.Regular == this.Regular ? selectedLed : notSelectedLed;
            this.SendToDisplays(ledValue);
        }
    }
}
