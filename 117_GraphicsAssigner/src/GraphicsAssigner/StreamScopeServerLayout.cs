namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Used to combine multiple LEDs into a single output LED: the output is
    /// on when condition A and either condition B or condition C are on.
    /// </summary>
    public class StreamScopeServerLayout : AssignerFunction
    {
        /// <summary>
        /// Holds if condition A is true.
        /// </summary>
        private bool conditionA;

        /// <summary>
        /// Holds if condition B is true.
        /// </summary>
        private bool conditionB;

        /// <summary>
        /// Holds if condition C is true.
        /// </summary>
        private bool conditionC;

        /// <summary>
        /// Receives the LED for condition A.
        /// </summary>
        private readonly AutoEventAssignerControl ledAControl;

        /// <summary>
        /// Receives the LED for condition B.
        /// </summary>
        private readonly AutoEventAssignerControl ledBControl;

        /// <summary>
        /// Receives the LED for condition C.
        /// </summary>
        private readonly AutoEventAssignerControl ledCControl;

        /// <summary>
        /// Initializes a new instance of the StreamScopeServerLayout class.
        /// </summary>
        /// <param name="name">The osd name for this object.</param>
        /// <param name="ledA">The function number to use for the first button.</param>
        /// <param name="ledB">The function number to use for the second button.</param>
        /// <param name="ledC">The function number to use for the LED.</param>
        public StreamScopeServerLayout(string name, NetworkFunctionId ledA, NetworkFunctionId ledB, NetworkFunctionId ledC)
            : base(
                name,
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsNothing,
                LedValueEventArgs.Off,
                InputValidity.InputInvalid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.Red,
                true)
        {
            // Every control uses the name "Automatic" and is told apart only by the function ID it
            // is assigned to.
            this.ledAControl = new AutoEventAssignerControl(
                "Automatic",
                AssignerRegularity.PerConsole,
                0,
                0);
            // The handler is attached before the assignment, so a value delivered during
            // assignment is not missed.
            this.ledAControl.DisplayChanged += this.OnConditionAChanged;

            Assigner.TheAssigner.AssignById(
                this.ledAControl,
                ledA,
                ledA.Location);

            this.ledBControl = new AutoEventAssignerControl(
                "Automatic",
                AssignerRegularity.PerConsole,
                0,
                0);
            this.ledBControl.DisplayChanged += this.OnConditionBChanged;

            Assigner.TheAssigner.AssignById(
                this.ledBControl,
                ledB,
                ledB.Location);

            this.ledCControl = new AutoEventAssignerControl(
                "Automatic",
                AssignerRegularity.PerConsole,
                0,
                0);
            this.ledCControl.DisplayChanged += this.OnConditionCChanged;

            Assigner.TheAssigner.AssignById(
                this.ledCControl,
                ledC,
                ledC.Location);
        }

        /// <summary>
        /// Receives condition A.
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The event arguments.</param>
        private void OnConditionAChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs led = e as LedValueEventArgs;
            // A missing or non-LED value counts as off. Any status other than Off, such as a
            // flashing state, counts as on.
            this.conditionA = led != null && led.LedStatus != LedStatus.Off;

            this.UpdateOutput();
        }

        /// <summary>
        /// Receives condition B.
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The event arguments.</param>
        private void OnConditionBChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs led = e as LedValueEventArgs;
            this.conditionB = led != null && led.LedStatus != LedStatus.Off;

            this.UpdateOutput();
        }

        /// <summary>
        /// Receives condition C.
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The event arguments.</param>
        private void OnConditionCChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs led = e as LedValueEventArgs;
            this.conditionC = led != null && led.LedStatus != LedStatus.Off;

            this.UpdateOutput();
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="e">The event arguments to ignore.</param>
        protected override void Input(ValueEventArgs e)
        {
            // No input allowed.
        }

        /// <summary>
        /// Sends the output based on changed values.
        /// </summary>
        private void UpdateOutput()
        {
            // The output is A and (B or C). For example, with A on, B off and C on, the output is
            // on. With A off, the output is always off.
            bool and = this.conditionA && (this.conditionB || this.conditionC);
            // Every change is sent, even when the combined result has not changed.
            this.SendToDisplays(
                and ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
