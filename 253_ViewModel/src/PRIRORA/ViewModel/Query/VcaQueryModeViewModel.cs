using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.ViewModel;
using PRIRORA.Utils;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.SwitchFollowing;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PRIRORA.ViewModel.Query
{
    ///<summary>The query mode control for VCA groups. It is shown in VCA blue and switches the query mode on the control surface on and off.</summary>
    public class VcaQueryModeViewModel : QuerySharedViewModel
    {
        ///<summary>Sole constructor</summary>
        ///<param name="paths">Path data for this control</param>
        ///<remarks>Only parts of this assembly may use this constructor</remarks>
        internal VcaQueryModeViewModel(PathsSpecifier paths)
        {
            // Only stem and aux paths are disabled on invalid input; every other regularity stays
            // enabled.
            DisableWhenInputInvalid = PathRegularityConfig.IsStem(paths.PrimaryRegularity) || PathRegularityConfig.IsAux(paths.PrimaryRegularity);
            Colour = Colour.VcaBlue;
            // Value is assigned before it is added as a child, so it is never null while
            // registered.
            AddChildren(Value = CreateValue());
        }

        ///<summary>Select this control</summary>
        public BoolViewModel Value { get; private set; }

        ///<summary>Creates the boolean view model that backs <see cref="Value"/>.</summary>
        private BoolViewModel CreateValue() =>
            new BoolViewModel
            {
                GetDefaultValue = () => false ,
                RequestSetValue = SendValue,
                LocalInputValidity = InputValidity.Valid,
            };

        ///<summary>Generates a debug-friendly identity for this class to the `string` architecture</summary>
        public override string ToString() => "Control";

        ///<summary>If the underlying parameter's trackable's output is valid. Sometimes false in deeply complex states.</summary>
        public bool OutputIsValid
        {
            get => m_outputIsValid; private set
            {
                // Setting the same value again raises no PropertyChanged.
                if (m_outputIsValid == value) { return; }
                m_outputIsValid = value;
                OnPropertyChanged(nameof(OutputIsValid));
            }
        }

        ///<summary>Updates <see cref="OutputIsValid"/> from the last recorded output validity</summary>
        void UpdateOutputIsValid() =>
            OutputIsValid = m_outputValidity == OutputValidity.OutputValid;

        ///<summary>Sends the requested switch state to the control.</summary>
        ///<param name="value">True to switch on, false to switch off</param>
        private void SendValue(bool value)
        {
            // Until ConnectDomainAndAddCommand creates the control, requests to switch are dropped
            // silently.
            if (m_control == null){ return; }
            m_control.Send(value ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
        }

        ///<summary>Creates the assigner control for this view model and subscribes to its events</summary>
        ///<param name="regularity">The regularity for this control, used in its name</param>
        ///<param name="scope">The scope of this control</param>
        ///<returns>The identifier of the created control</returns>
        internal ControlId ConnectDomainAndAddCommand(AssignerRegularity regularity, AssignerScope scope)
        {
            // The name carries the regularity, so with regularity "Main" the control is named
            // "VcaQueryModeMain"; the rest of the identity comes from the scope.
            var controlId = new ControlId($"VcaQueryMode{regularity}", scope.Regularity, scope.Regular, scope.Index);
            m_control = new EventAssignerControl(controlId);
            m_control.PrepareChanged += OnPrepareChanged;
            m_control.DisplayChanged += OnDisplayChanged;
            return controlId;
        }

        ///<summary>Called when <see cref="m_control"/>'s state changes</summary>
        ///<param name="sender">Ignored. Update state independent of the sender</param>
        ///<param name="e">Only LED values are handled; their state is shown on <see cref="Value"/></param>
        void OnDisplayChanged(object? sender, ValueEventArgs e)
        {
            // Any display event other than an LED value is ignored, so only the console's LED
            // state moves the shown value.
            if (e is not LedValueEventArgs ledArgs) { return; }
            bool isOn = ledArgs.LedStatus == LedStatus.On;
            // Display shows the console's state on Value rather than setting it, and the LED state
            // is captured into a local before the UI update is queued.
            UpdateUI(() => Value.Display(isOn), false);
        }

        ///<summary>Records the input and output validity of this control</summary>
        ///<param name="sender">Ignored. Update state independant of the sender</param>
        ///<param name="e">The new input and output validity</param>
        void OnPrepareChanged(object? sender, PrepareEventArgs e)
        {
            // The output validity is stored immediately, but OutputIsValid is recomputed only
            // inside the UI update, so change notifications are raised from that update.
            m_outputValidity = e.OutputValid;
            UpdateUI(
                () =>
                {
                    UpdateOutputIsValid();
                    Value.LocalInputValidity = e.InputValid;
                },
                false
            );
        }

        ///<summary>Dispose this object, along with the registered control events.
        /// Unsubscribes from the control's events and clears the value's delegates before calling the base dispose method.</summary>
        ///<param name="disposing">Used to determine if we're completely destructing this class. If not, only the base class is disposed</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Returning here skips the unsubscribe and delegate clearing on the finalizer
                // path, but the finally block still runs the base dispose.
                if (!disposing) { return; }

                // The control exists only once ConnectDomainAndAddCommand has run, so a view model
                // disposed before connecting has nothing to unsubscribe.
                if (m_control != null)
                {
                    m_control.PrepareChanged -= OnPrepareChanged;
                    m_control.DisplayChanged -= OnDisplayChanged;
                }

                // After Value is nulled, a second dispose returns here instead of dereferencing
                // it; the base dispose still runs through the finally block.
                if (Value == null) { return; }
                Value.GetDefaultValue = null;
                Value.RequestSetValue = null;
                Value = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
