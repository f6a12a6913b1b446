using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
    /// <summary>
    /// Generic base class for implementations of the Redundancy_Enabled_State generic function.
    /// </summary>
    public abstract class RedundancyEnabledStateFunction : BoolGenericFunction
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("BulkIO.GenericControl.Functions.RedundancyEnabledStateFunction",
                                    SourceLevels.Information);

        /// <summary>
        /// Gets <see cref="IHasRedundancy"/> object the rest of this class operates on.
        /// </summary>
        private readonly IHasConfigurableHardwareRedundancy redundant_component;

        private IHasConfigurableHardwareRedundancy redundant_device
        {
            get { return redundant_component; }
        }

        /// <summary>
        /// Force redundancy on.
        /// </summary>
        public bool ForcingRedundancyOn
        {
            get { return forcing_redundancy_on; }
            set
            {
                // Setting the same value does nothing, so validity and value are not re-sent.
                if (forcing_redundancy_on == value)
                {
                    return;
                }

                forcing_redundancy_on = value;

                // Input is valid only while forcing; otherwise the assigner input is marked
                // invalid.
                var new_validity = forcing_redundancy_on ? InputValidity.InputValid : InputValidity.InputInvalid;
                GenericAssignerFunction.SetInputValidity(new_validity, true);

                var new_value = forcing_redundancy_on ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                // Forcing on also drives the logical value to True, and forcing off drives it to
                // False.
                SetValue(new_value, false, FunctionNewValueOrigin.Unknown);
            }
        }

        private bool forcing_redundancy_on;

        /// <summary>
        /// Initializes a new instance of the <see cref="RedundancyEnabledStateFunction"/> class.
        /// </summary>
        /// <param name="functionId">
        /// general details of the function.
        /// </param>
        /// <param name="redundantComponent">
        /// The object that this function reads from and writes to.
        /// </param>
        protected RedundancyEnabledStateFunction(FunctionId functionId, IHasConfigurableHardwareRedundancy redundantComponent)
            : base(BoolValueEventArgs.False, false)
        {
            redundant_component = redundantComponent;

            SetFunctions(new ProcessType(functionId, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                         new NoGenericGrouping(this));

            // The field is assigned above so the handler can read it if the event fires during
            // construction.
            redundant_device.RedundancyChanged += handle_redundancy_changed;
        }

        private void handle_redundancy_changed(object sender, RedundancyEventArgs e)
        {
            detect_changed_redundancy();
        }

        /// <summary>
        /// Method to update the hardware status based on the settings in the Generic Function.
        /// </summary>
        protected override void UpdateHardware()
        {
            // A read-only redundancy takes no set request, so nothing is sent.
            if (redundant_device.Redundancy.IsReadOnly)
            {
                return;
            }

            if (ForcingRedundancyOn && !CurrentBoolValue.BoolValue)
            {
                // This can happen in the following scenario:
                //   RedundancyEnabledState retrieves Redundancy.IsEnabled[false] and sets itself to False
                //   RedundancyEnabledState.ForcingRedundancyOn is changed to True - causes UpdateHardware
                //   RedundancyEnabledState.UpdateHardware issues the redundancy set request based on our logical status.
                //   RedundancyAssigner receives a redundancy retrieve with Redundancy.IsEnabled[true]
                //       (because we haven't yet communicated our logical status to the device)
                //   RedundancyEnabledState adopts Redundancy.IsEnabled[true] ignoring command to set redundancy true
                trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateHardware forcing {0} to true", redundant_device.SystemName);
                // Re-assert True instead of sending the request; the hardware is then set from the
                // logical True.
                SetValue(BoolValueEventArgs.True, true);
                return;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateHardware setting {0} to {1}", redundant_device.SystemName, CurrentBoolValue.BoolValue);
            // Sends whatever the logical value is, even when the hardware already matches.
            request_set_redundancy_state();
        }

        /// <summary>
        /// Work out what the appropriate redundancy switch position has become and update the function to show it.
        /// </summary>
        private void detect_changed_redundancy()
        {
            var redundancy = redundant_component.Redundancy;

            // The hardware will not take a set request, so only the logical value is adjusted
            // here.
            if (redundancy.IsReadOnly)
            {
                // Cover for hardware ignoring the set command.
                // This can happen in the following scenario:
                //   UpdateHardware issues the redundancy set request based on our logical status.
                //   We receive a redundancy retrieve with Redundancy.IsEnabled[true]
                //   (because we still haven't updated our logical status to the device)
                //   but it is too late to update our logical status because the device has already ignored the command
                // Think we are redundant? Updating status later will make us valid again
                if (redundancy.IsEnabled && !ForcingRedundancyOn)
                {
                    // Drop the logical value to False unless forcing; forced-on functions keep
                    // True.
                    SetValue(BoolValueEventArgs.False, false);
                }
            }
            else
            {
                update_value_to_match_redundancy();
            }
        }

        private void update_value_to_match_redundancy()
        {
            var our_value_as_bool = CurrentBoolValue.BoolValue;
            trace.TraceEvent(TraceEventType.Verbose, 0, "Processing {0} redundancy, expecting status={1}", redundant_component, our_value_as_bool);

            // Only send a request when the hardware disagrees with the logical value, to avoid
            // repeated set requests.
            if (redundant_component.Redundancy.IsEnabled == our_value_as_bool)
            {
                // cool, hardware implements our desired setting, don't need to be stressed
                return;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy status not as expected; correcting to {1}", redundant_component, our_value_as_bool);
            request_set_redundancy_state();
        }

        private void request_set_redundancy_state()
        {
            redundant_device.RequestSetRedundancyEnabled(CurrentBoolValue.BoolValue);
        }

        #region Nested type: ProcessType

        private sealed class ProcessType : SwitchGenericAssignerFunction
        {
            /// <summary>
            /// Lookup path passed to the switch assigner function: short name, then long name.
            /// </summary>
            private static readonly string[] lookup_path = { "Rdnd", "Redundancy Status" };

            public ProcessType(FunctionId functionId, GenericFunction genericFunction)
                : base(functionId,
                    lookup_path,
                    genericFunction)
            {
            }

            public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                                          ValueEventArgs currentUngroupedValue,
                                                          ValueEventArgs linkedRawInputVal,
                                                          out bool ignoreAction)
            {
                var just_this_one = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal,
                                                        out ignoreAction);
                
                // Logs only actions the base class did not ignore.
                if (!ignoreAction)
                {
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "Processed Assigner action from {0}; value was {1}, now {2}.", Id, currentUngroupedValue, just_this_one);
                }
                return just_this_one;
            }
        }

        #endregion
    }
}
