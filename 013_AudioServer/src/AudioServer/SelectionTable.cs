using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.OscControl;

namespace AudioServer
{
    /// <summary>
    /// Provides a table that allows DAW targetting when there's more than one DAW connected.
    /// </summary>
    internal sealed class SelectionTable : DockingPaneDesigner
    {
        private readonly PRIRORA.AssignerLib.EventAssignerControl masterTrackerControl;
        private StraightThroughFunction[] straightThroughFunctions;

        /// <summary>
        /// Creates a new SelectionTable of the specified Regularity and path
        /// </summary>
        public SelectionTable(AssignerRegularity regularity, int path)
            : base(regularity, path, AutoSection.Osc)
        {
            // The straight-through functions are created before the master tracker control and
            // before this constructor subscribes to anything.
            this.CreateStraightThroughFunctions();

            // The control id uses this table's regularity and path, so each table has its own
            // tracker control.
            masterTrackerControl = new PRIRORA.AssignerLib.EventAssignerControl(new ControlId("LisaMasterTracker", regularity, path, 0));
            masterTrackerControl.DisplayChanged += this.OnMasterTrackerDisplayChanged;
        }

        /// <summary>
        /// Return the sendOsc level function, which is the first real OSC function of the table.
        /// </summary>
        protected override SymbolStream PathFaderFunction
        {
            get
            {
                // An audio engine state device has no send level function, so callers must allow
                // for null here.
                if (this.AttachMethod == OscDeviceType.Generic)
                {
                    return null;
                }

                // This relies on RealOscFunctions holding at least one entry when the device is
                // not an audio engine state.
                return RealOscFunctions[0];
            }
        }

        /// <summary>
        /// Creates the straight through functions for the fader gain, fader mute and solo parameters.
        /// </summary>
        private void CreateStraightThroughFunctions()
        {
            // The array size must match the three functions assigned below.
            this.straightThroughFunctions = new StraightThroughFunction[3];

            // Fader gain
            StraightThroughFunction faderGainFunction = new StraightThroughFunction(new FunctionId("FaderGain", this.Regularity, Regular, 0), new ControlId("FaderGainControl", this.Regularity, Regular, 0));
            faderGainFunction.AssignToFunction(this.ReduceTextFile(ParameterType.Real, 0));

            // Fader mute
            StraightThroughFunction faderMuteFunction = new StraightThroughFunction(new FunctionId("FaderMute", this.Regularity, Regular, 0), new ControlId("FaderMuteControl", this.Regularity, Regular, 0));
            faderMuteFunction.AssignToFunction(this.ReduceTextFile(ParameterType.ToggleSwitch, 0));

            // Solo, on the second fader mute instance
            StraightThroughFunction soloFunction = new StraightThroughFunction(new FunctionId("Solo", this.Regularity, Regular, 0), new ControlId("SoloControl", this.Regularity, Regular, 1));
            soloFunction.AssignToFunction(this.ReduceTextFile(ParameterType.ToggleSwitch, 1));

            this.straightThroughFunctions[0] = faderGainFunction;
            this.straightThroughFunctions[1] = faderMuteFunction;
            this.straightThroughFunctions[2] = soloFunction;
        }

        #region DockingPaneDesigner Overrides

        protected override void BuildDatabase(object sender, OscDeviceTypeEventArgs e)
        {
            var oldModel = this.AttachMethod;
            // Model and index are read before base.BuildDatabase runs, while they still describe
            // the previous device.
            var oldIndex = this.DeviceIndexFunction.CurrentIntValue;

            if (oldModel != default(OscDeviceType))
            {
                // The previous device no longer uses this path.
                Singleton<OscDeviceAvailabilityByPathRegularityFunctions>.Instance.DeviceUnassignedFromOscControlPath(Regular, oldModel, oldIndex);
            }

            // The new device is registered only when the event's index matches the current index
            // and the type is not the default. Registration still uses the old index.
            if (e.DeviceIndex.Equals(DeviceIndexFunction.CurrentIntValue)
                && e.DeviceType != default(OscDeviceType))
            {
                // If the new device is a DAW, assign the master tracker function.
                if (e.DeviceType == OscDeviceType.Lisa)
                {
                    this.AssignMasterTracker();
                }
                Singleton<OscDeviceAvailabilityByPathRegularityFunctions>.Instance.DeviceAssignedToOscControlPath(Regular, e.DeviceType, oldIndex);
            }
            // The base method runs last so that the availability updates above see the state from
            // before the change.
            base.BuildDatabase(sender, e);
        }

        protected override void UnregisterRegistry()
        {
            // The current device no longer uses this path.
            int oldIndex = this.DeviceIndexFunction.CurrentIntValue;
            // Captured before base.UnregisterRegistry, which may change the current device.
            OscDeviceType oldModel = this.AttachMethod;
            if (oldModel != default(OscDeviceType))
            {
                Singleton<OscDeviceAvailabilityByPathRegularityFunctions>.Instance.DeviceUnassignedFromOscControlPath(
                    Regular,
                    oldModel,
                    oldIndex);
            }

            // An index of zero or less means no device is selected, so there is nothing to
            // re-register.
            if (oldIndex > 0)
            {
                // A valid device index value has been detected, so continue processing the old device index value
                var oldDeviceType = Singleton<OscDeviceSettingsManager>.Instance.GetTypeOfDeviceAtIndex(oldIndex);

                if (oldDeviceType != default(OscDeviceType))
                {
                    // If the device is a DAW, assign the master tracker function.
                    if (oldDeviceType == OscDeviceType.Lisa)
                    {
                        this.AssignMasterTracker();
                    }
                    Singleton<OscDeviceAvailabilityByPathRegularityFunctions>.Instance.DeviceAssignedToOscControlPath(
                        Regular,
                        oldDeviceType,
                        oldIndex);
                }
            }
            base.UnregisterRegistry();
        }

        #endregion

        #region Helper Methods

        private void AssignMasterTracker()
        {
            // The tracker is always bound at index 0 of the MasterTracker regularity, whatever
            // this table's path is.
            Assigner.TheAssigner.AssignById(this.masterTrackerControl, new NetworkFunctionId("LisaMasterTracker", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
        }
        #endregion

        /// <summary>
        /// Passes the new value of the master tracker control on to the first real OSC function and unassigns the control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="value">The new value.</param>
        private void OnMasterTrackerDisplayChanged(object sender, ValueEventArgs value)
        {
            // Only real values are forwarded. Any other kind of value is asserted as an error and
            // is not applied.
            if (value is RealValueEventArgs realValueEventArgs)
                this.RealOscFunctions[0].SetValue(realValueEventArgs, false, FunctionNewValueOrigin.Unknown);
            else
                PriroraAssert.Fail("Incorrect ValueEventArgs");
            // The control is unassigned after every change, so the tracker hands over at most one
            // value for each AssignMasterTracker call.
            Assigner.TheAssigner.Assign(this.masterTrackerControl, Assigner.TheAssigner.NoFunction);
        }
    }
}
