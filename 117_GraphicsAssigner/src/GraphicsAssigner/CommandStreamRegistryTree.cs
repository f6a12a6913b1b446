using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// A switch function whose state is shown on an LED and raised through events; it either
    /// toggles on each press or, when fixed, follows press and release.
    /// </summary>
    public class CommandStreamRegistryTree : AssignerFunction
    {
        /// <summary>
        /// Current state of the function.
        /// </summary>
        private bool onValue;

        /// <summary>
        /// Whether a release input resets the state.
        /// </summary>
        protected bool reasonDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandStreamRegistryTree"/> class.
        /// </summary>
        /// <param name="name">
        /// Display name of the function.
        /// </param>
        /// <param name="id">
        /// Id of the function.
        /// </param>
        /// <param name="version">
        /// Version of the function.
        /// </param>
        /// <param name="change">
        /// Change number of the function's category.
        /// </param>
        /// <param name="onValue">
        /// Initial value of <see cref="nodeHeaderAndchildUrl"/>.
        /// </param>
        /// <param name="isFixed">
        /// Value of <see cref="ReplaceControlAndTestStream"/>.
        /// </param>
        /// <param name="ledColor">
        /// Color of the ledView for this function.
        /// </param>
        public CommandStreamRegistryTree(string name, int id, AssignerRegularity version, int change, bool onValue = false, bool isFixed = false, LedColourType ledColor = LedColourType.Green)
            : base(name, version, id, change, DisplayAs.Led, onValue ? LedValueEventArgs.On : LedValueEventArgs.Off, InputValidity.Range, OutputValidity.Range, DisplayUnits.Unitless, ledColor)
        {
            // The base LED is given the same starting value, so the field and the display agree
            // before any input arrives.
            this.onValue = onValue;
            this.reasonDisposed = isFixed;
        }

        /// <summary>
        /// Occurs before the state changes.
        /// </summary>
        public event EmulatorScopeRegistryTree previousSyncObject;

        /// <summary>
        /// Occurs after the state has changed.
        /// </summary>
        public event EmulatorScopeRegistryTree parentGenerator;

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public bool nodeHeaderAndchildUrl
        {
            get
            {
                return this.onValue;
            }

            set
            {
                // Setting the same value again neither resends to the displays nor raises the
                // after-change event.
                if (value != this.onValue)
                {
                    this.onValue = value;
                    this.SendToDisplays(this.onValue ? LedValueEventArgs.On : LedValueEventArgs.Off);

                    // The handler is copied to a local first so that an unsubscribe between the
                    // null check and the call cannot make it null.
                    var nameDestroyingSetPropertyMethod = this.parentGenerator;
                    if (nameDestroyingSetPropertyMethod != null)
                    {
                        nameDestroyingSetPropertyMethod(this, this.onValue);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether to latch.
        /// </summary>
        internal bool ReplaceControlAndTestStream
        {
            get
            {
                return this.reasonDisposed;
            }
        }

        /// <summary>
        /// Input handling method.
        /// </summary>
        /// <param name="e">
        /// Function event arguments containing input.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            var inputAsSwitch = e as SwitchValueEventArgs;

            if (inputAsSwitch != null)
            {
                switch (inputAsSwitch.SwitchValue)
                {
                    // In fixed mode this always asks for on; otherwise it flips the current state.
                    case SwitchEventType.Two:
                        {
                            this.ListCommandAndTestStream(!this.reasonDisposed || !this.nodeHeaderAndchildUrl);
                            break;
                        }

                    // This always asks for on, whatever the fixed setting.
                    case SwitchEventType.Four:
                        {
                            this.ListCommandAndTestStream(true);
                            break;
                        }

                    // A release resets the state only in fixed mode; in toggle mode the state is
                    // kept.
                    case SwitchEventType.Five:
                        {
                            if (this.reasonDisposed)
                            {
                                this.ListCommandAndTestStream(false);
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Method performed when <see cref="nodeHeaderAndchildUrl"/> value is about to change.
        /// </summary>
        /// <param name="state">
        /// New state of <see cref="nodeHeaderAndchildUrl"/>.
        /// </param>
        protected virtual void AttachAspect(bool state)
        {
            // This runs before the state is stored, so handlers still read the old value from the
            // property.
            var valueChanged = this.previousSyncObject;
            if (valueChanged != null)
            {
                valueChanged(this, state);
            }
        }

        /// <summary>
        /// Route the inputted state change to <see cref="nodeHeaderAndchildUrl"/> .
        /// </summary>
        /// <param name="newState">
        /// New state for <see cref="nodeHeaderAndchildUrl"/>.
        /// </param>
        public void ListCommandAndTestStream(bool newState)
        {
            // If the state is unchanged, neither event is raised, so before and after events
            // always come in pairs.
            if (this.nodeHeaderAndchildUrl != newState)
            {
                // The before event must come first; setting the property raises the after event
                // and updates the LED.
                this.AttachAspect(newState);
                this.nodeHeaderAndchildUrl = newState;
            }
        }
    }
}
