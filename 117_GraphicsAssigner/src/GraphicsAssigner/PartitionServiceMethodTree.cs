namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    ///     A member of a button switch manager group.
    /// </summary>
    internal class PartitionServiceMethodTree : AssignerFunction
    {
        /// <summary>
        ///     The switch manager.
        /// </summary>
        private readonly BusSelectFunction switchManager;

        /// <summary>
        ///     The trace source.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("BusSelectSwitchFunction");

        /// <summary>
        ///     The led names.
        /// </summary>
        private static readonly string[] ledNames = new[] { "Sel" };

        /// <summary>
        ///     Initialises a new instance of the ButtonSwitchFunction class with the specified control name string, switch manager
        ///     and associated regular function identifier.
        /// </summary>
        /// <param name="controlName">
        ///     The function class.
        /// </param>
        /// <param name="regularity">
        ///     The regularity.
        /// </param>
        /// <param name="regular">
        ///     The associated Regular function identifier.
        /// </param>
        /// <param name="index">
        ///     The index.
        /// </param>
        /// <param name="switchManager">
        ///     The switch manager.
        /// </param>
        public PartitionServiceMethodTree(string controlName, AssignerRegularity regularity, int regular, int index, BusSelectFunction switchManager)
            : base(controlName, regularity, regular, index, DisplayAs.Led, LedValueEventArgs.Off, InputValidity.On, OutputValidity.On, DisplayUnits.Local, LedColourType.Colour, true)
        {
            // Add legends
            this.AddLegends(ledNames);

            // Save BusSelectFunction
            this.switchManager = switchManager;
        }

        #region Methods

        /// <summary>
        ///     Process input from the switch driver.
        /// </summary>
        /// <param name="e">
        ///     The e.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            // Check event type valid for this function instance
            if (!(e is SwitchValueEventArgs switchVariableValueEventArgs))
            {
                // Any event other than a switch event is logged as an error and dropped, so the
                // switch manager only ever receives selections from switch input.
                traceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    (int)TraceId.Default,
                    "Input() received unsupported value {0}.",
                    e);

                return;
            }

            // Both a latching On and a momentary Pressed count as a press, while Off and release
            // events are ignored, so letting go of the button never clears the selection.
            if ((switchVariableValueEventArgs.SwitchValue == SwitchEventType.On)
                || (switchVariableValueEventArgs.SwitchValue == SwitchEventType.Pressed))
            {
                // Button (or alias) is pressed. Assign it in the selected BusSelectFunction
                this.switchManager.SetValue(
                    new RegularityRegularValueEventArgs(this.Regularity, this.Regular),
                    false,
                    PRIRORA.GenericFunctionLib.FunctionNewValueOrigin.FunctionSet);
            }
        }

        /// <summary>
        ///     Lights the select LED when this function is the current selection.
        /// </summary>
        public void DetachAssembly()
        {
            // The LED is worked out again from the manager's current selection each time, so a
            // member whose regularity and regular both match is lit and every other member of the
            // group goes dark.
            var currentSelection = this.switchManager.CurrentSelection;
            var ledValueEventArgs =
                currentSelection.Regularity == this.Regularity && currentSelection.Regular == this.Regular
                    ? LedValueEventArgs.On
                    : LedValueEventArgs.Off;

            // Only the matching member gets On and all the others get Off, so at most one select
            // LED in the group is lit after every member has been refreshed.
            this.SendToDisplays(ledValueEventArgs);
        }

        #endregion
    }
}
