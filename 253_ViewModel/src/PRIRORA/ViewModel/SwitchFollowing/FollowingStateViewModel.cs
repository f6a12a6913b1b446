/*
 * Connects one on/off setting, where one function follows another, to the network controls that
 * carry it. A change requested on the BoolViewModel in Value goes to SetState, which sends On or
 * Off to every EventAssignerControl that AddAssigners created. Those controls report back through
 * their prepare and display events, which update output validity, input validity and the shown
 * state. AddAssigners must run before anything is sent or received. When the press and follow
 * names are equal, no control list exists and the instance stays inert.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;

namespace PRIRORA.ViewModel.SwitchFollowing
{
    public class FollowingStateViewModel : UIFramework.ViewModel
    {
        #region Fields

        /// <summary>
        /// Stays null for an invalid press/follow pair; AddAssigners returns before touching it in
        /// that case.
        /// </summary>
        private readonly List<EventAssignerControl> _functionStates;
        /// <summary>
        /// Last output validity reported by a prepare event; until one arrives it keeps the enum's
        /// default value.
        /// </summary>
        private OutputValidity _lastOutputValidity;

        internal FollowingStateViewModel(string pressFunctionName, string followFunctionName)
        {
            PressFunctionName = pressFunctionName;
            FollowFunctionName = followFunctionName;

            // Runs before any control exists, so the result rests on the default of
            // _lastOutputValidity and on the name comparison.
            UpdateOutputValidity();
            if (PressAndFollowCombinationIsValid)
            {
                _functionStates = new List<EventAssignerControl>();
            }

            // Assigns Value and registers it as a child in one step.
            AddChildren(Value = CreateStateViewModel());
        }

        /// <summary>
        /// The value starts at false and is marked input-valid until a control announces otherwise.
        /// </summary>
        private BoolViewModel CreateStateViewModel()
        {
            return new BoolViewModel
            {
                GetDefaultValue = () => false,
                RequestSetValue = SetState,
                LocalInputValidity = InputValidity.InputValid
            };
        }

        #endregion

        #region Public Properties

        public string PressFunctionName { get; }

        public string FollowFunctionName { get; }

        public BoolViewModel Value { get; private set; }

        /// <summary>
        /// A function that would follow itself, with identical names, counts as invalid.
        /// </summary>
        public bool PressAndFollowCombinationIsValid => PressFunctionName != FollowFunctionName;

        #endregion

        #region State

        public bool OutputIsValid
        {
            get { return _outputIsValid; }
            private set
            {
                if (_outputIsValid == value)
                    return;

                _outputIsValid = value;
                OnPropertyChanged(nameof(OutputIsValid));
            }
        }

        private void UpdateOutputValidity()
        {
            // Both the last reported output validity and a valid pair are required.
            OutputIsValid = _lastOutputValidity == OutputValidity.OutputValid && PressAndFollowCombinationIsValid;
        }

        /// <summary>
        /// Sends the same arguments to each control, one per added regularity, and does nothing for
        /// an invalid pair because no list exists.
        /// </summary>
        private void SetState(bool state)
        {
            SwitchValueEventArgs eventArgs = state ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            if (_functionStates == null)
                return;

            foreach (EventAssignerControl control in _functionStates)
                control.Send(eventArgs);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns null for an invalid pair. Otherwise the id name joins follow name, "Follows",
        /// press name and the regularity's text, so follow "Mute" and press "Talk" give
        /// "MuteFollowsTalk" plus the regularity. Only calls with assigner true set _syncObject,
        /// and a later one replaces it.
        /// </summary>
        internal ControlId AddAssigners(AssignerRegularity regularity, AssignerScope scope, bool assigner)
        {
            if (!PressAndFollowCombinationIsValid)
                return null;

            ControlId syncObject = new ControlId(
                FollowFunctionName + "Follows" + PressFunctionName + regularity,
                scope.Regularity, scope.Regular, scope.Index);
            EventAssignerControl control = new EventAssignerControl(syncObject);
            // Both handlers are detached again in Dispose.
            control.PrepareChanged += OnHandleControlAnnounce;
            control.DisplayChanged += OnHandleControlDisplayChanged;
            _functionStates.Add(control);

            if (assigner)
                _syncObject = syncObject;

            return syncObject;
        }

        private ControlId _syncObject;
        private bool _outputIsValid;

        private bool IsMatch(ControlId syncObject)
        {
            return syncObject.Equals(_syncObject);
        }

        /// <summary>
        /// Once a primary id is set, only events from the control with that id are used; before
        /// that, events from any control count.
        /// </summary>
        private void OnHandleControlAnnounce(object sender, PrepareEventArgs args)
        {
            FollowingStateViewModel that = this;

            PrepareEventArgs Event = args;

            if (_syncObject != null)
            {
                AssignerControl control = sender as AssignerControl;
                if (!IsMatch(control.Id))
                    return;
            }

            // Stored before the UI update so that UpdateOutputValidity reads the new value.
            _lastOutputValidity = Event.OutputValid;

            UpdateUI(() => { that.UpdateOutputValidity(); that.Value.LocalInputValidity = Event.InputValid; }, false);
        }

        private void OnHandleControlDisplayChanged(object sender, ValueEventArgs args)
        {
            FollowingStateViewModel that = this;
            if (_syncObject != null)
            {
                AssignerControl control = sender as AssignerControl;
                if (!IsMatch(control.Id))
                    return;
            }

            // Only LED values are handled; LedStatus.On maps to true and any other status to
            // false.
            if (args is LedValueEventArgs ledVea)
            {
                bool state = ledVea.LedStatus == LedStatus.On;
                UpdateUI(() => that.Value.Display(state), false);
            }
        }

        #endregion

        #region Overrides

        #region Object

        /// <summary>
        /// Returns "N/A" for an invalid pair, and an empty string once Dispose has cleared Value.
        /// </summary>
        public override string ToString()
        {
            if (!PressAndFollowCombinationIsValid)
                return "N/A";

            return Value?.Value.ToString() ?? string.Empty;
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Detaches the handlers and clears the BoolViewModel delegates so neither side calls back
        /// into this instance; the finally block ensures the base dispose runs even if this cleanup
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_functionStates != null)
                    {
                        foreach (EventAssignerControl control in _functionStates)
                        {
                            control.PrepareChanged -= OnHandleControlAnnounce;
                            control.DisplayChanged -= OnHandleControlDisplayChanged;
                        }

                        _functionStates.Clear();
                    }

                    if (Value != null)
                    {
                        Value.GetDefaultValue = null;
                        Value.RequestSetValue = null;
                        Value = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #endregion
    }
}
