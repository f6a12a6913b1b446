using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace PRIRORA.SetupMenu.ViewModels.Live.ExternalControl
{
    /// <summary>
    /// Control used for selecting parameters to send with OSC
    /// </summary>
    public class OscParametersAssignerControlViewModel
        : AssignerControlViewModel
        , ILoadsInAssignerScope
    {
        /// <summary>
        /// Rebuilt in full on every hardware display. Holds one row per parameter, ordered by Id.
        /// </summary>
        private readonly ObservableCollection<OscParameterViewModel> parameterSettings
            = new ObservableCollection<OscParameterViewModel>();
        /// <summary>
        /// Last state received from hardware. Pending changes are measured against it, and
        /// ClearPending restores it.
        /// </summary>
        private OscParameterValueEventArgs currentEventArgs;
        private bool changesArePending;
        private ICommand applyParameterSettings;
        private ICommand clearPending;

        /// <summary>
        /// Constructor
        /// </summary>
        public OscParametersAssignerControlViewModel()
        {
            CreateCommands();
        }

        /// <summary>
        /// Collection of parameter settings
        /// </summary>
        public ObservableCollection<OscParameterViewModel> ParameterSettings => parameterSettings;

        /// <summary>
        /// Apply the parameter settings to hardware
        /// </summary>
        public ICommand ApplyParameterSettings
        {
            get => applyParameterSettings;
            private set => applyParameterSettings = value;
        }

        /// <summary>
        /// Revert any changes that are pending
        /// </summary>
        public ICommand ClearPending
        {
            get => clearPending;
            private set => clearPending = value;
        }

        /// <summary>
        /// Indicates pending changes that have not been applied to hardware
        /// </summary>
        public bool ChangesArePending
        {
            get => changesArePending;
            set
            {
                changesArePending = value;
                OnPropertyChanged(nameof(ChangesArePending));
            }
        }

        /// <summary>
        /// Load all items into scope
        /// </summary>
        /// <param name="assignerScope">Scope to load items in</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // No operation
        }

        /// <summary>
        /// Create the apply and clear commands
        /// </summary>
        private void CreateCommands()
        {
            ApplyParameterSettings = new AttachedCommandBehavior.SimpleCommand() { ExecuteDelegate = OnApplyParameterSettings };
            ClearPending = new AttachedCommandBehavior.SimpleCommand() { ExecuteDelegate = OnClearPending };
        }

        /// <summary>
        /// Handle the display request from hardware
        /// </summary>
        /// <param name="valueEventArgs">The value of the to control</param>
        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            // Base handling runs for every event type. Only OSC parameter events replace the
            // baseline.
            base.HandleDisplay(valueEventArgs);

            if (valueEventArgs is OscParameterValueEventArgs eventArgs)
            {
                // Stored before UpdateValues so that the pending check inside it compares against
                // this new state.
                currentEventArgs = eventArgs;
                UpdateValues(eventArgs);
            }
        }

        /// <summary>
        /// Update the value set in this view model
        /// </summary>
        /// <param name="e">Event args containg a list of parameters</param>
        private void UpdateValues(OscParameterValueEventArgs e)
        {
            // Every hardware update discards user edits that have not been applied.
            ParameterSettings.Clear();

            var parameterData = e.ParameterData;
            if (parameterData != null)
            {
                // Sorted by Id so the row order does not depend on the order the hardware sends.
                foreach (var parameter in parameterData.OrderBy(p => p.Id))
                {
                    var viewModel = new OscParameterViewModel(parameter.Label, parameter.Address, parameter.Min, parameter.Max, parameter.Id, parameter.ParameterType, parameter.DataType, parameter.Colour);
                    // Any row edit re-runs the full comparison instead of just setting a flag, so
                    // changing a value back to its original clears the pending state.
                    viewModel.PropertyChanged += ViewModel_PropertyChanged;
                    parameterSettings.Add(viewModel);
                }
            }

            // Reset ChangedPending flag
            ChangesArePending = CheckForChangesPending();
        }

        /// <summary>
        /// Occurs when any of the parameter view models properties have changed
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">Property change event args</param>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ChangesArePending = CheckForChangesPending();
        }

        /// <summary>
        /// True when the rows differ from the last hardware state. With no baseline, any rows count
        /// as pending, and an empty collection counts as nothing pending. Rows are compared by
        /// position against ParameterData in the Id order the rows are built in.
        /// </summary>
        private bool CheckForChangesPending()
        {
            if (currentEventArgs?.ParameterData == null)
            {
                return parameterSettings.Count != 0;
            }

            if (currentEventArgs.ParameterData.Length != parameterSettings.Count)
            {
                return true;
            }

            var parameterData = currentEventArgs.ParameterData.OrderBy(p => p.Id).ToArray();
            for (int i = 0; i < parameterSettings.Count; i++)
            {
                var viewModel = ParameterSettings[i];
                var parameter = parameterData[i];

                if (!viewModel.Label.Equals(parameter.Label))
                {
                    return true;
                }

                if (!viewModel.Address.Equals(parameter.Address))
                {
                    return true;
                }

                // Floats are compared with a 0.001 tolerance, so a Min of 1.0 against 1.0004 is no
                // change, but 1.0 against 1.002 is.
                if (Math.Abs(viewModel.Min - parameter.Min) > 0.001)
                {
                    return true;
                }

                if (Math.Abs(viewModel.Max - parameter.Max) > 0.001)
                {
                    return true;
                }

                // Id and DataType are not part of this comparison.
                if (viewModel.ParameterType != parameter.ParameterType)
                {
                    return true;
                }

                if (viewModel.Colour != parameter.Colour)
                {
                    return true;
                }
            }

            // If we get to here then there are no changes
            return false;
        }

        /// <summary>
        /// Build and send the value event args 
        /// </summary>
        private void SendParameterSettings()
        {
            ((AssignableControl)EventAssignerControl).Send(new OscParameterValueEventArgs(ParameterSettings.Select(vm => vm.ToOscDeviceParameterData()).ToArray()));
        }

        /// <summary>
        /// Resets the view to reflect the last state sent by hardware
        /// </summary>
        private void ResetToHardwareState()
        {
            // If no state has been received yet there is nothing to revert to, but the flag is
            // still recomputed.
            if (currentEventArgs != null)
            {
                UpdateValues(currentEventArgs);
            }

            // Reset ChangedPending flag
            ChangesArePending = CheckForChangesPending();
        }

        /// <summary>
        /// Invoked from the apply command
        /// </summary>
        /// <param name="ignored">The parameter passed to the command</param>
        private void OnApplyParameterSettings(object ignored)
        {
            // Sending does not reset the flag here. It is recomputed only on a row edit or when
            // hardware reports state through HandleDisplay.
            SendParameterSettings();
        }

        /// <summary>
        /// Invoked from the clear pending command
        /// </summary>
        /// <param name="ignored">The parameter passed to the command</param>
        private void OnClearPending(object ignored)
        {
            ResetToHardwareState();
        }
    }
}
