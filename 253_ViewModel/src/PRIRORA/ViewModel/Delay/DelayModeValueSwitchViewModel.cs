namespace PRIRORA.ViewModel.Delay
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using NetworkTypes;

    using PRIRORA.UIFramework;

    /// <summary>
    /// Status of a switch that knows about a list of delay modes, and controls the state of a possible delay selection button.
    /// </summary>
    public class DelayModeValueSwitchViewModel : ViewModel
    {
        /// <summary>
        /// The current mode for the active Delay Mode
        /// </summary>
        private DelayMode curDelayModeValue;

        /// <summary>
        /// The default DelayMode, the first of the allowed modes.
        /// </summary>
        private readonly DelayMode defaultDelayMode;

        /// <summary>
        /// True iff the currently selected value is a member valid enumerations.
        /// </summary>
        private bool validEnumSelected;

        /// <summary>
        /// True iff this control is valid (that is the embedded editor holds a valid
        /// value.)
        /// </summary>
        private bool commandValid;

        /// <summary>
        /// List of the valid <see cref="DelayMode"/> values.
        /// </summary>
        private readonly List<DelayMode> allowedModes;

        /// <summary>
        /// Accessor to the display back field.
        /// </summary>
        private string uiName;

        /// <summary>
        /// The command to select a new delay mode.
        /// </summary>
        private ICommand uiSelectNextValueCommand;

        /// <summary>
        /// Access point to the buttons list back field.
        /// </summary>
        private List<ButtonViewModel> buttons;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelayModeValueSwitchViewModel"/> class.
        /// </summary>
        /// <param name="uiName">
        /// Name of the UI be set so it is clear which delay control the values belong to.
        /// </param>
        /// <param name="selectCommand">
        /// The command triggered when a new mode is selected.
        /// </param>
        /// <param name="allowedModes">
        /// Only these time unit modes are "allowed" to be selected via this <see cref="DelayModeValueSwitchViewModel"/>
        /// </param>
        public DelayModeValueSwitchViewModel(string uiName, ICommand selectCommand, params DelayMode[] allowedModes)
        {
            this.UIName = uiName;
            this.Buttons = new List<ButtonViewModel>();
            this.allowedModes = allowedModes.ToList();
            // One button is created per allowed mode, in the order given. Duplicate modes produce
            // duplicate buttons.
            this.allowedModes.ForEach(this.AddButton);
            // First throws if no modes are passed, so at least one allowed mode is required. The
            // first mode given becomes the fallback.
            this.defaultDelayMode = this.allowedModes.First();
            this.UISelectNextValueCommand = selectCommand;
            // curDelayModeValue still holds its default here, so only a button whose mode equals
            // default(DelayMode) starts switched on.
            this.UpdateState();
        }
        
        /// <summary>
        /// Gets the UI name.
        /// </summary>
        public string UIName
        {
            get
            {
                return this.uiName;
            }
            private set
            {
                this.uiName = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selected enumeration value 
        /// is valid for the embedded editor.
        /// </summary>
        public bool ValidEnumSelected
        {
            get
            {
                return this.validEnumSelected;
            }
            set
            {
                if (value != this.validEnumSelected)
                {
                    this.validEnumSelected = value;
                    this.OnPropertyChanged("ValidEnumSelected");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the state of the control (that is the embedded editor)
        /// is valid.
        /// </summary>
        public bool CommandValid
        {
            get
            {
                return this.commandValid;
            }
            set
            {
                if (value != this.commandValid)
                {
                    this.commandValid = value;
                    // ValidEnumSelected depends on commandValid, so it is recomputed after the
                    // field is stored and before listeners are notified.
                    this.UpdateValidEnumSelected();
                    this.OnPropertyChanged("CommandValid");
                }
            }
        }

        /// <summary>
        /// Gets the command that need to be invoked when a new delay mode is selected.
        /// </summary>
        public ICommand UISelectNextValueCommand
        {
            get
            {
                return this.uiSelectNextValueCommand;
            }
            private set
            {
                this.uiSelectNextValueCommand = value;
            }
        }

        /// <summary>
        /// Button list gives the modes to be shown in the delayModeEdit interface
        /// </summary>
        public List<ButtonViewModel> Buttons
        {
            get
            {
                return this.buttons;
            }
            private set
            {
                this.buttons = value;
            }
        }

        /// <summary>
        /// Computes the <see cref="DelayMode"/> that should be active.
        /// </summary>
        /// <returns>The computed <see cref="DelayMode"/>.</returns>
        public DelayMode GetNextDelayMode()
        {
            DelayMode nextMode = this.defaultDelayMode;
            // Any button that is on counts. If none is on, the current value is not one of the
            // allowed modes, and the default is returned.
            ButtonViewModel activeButton =
                this.Buttons.FirstOrDefault(IsButtonActive);
            if (activeButton != null)
            {
                // Find returns the first allowed mode greater than the current one in list order,
                // not the smallest one. The modes should therefore be passed in ascending order
                // for stepping to advance by one.
                DelayMode greaterMode = this.allowedModes.Find(this.IsGreaterThanCurrentMode);
                // Find returns default(DelayMode) when nothing matches, so Contains is used to
                // tell a real match from that default. If default(DelayMode) is itself allowed and
                // nothing is greater, this returns the default value rather than wrapping to the
                // first mode. In the other case the mode wraps back to defaultDelayMode, the first
                // one given.
                if (this.allowedModes.Contains(greaterMode))
                {
                    nextMode = greaterMode;
                }
            }
            return nextMode;
        }

        /// <summary>
        /// Updates the <see cref="DelayMode"/> value of the view model.
        /// </summary>
        /// <param name="curDelayModeValue">The new <see cref="DelayMode"/> value.</param>
        public void UpdateFromControlValue(DelayMode curDelayModeValue)
        {
            this.curDelayModeValue = curDelayModeValue;
            this.UpdateState();
        }

        /// <summary>
        /// Update the state.
        /// </summary>
        private void UpdateState()
        {
            // Buttons must be updated first, because ValidEnumSelected is computed from their
            // states.
            this.Buttons.ForEach(this.UpdateButtonState);
            this.UpdateValidEnumSelected();
        }

        /// <summary>
        /// Compute the state for the buttons if the delay mode value is valid.
        /// It affects the validity of button that can be clicked to change the delay mode.
        /// </summary>
        private void UpdateValidEnumSelected()
        {
            // True only when some button matches the current mode and the command is valid. If the
            // current mode is not one of the allowed modes, this is always false.
            this.ValidEnumSelected = this.Buttons.Any(IsButtonOn)
                          && this.commandValid;
        }

        /// <summary>
        /// Adds a button for <paramref name="mode"/>.
        /// </summary>
        /// <param name="mode">The delay mode for the button.</param>
        private void AddButton(DelayMode mode)
        {
            this.Buttons.Add(new ButtonViewModel(mode));
        }

        /// <summary>
        /// Private predicate to use for the LINQ lambda to find the first active 
        /// button if there is one.
        /// </summary>
        /// <param name="b">Button tested.</param>
        /// <returns>True if button is active.</returns>
        private static bool IsButtonActive(ButtonViewModel b)
        {
            return b.State;
        }

        /// <summary>
        /// Local private function that serves as a predicate for the LINQ extension Find.
        /// </summary>
        /// <param name="m">Mode tested.</param>
        /// <returns>True iff m is greater than <see cref="DelayModeValueSwitchViewModel.curDelayModeValue"/>.</returns>
        private bool IsGreaterThanCurrentMode(DelayMode m)
        {
            return m > this.curDelayModeValue;
        }

        /// <summary>
        /// Updates the state of the delay mode option button with <paramref name="bvm"/>
        /// to indicate if the active delay mode is <paramref name="bvm"/>.ModeValue.
        /// </summary>
        /// <param name="bvm">The option button state.</param>
        private void UpdateButtonState(ButtonViewModel bvm)
        {
            // Exactly the buttons whose mode equals the current value are switched on. Each button
            // raises PropertyChanged only when its own state actually flips.
            bvm.State = bvm.ModeValue.Equals(this.curDelayModeValue);
        }

        /// <summary>
        /// Predicate that returns True if the delay mode option button is on.
        /// </summary>
        /// <param name="bvm">The button to test.</param>
        /// <returns>True if the delay mode option button is on.</returns>
        private static bool IsButtonOn(ButtonViewModel bvm)
        {
            return bvm.State;
        }

        /// <summary>
        /// A view model representing a button representing a single delay mode
        /// </summary>
        public class ButtonViewModel : ViewModel
        {
            /// <summary>
            /// The state of a single button, on or off.
            /// </summary>
            private bool state;

            /// <summary>
            /// Back field name button mode value.
            /// </summary>
            private DelayMode modeValue;

            /// <summary>
            /// Initializes a new instance of the <see cref="ButtonViewModel"/> class.
            /// </summary>
            /// <param name="mode">
            /// The delay mode of the new button.
            /// </param>
            public ButtonViewModel(DelayMode mode)
            {
                this.ModeValue = mode;
            }

            /// <summary>
            /// Gets or sets the state of the button: <br />
            /// False: one of the candidate values. <br />
            /// True: the current value.
            /// </summary>
            public bool State
            {
                get
                {
                    return this.state;
                }
                set
                {
                    if (value != this.state)
                    {
                        this.state = value;
                        this.OnPropertyChanged("State");
                    }
                }
            }

            /// <summary>
            /// Gets the DelayMode associated with this Mode button.
            /// </summary>
            public DelayMode ModeValue
            {
                get
                {
                    return this.modeValue;
                }
                private set
                {
                    this.modeValue = value;
                }
            }
        }
    }
}
