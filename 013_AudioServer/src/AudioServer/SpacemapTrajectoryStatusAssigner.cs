using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Implements Spacemap.Status OSC and assigner functionality.
    /// </summary>
    class SpacemapTrajectoryStatusAssigner
    {
        /// <summary>
        /// Status string for 'Play'.
        /// </summary>
        private const string PlayStatus = "Play";

        /// <summary>
        /// Status string for 'Stop'.
        /// </summary>
        private const string StopStatus = "Stop";

        /// <summary>
        /// Status string for 'Pause'.
        /// </summary>
        private const string PauseStatus = "Pause";

        /// <summary>
        /// Hash that identifies the Spacemap trajectory status parameter on the Studio OSC device;
        /// it selects which network text function the status control is assigned to.
        /// </summary>
        private readonly int _statusFunctionHash = PartitionProvider.SortVector(OscDeviceType.Spacemap, SpacemapOscProtocol.TrajectoryStatusParameterId);

        /// <summary>
        /// The play switch function, whose LED shows the spacemap status.
        /// </summary>
        private readonly LedSwitchFunction _playSwitch;

        /// <summary>
        /// The stop switch function; it has no LED handling here and only sends Stop requests.
        /// </summary>
        private readonly LedSwitchFunction _stopSwitch;

        /// <summary>
        /// Control assigned to the text OSC function: outgoing requests are sent through it and
        /// reported status comes back through its DisplayChanged event.
        /// </summary>
        private readonly EventAssignerControl _statusControl;

        /// <summary>
        /// Last specified Spacemap Player Enum/Status string received.
        /// </summary>
        private string _currentStatus = StopStatus;

        /// <summary>
        /// A hashset of valid string values that can be specified as the current spacemap status.
        /// </summary>
        private static readonly HashSet<string> ValidStatuses = new HashSet<string> { PlayStatus, PauseStatus, StopStatus };

        /// <summary>
        /// Text value for 'Play'.
        /// </summary>
        private static readonly TextValueEventArgs PlayValue = new TextValueEventArgs(PlayStatus);

        /// <summary>
        /// Text value for 'Pause'.
        /// </summary>
        private static readonly TextValueEventArgs PauseValue = new TextValueEventArgs(PauseStatus);

        /// <summary>
        /// Text value for 'Stop'.
        /// </summary>
        private static readonly TextValueEventArgs StopValue = new TextValueEventArgs(StopStatus);

        /// <summary>
        /// Initializes a new instance of the <see cref="SpacemapTrajectoryStatusAssigner"/> class. Registers events interested in and business logic.
        /// Assigns the spacemap status assigner.
        /// </summary>
        /// <param name="instanceId">The assigner regularity.</param>
        /// <param name="id">The assigner Id.</param>
        public SpacemapTrajectoryStatusAssigner(AssignerRegularity instanceId, int id)
        {
            // Create the switch functions and the status control.
            _playSwitch = new LedSwitchFunction("SpacemapTrajectoryManager.Play", instanceId, id, 0, new[] { PlayStatus });
            _stopSwitch = new LedSwitchFunction("SpacemapTrajectoryManager.Stop", instanceId, id, 0, new[] { StopStatus });
            _statusControl = new EventAssignerControl(new ControlId("SpacemapTrajectoryManager.Status", instanceId, id, 0));

            // Register for value event.
            _playSwitch.SwitchChanged += PlaySwitch_SwitchChanged;
            _stopSwitch.SwitchChanged += StopSwitch_SwitchChanged;
            _statusControl.PrepareChanged += StatusControl_PrepareChanged;
            _statusControl.DisplayChanged += StatusControl_DisplayChanged;

            // Assign the status control to the text OSC function.
            Assigner.TheAssigner.AssignById(_statusControl, new NetworkFunctionId("TextOscFunction", instanceId, id, _statusFunctionHash, AssignerFunctionLocation.AudioServer));
        }

        /// <summary>
        /// Handles value event received from the play switch function.
        /// 'On' requests Play, 'Off' requests Pause, a toggle switches between them based on the last status.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">The value event arguments.</param>
        private void PlaySwitch_SwitchChanged(object sender, SwitchValueEventArgs e)
        {
            // Snapshot of the last reported status, used only for the toggle case; starts as Stop,
            // so the first toggle requests Play.
            var txtValue = _currentStatus;
            TextValueEventArgs value = null;
            if (e.SwitchValue == SwitchEventType.Press)
            {
                value = PlayValue;
            }
            else if (e.SwitchValue == SwitchEventType.Release)
            {
                value = PauseValue;
            }
            else if (e.SwitchValue == SwitchEventType.On)
            {
                // A toggle flips between Play and Pause from the last reported status, not from
                // the last request; a Stop status toggles to Play.
                switch (txtValue)
                {
                    case PlayStatus: 
                        value = PauseValue; 
                        break;
                    case PauseStatus:
                    case StopStatus: 
                        value = PlayValue; 
                        break;
                    default:
                        // Unreachable while _currentStatus only ever holds values accepted by
                        // IsValidStatus.
                        PriroraAssert.Fail("Invalid args received."); 
                        return;
                }
            }

            // Other switch event types leave value null, so nothing is sent.
            if (value != null)
            {
                // Only a request is sent; _currentStatus and the LED change when the player
                // reports its status back through DisplayChanged.
                _statusControl.Send(value);
            }
        }

        /// <summary>
        /// Forwards stop requests to the spacemap player assigner.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arguments.</param>
        void StopSwitch_SwitchChanged(object sender, SwitchValueEventArgs e)
        {
            // Both STOP and ON count as a stop press; OFF, such as a release, is ignored.
            if (e.SwitchValue == SwitchEventType.On || e.SwitchValue == SwitchEventType.Press)
            {
                _statusControl.Send(StopValue);
            }
        }

        /// <summary>
        /// Handles events from the control which this assigner is assigned to.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The PrepareEventArgs containing the display details.</param>
        private void StatusControl_PrepareChanged(object sender, PrepareEventArgs e)
        {
            // Each setter is called with false and PrepareAgain runs once at the end, so each
            // switch is re-prepared once rather than once per property.
            _playSwitch.SetInputValidity(e.InputValid, false);
            _playSwitch.SetOutputValidity(e.OutputValid, false);
            _playSwitch.SetBaseColour(e.BaseColour, false);
            _playSwitch.SetDisplayUnits(e.DisplayUnits, false);
            _playSwitch.PrepareAgain();
            _stopSwitch.SetInputValidity(e.InputValid, false);
            _stopSwitch.SetOutputValidity(e.OutputValid, false);
            _stopSwitch.SetBaseColour(e.BaseColour, false);
            _stopSwitch.SetDisplayUnits(e.DisplayUnits, false);
            _stopSwitch.PrepareAgain();
        }

        /// <summary>
        /// Stores the received spacemap status and drives the play LED accordingly.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">The new value received.</param>
        void StatusControl_DisplayChanged(object sender, ValueEventArgs e)
        {
            var value = e as TextValueEventArgs;
            // Non-text values and unknown strings are dropped, so _currentStatus only ever holds
            // Play, Pause or Stop.
            if (value == null || !IsValidStatus(value.TxtValue)) return;
            _currentStatus = value.TxtValue;

            // The play LED is lit only for Play; Pause and Stop both turn it off.
            if (_currentStatus.Equals(PlayStatus))
            {
                _playSwitch.SetLed(true);
                return;
            }

            if (_currentStatus.Equals(StopStatus) || _currentStatus.Equals(PauseStatus))
            {
                _playSwitch.SetLed(false);
            }
        }

        /// <summary>
        /// Determines whether the specified string value is valid.
        /// </summary>
        /// <param name="txt">The string value.</param>
        /// <returns>True if it can be displayed.</returns>
        static bool IsValidStatus(string txt)
        {
            return SpacemapTrajectoryStatusAssigner.ValidStatuses.Contains(txt);
        }
    }
}
