namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.DawControl.Assigner;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The switch led DAW assigner function.
    /// </summary>
    public class SwitchLedDawAssignerFunction : DawAssignerFunction
    {
        #region Fields

        /// <summary>
        /// Whether a press has been sent to the DAW for the current switch press.
        /// </summary>
        private bool lightWhenThisSwitchIsPressed;

        /// <summary>
        /// The signal which should result in an led light.
        /// </summary>
        private readonly bool? lightWhilstPressed;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initialises a new instance of the SwitchLedDawAssignerFunction class.
        /// </summary>
        /// <param name="functionId">The function id.</param>
        /// <param name="legends">The legend.</param>
        /// <param name="dawControlMessage">The DAW control message.</param>
        /// <param name="sendsToDaw">Flag indicating whether this function sends messages to the DAW.</param>
        /// <param name="receivesFromDaw">Flag indicating whether this function receives messages from the DAW.</param>
        /// <param name="lightWhilstPressed">
        /// Flag indicating whether the LED should light whilst the switch is pressed.
        /// </param>
        /// <param name="outgoingMessagePortBehaviour">
        /// How many sequential messages are sent to the daw via the port, per event.
        /// </param>
        /// <param name="incomingMessagePortBehaviour">
        /// How many sequential messages are required from the port to initiate an action.
        /// </param>
        public SwitchLedDawAssignerFunction(
            FunctionId functionId,
            string[] legends,
            DawControlMessage dawControlMessage,
            bool sendsToDaw = true,
            bool receivesFromDaw = true,
            bool? lightWhilstPressed = null,
            OutgoingMessagePortBehaviour? outgoingMessagePortBehaviour = null,
            IncomingMessagePortBehaviour? incomingMessagePortBehaviour = null)
            : base(
                functionId,
                legends,
                DisplayAs.DisplayAsSwitch,
                dawControlMessage,
                sendsToDaw,
                receivesFromDaw,
                outgoingMessagePortBehaviour,
                incomingMessagePortBehaviour)
        {
            // A locally driven LED cannot also follow DAW feedback, because both would write the
            // same LED and the last writer would win.
            PriroraAssert.Assert(!(lightWhilstPressed == true && receivesFromDaw));
            this.lightWhilstPressed = lightWhilstPressed;
            if (this.lightWhilstPressed == true)
            {
                // The LED is driven locally in this mode, so output is made valid even though
                // nothing is received from the DAW.
                this.SetOutputValidity(OutputValidity.OutputValid, true);
            }
            if (this.lightWhilstPressed == true || this.lightWhilstPressed == null)
            {
                // The LED starts off in the modes that may drive it locally. With false it is
                // never touched here, and ToggleAddin asserts against that mode.
                this.ToggleAddin(false);
            }
        }

        // Default value is off.
        private static readonly LedValueEventArgs Default = LedValueEventArgs.Off;

        #endregion

        #region Methods

        #region Overrides of DawAssignerFunction

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <returns>The default value.</returns>
        protected override ValueEventArgs GetDefaultValue()
        {
            // One shared Off instance is returned, so every caller gets the same object.
            return Default;
        }

        /// <summary>
        /// process data for a input object, all arguments are guaranteed non-null
        /// </summary>
        /// <param name="e">the input</param>
        protected override void Input(ValueEventArgs e)
        {
            // Other event types are only traced as errors and change no state.
            var switchValue = e as SwitchValueEventArgs;
            if (switchValue != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, "{0} received switch input {1}", this.Id, switchValue.SwitchValue);

                // We are only interested in Press & Release events.
                bool? sent = null;

                switch (switchValue.SwitchValue)
                {
                    case SwitchEventType.Press:
                        this.SendToDaw(SwitchDawControlValue.Press, out sent);
                        // This is set whether or not the press was actually sent, so the matching
                        // release is still attempted.
                        this.lightWhenThisSwitchIsPressed = true;
                        break;

                    case SwitchEventType.Release:
                        // A release is sent only after a press was recorded, so a switch already
                        // held when this function started sends no unmatched release.
                        if (this.lightWhenThisSwitchIsPressed)
                        {
                            this.SendToDaw(SwitchDawControlValue.Release, out sent);
                        }

                        // This is cleared on every release, so a second release in a row sends
                        // nothing.
                        this.lightWhenThisSwitchIsPressed = false;
                        break;
                }

                // With null, the LED is driven locally only when the send reports false, so the
                // DAW's feedback lights it whenever the message goes out. If sent stays null, the
                // LED is left alone: other event types, or a release with no recorded press. With
                // true, every switch event drives the LED, and any event other than Press turns it
                // off.
                if (this.lightWhilstPressed == true || (this.lightWhilstPressed == null && sent == false))
                {
                    // The LED stays lit only while the switch is held, and the release turns it
                    // off.
                    this.ToggleAddin(switchValue.SwitchValue == SwitchEventType.Press);
                }
            }
            else
            {
                s_trace.TraceEvent(
                    TraceEventType.Error,
                    $"SwitchLedDawAssignerFunction.Input Unexpected input type " +
                    $"{e.GetType()}");
            }
        }

        #endregion

        /// <summary>
        /// Toggles the LED on or off.
        /// Convenience for when the LED state needs to be updated because of a switch event.
        /// </summary>
        /// <param name="isLit">Flag indicating whether the LED should be lit.</param>
        private void ToggleAddin(bool isLit)
        {
            // Only the true and null modes may drive the LED from switch events.
            PriroraAssert.Assert(
                this.lightWhilstPressed != false,
                "SwitchLedDawAssignerFunction: UpdateLedForSwitchPress() isn't valid for switches set not to light whilst pressed.");
            this.SendToDisplays(isLit ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        #region Overrides of DawAssignerFunction

        /// <summary>
        /// Processes events received from the DAW.
        /// </summary>
        /// <param name="dawControlMessage">The DAW control message.</param>
        /// <param name="valueToProcess">The value.</param>
        protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
        {
            var ledMessage = valueToProcess as LedDawControlValue;
            if (ledMessage != null)
            {
                // Every DAW LED state other than Off lights the LED.
                this.SendToDisplays(ledMessage.Value == LedDawControlValue.LedState.LedOff ? LedValueEventArgs.Off : LedValueEventArgs.On);
                ((TraceSource)s_trace).TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "SwitchLedDawAssignerFunction {0} received DAW input {1} for message {2}",
                    this.Id,
                    valueToProcess,
                    dawControlMessage);
            }
            else
            {
                ((TraceSource)s_trace).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "SwitchLedDawAssignerFunction.ProcessDawInput received input of unsupported type {0}.",
                    valueToProcess.GetType());
            }
        }

        #endregion

        #endregion
    }
}
