/*
 * Presents a set of delay modes as one toggle button each, lighting the button whose mode matches
 * the latest control value and reporting whether a valid mode is lit while the command is usable.
 * The constructor builds the buttons from the allowed modes. UpdateFromControlValue stores the
 * current mode and refreshes button states. GetNextDelayMode picks the mode that a select click
 * should request, and CommandValid combines with the lit buttons to drive ValidEnumSelected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AttachedCommandBehavior;
using JetBrains.Annotations;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner.Effects.Delay
{
    public class DelayModeValueSwitchViewModel : ViewModel
    {
        /// <summary>
        /// At least one allowed mode is required, since the first becomes the default and First
        /// throws on an empty sequence; the order given also fixes button order and the search
        /// order used by GetNextDelayMode.
        /// </summary>
        public DelayModeValueSwitchViewModel([NotNull]               string      uiName,           //Name of the button labelled at one extreme extreme.
                                             [NotNull]               ICommand    selectCommand,    //Command to use by left mouse click.
                                             [NotNull, UsedImplicitly, ItemNotNull] params DelayMode[] allowedModes)
        {
            UIName = uiName;

            Buttons = new List<ButtonViewModel>();
            _allowedModes = allowedModes.ToList();
            _allowedModes.ForEach(AddButton);

            _defaultMode = _allowedModes.First(); //Set default mode.

            UISelectNextValueCommand = selectCommand;

            // Runs while the current mode still holds default(DelayMode), so at start a button is
            // lit only if an allowed mode equals that default value.
            Refresh();
        }

        [NotNull]
        public string UIName
        {
            get => _uiName;

            private set => _uiName = value;
        }

        public bool ValidEnumSelected
        {
            get => _validEnumSelected;

            set
            {
                if (value != _validEnumSelected) {
                    _validEnumSelected = value;
                    OnPropertyChanged(nameof(ValidEnumSelected));
                }
            }
        }

        public bool CommandValid
        {
            get => _commandValid;

            set
            {
                if (value != _commandValid) {
                    _commandValid = value;
                    // Recomputes ValidEnumSelected before raising this property's own change, so
                    // listeners of CommandValid already see the updated selection flag.
                    UpdateUI();
                    OnPropertyChanged(nameof(CommandValid));
                }
            }
        }

        [NotNull]
        public ICommand UISelectNextValueCommand
        {
            get => _uiSelectNextValueCommand;

            private set => _uiSelectNextValueCommand = value;
        }

        [NotNull, ItemNotNull]
        public List<ButtonViewModel> Buttons
        {
            get => _buttons;

            private set => _buttons = value;
        }

        public DelayMode GetNextDelayMode()
        {
            var mode = _defaultMode;

            // With no button lit, meaning the current mode is not among the allowed ones, the
            // first allowed mode is returned.
            if (Buttons.FirstOrDefault(button => button.State) != null) {

                // Find scans in constructor order and takes the first mode above the current one;
                // with modes A<B<C passed in that order and B current, it yields C, and it yields
                // the next higher mode only when modes were passed in ascending order.
                var nextState = _allowedModes.Find(HigherModeThanCurrent);

                // Find returns default(DelayMode) when no mode qualifies, so this check keeps the
                // default mode unless that value is itself an allowed mode.
                if (_allowedModes.Contains(nextState)) {
                    mode = nextState;
                }
            }

            return mode;
        }

        public void UpdateFromControlValue(DelayMode curDelayModeValue)
        {
            _curDelayMode = curDelayModeValue;

            Refresh();
        }

        private void Refresh()
        {
            Buttons.ForEach(RefreshModeButton);

            UpdateUI();
        }

        private void UpdateUI()
        {
            // True only when at least one button matches the current mode and the command is
            // valid; the setter raises a change only when the value differs.
            ValidEnumSelected = Buttons.Any(button => button.State) && (_commandValid == true);
        }

        private void AddButton(DelayMode mode)
        {
            Buttons.Add(new ButtonViewModel(mode));
        }

        private bool HigherModeThanCurrent(DelayMode mode) => (mode > _curDelayMode);

        /// <summary>
        /// Each button whose mode equals the current one is lit, so duplicate allowed modes would
        /// light more than one button.
        /// </summary>
        private void RefreshModeButton(ButtonViewModel button) => button.State = button.ModeValue.Equals(_curDelayMode);

        //Summary
        //  Item view model for Mode buttons..

        public class ButtonViewModel : ViewModel
        {
            public ButtonViewModel(DelayMode mode)
            {
                ModeValue = mode;
            }

            public bool State
            {
                get => _state;
                set
                {
                    if (value != _state) { _state = value; OnPropertyChanged(nameof(State)); }
                }
            }

            public DelayMode ModeValue
            {
                get => _modeValue;
                private set => _modeValue = value;
            }

            private bool      _state;
            private DelayMode _modeValue;
        }

        #region (Private) Instance Data

        private string                          _uiName;
        /// <summary>
        /// Last mode pushed from the control; it holds default(DelayMode) until
        /// UpdateFromControlValue is first called.
        /// </summary>
        private DelayMode                       _curDelayMode;
        private readonly DelayMode              _defaultMode;
        private bool                            _validEnumSelected;
        private bool                            _commandValid;
        private readonly List<DelayMode>        _allowedModes;
        private ICommand                        _uiSelectNextValueCommand;
        private List<ButtonViewModel>          _buttons;

        #endregion
    }
}
