namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Utils.Assigner;

    /// <summary>
    /// The mult-format monitor relative level assigner function.
    /// </summary>
    internal class MultiFormatMonRelativeLevelAssignerFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// The shared gain state lives in the monitor section. This function only turns switch
        /// events into changes and drives the LED.
        /// </summary>
        private readonly MonitorSection _monitorSection;

        private static readonly LedValueEventArgs OnLed = LedValueEventArgs.On;
        private static readonly LedValueEventArgs OffLed = LedValueEventArgs.Off;
        private static readonly string[] s_legends = { "Shr", "Share", "Gain Share" };

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiFormatMonRelativeLevelAssignerFunction"/> class.
        /// </summary>
        public MultiFormatMonRelativeLevelAssignerFunction(
            string name, 
            AssignerRegularity surface,
            int backGroup,
            int member,
            MonitorSection monitorSection)
            : base(
                name, 
                surface,
                backGroup,
                member,
                DisplayAs.MonitorSwitch, 
                null,
                InputValidity.GlobalOnly,
                OutputValidity.GlobalOnly, 
                DisplayUnits.NullUnits, 
                LedColourType.LedColourOff)
        {
            this._monitorSection = monitorSection;

            this.AddLegends(s_legends);
            // The LED starts off whatever the section's current ShareGains value is. The owner
            // must call SetLedState to bring it into line.
            this.SetLedState(false);
        }

        #endregion Constructors and Destructor

        #region Methods

        /// <summary>
        /// The input function that handles any actual switch events.
        /// </summary>
        /// <param name="e">
        /// The incoming value.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            // Non-switch input is logged and dropped. The log text names a different function.
            if (!(e is SwitchValueEventArgs switchEvent))
            {
                MonitorSection.Tracer.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 
                    0, 
                    "GainCompensateAssignerFunction received input of unknown type {0}", 
                    e.GetType());
                return;
            }

            bool? newSetting = null;
            // Touch and lift give momentary behaviour, on while held. Push toggles the current
            // section value. Any other switch event changes nothing.
            if (switchEvent.SwitchValue == SwitchEventType.SwitchTouch)
            {
                newSetting = true;
            }
            else if (switchEvent.SwitchValue == SwitchEventType.SwitchLift)
            {
                newSetting = false;
            }
            else if (switchEvent.SwitchValue == SwitchEventType.SwitchPush)
            {
                newSetting = !this._monitorSection.ShareGains;
            }

            if (newSetting != null)
            {
                this._monitorSection.ChangeShareGains(newSetting.Value);
            }
        }

        /// <summary>
        /// Sets the led state.
        /// </summary>
        /// <param name="ledOn">
        /// The state of the led, pass true to switch the led on, false to switch it off.
        /// </param>
        public void SetLedState(bool ledOn)
        {
            // This only updates the displays. The share-gains state is not touched.
            this.SendToDisplays(ledOn ? OnLed : OffLed);
        }
        #endregion Methods
    }
}
