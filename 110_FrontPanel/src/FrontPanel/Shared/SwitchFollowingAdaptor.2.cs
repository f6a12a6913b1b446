/*
 * Links a front-panel rotary switch to a switch following block. A private control, assigned by id
 * at the FrontRotarySwitch location, forwards each LED display to a private LED function and also
 * remembers it as the current physical model. Switch input reaching that function becomes a true
 * or false follow value for the block and is echoed back out through the control.
 * OnFollowChangedEvent sends On or Off out through the control, tagged with the originating tile
 * when there is one.
 */
using PRIRORA.AssignerLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Provides switch on the front panel to allow an adaptor function to be set to 
    /// follow current selection.
    /// </summary>
    internal class SwitchFollowingAdaptor
    {
        /// <summary>
        /// The block that holds the follow state. Press handling and every accepted switch value
        /// are delegated to it.
        /// </summary>
        private readonly SwitchFollowingBlock _switchFollowingBlock;
        private readonly FollowingSwitchType _followingSwitchType;

        public SwitchFollowingAdaptor(FollowingSwitchType followingSwitchType, string devices, AssignerRegularity regularity, int regular, int index, AssignerFunctionLocation assignerFunctionLocation,
            SwitchFollowingBlock switchFollowingBlock)
        {
            _followingSwitchType = followingSwitchType;
            _switchFollowingBlock = switchFollowingBlock;
            // The control name is the devices string plus a fixed suffix, and the function name is
            // FollowPrefix plus the devices string. For example, devices "X" gives
            // "X.FollowAdaptor.Control" and "Follow.X".
            _followingSwitchAssignerControl = new SwitchFollowingAdaptorControl(devices + ".FollowAdaptor.Control", regularity, regular,
                index, this);
            _switchLedFunction = new SwitchFollowingAdaptorFunction(FollowPrefix + devices, regularity, regular, index,
                this);

            // This id, built from the same devices, regularity, regular and index, names the
            // function that the control is bound to at the given location.
            var functionId = new FunctionId(devices, regularity, regular, index);
            Assigner.TheAssigner.AssignById(_followingSwitchAssignerControl.Id, AssignerControlLocation.FrontRotarySwitch, functionId, assignerFunctionLocation);
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource( "SwitchFollowingAdaptor" );

        /// <summary>
        /// Receives the information on front panel switches from the control and passes it to the SwitchFolloingBlock 
        /// in the correct form.
        /// </summary>
        /// <param name="value"></param>
        private void OnSwitchInput(SwitchValueEventArgs value)
        {
            SwitchEventType valueType = value.SwitchValue;
            bool isValid;
            bool? inputValue = null;
            // A press lets the block decide the new value from the last LED model seen. On and Off
            // map directly to true and false, and any other event type is ignored.
            switch (valueType)
            {
                case SwitchEventType.ButtonPress:
                    isValid = true;
                    // If no LED display has arrived yet, _currentPhysicalAdaptorModel is still
                    // null here.
                    inputValue = _switchFollowingBlock.ProcessAdaptorPressInput(_followingSwitchType, _currentPhysicalAdaptorModel);
                    break;

                case SwitchEventType.On:
                    isValid = true;
                    inputValue = true;
                    break;

                case SwitchEventType.Off:
                    isValid = true;
                    inputValue = false;
                    break;

                default:
                    isValid = false;
                    break;
            }
            // Only the three handled cases set isValid to true, so other event types never reach
            // the block.
            if (isValid)
            {
                TileSwitchValueEventArgs.TileInfo originatingTileInfo = null;
                // Only tile switch events carry an originating tile. For plain switch events, null
                // is passed on.
                if (value is TileSwitchValueEventArgs switchVal)
                {
                    originatingTileInfo = switchVal.OriginatingTileInfo;
                }

                _switchFollowingBlock.HandleSwitchInput(_followingSwitchType, inputValue.Value, originatingTileInfo);
            }
        }

        /// <summary>
        /// Stores the physical model so that it can be displayed on the appropriate LED colour.
        /// </summary>
        /// <param name="inColour"></param>
        private void OnDisplayInput(LedValueEventArgs inColour)
        {
            _currentPhysicalAdaptorModel = inColour;
        }

        /// <summary>
        /// Send either an on or off switch message to the SwitchAssignerControl.  
        /// If originatingTile is set, use that, else use the hard Follow On/Off.
        /// </summary>
        public void OnFollowChangedEvent(bool status, TileSwitchValueEventArgs.TileInfo originatingTileInfo)
        {
            ValueEventArgs followStatus;
            // With a tile, a new tile switch value carries that tile's id: status true with tile
            // id 3 gives an On event for tile 3. Without a tile, the shared On or Off value is
            // sent.
            if (originatingTileInfo != null)
            {
                followStatus = new TileSwitchValueEventArgs(status ? SwitchEventType.On : SwitchEventType.Off, originatingTileInfo.TileId);
            }
            else
            {
                followStatus = status ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }
            _followingSwitchAssignerControl.Send(followStatus);
        }

        private LedValueEventArgs _currentPhysicalAdaptorModel;

        public const string FollowPrefix = "Follow.";

        /// <summary>
        /// The control side: each LED display arriving at the control goes to the adaptor's LED
        /// function and to OnDisplayInput, and prepare data goes to the LED function.
        /// </summary>
        private class SwitchFollowingAdaptorControl : AssignerControl
        {
            private readonly SwitchFollowingAdaptor _adaptor;

            public SwitchFollowingAdaptorControl(string name, AssignerRegularity regularity, int regular, int index, SwitchFollowingAdaptor switchFollowingAdaptor)
                : base(name, regularity, regular, index)
            {
                _adaptor = switchFollowingAdaptor;
            }

            public override void Display(ValueEventArgs e)
            {
                // The LED value is sent to the function's displays first and then stored as the
                // current model. Any other value type is only traced as an error.
                if (e is LedValueEventArgs ledDisplay)
                {
                    _adaptor._switchLedFunction.SendToDisplays(ledDisplay);
                    _adaptor.OnDisplayInput(ledDisplay);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                                           e.GetType(), typeof(LedValueEventArgs));
                }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                HelperFunctions.PassOnPrepareData(e, _adaptor._switchLedFunction, true, true, true, true);
            }
        }

        /// <summary>
        /// The function side: an on/off function with a blue LED, instrument validity for both
        /// input and output, and the legend SwitchFollow.
        /// </summary>
        private class SwitchFollowingAdaptorFunction : AssignerFunction
        {
            private readonly SwitchFollowingAdaptor _adaptor;

            public SwitchFollowingAdaptorFunction(string name, AssignerRegularity regularity, int regular, int index, SwitchFollowingAdaptor switchFollowingAdaptor)
                : base(name, regularity, regular, index, DisplayAs.OnOff, null, InputValidity.Instrument, OutputValidity.Instrument,
                DisplayUnits.Dionysus, LedColourType.Blue, true)
            {
                _adaptor = switchFollowingAdaptor;

                AddLegends(FieldLegends);
            }

            private static readonly string[] FieldLegends = new[] { "SwitchFollow" };

            protected override void Input(ValueEventArgs e)
            {
                // Switch input is processed by the adaptor first and then sent back out through
                // the control unchanged. Non-switch values are only traced.
                if (e is SwitchValueEventArgs switchValue)
                {
                    _adaptor.OnSwitchInput(switchValue);
                    _adaptor._followingSwitchAssignerControl.Send(switchValue);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
                }
            }
        }

        private readonly SwitchFollowingAdaptorControl _followingSwitchAssignerControl;
        private readonly SwitchFollowingAdaptorFunction _switchLedFunction;
    }
}
