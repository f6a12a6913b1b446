/*
 * Adapter that links one switch type to the follow logic in DialogInvokerRegistryTree. The
 * constructor creates a front-panel control and a command function, then assigns the control to
 * the function id it was given. Switch input arriving at the command function is decoded by
 * HandleSwitchValue, which asks the follow manager to set the other types; the input is then
 * echoed through the control. LED updates coming back through the control are shown on the command
 * function and cached for later FollowCommand decisions. SplitStore is how the manager drives this
 * adapter's control.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;


namespace FrontPanel.Shared
{
    internal class SelectionListRegistryTree
    {
        #region CONSTANTS
        /// <summary>
        /// Prefix for the command function id; for id "X" the function is "Follow.X".
        /// </summary>
        public const string FollowLegendStart = "Follow.";
        #endregion

        #region STATICS
        /// <summary>
        /// Trace source used to log input of the wrong event type before it is dropped.
        /// </summary>
        private static readonly SeverityTraceSource EventSource = new SeverityTraceSource("SwitchFollowingAdaptor", true);
        #endregion

        #region PRIVATES
        private readonly MenuItemRegistryTree switchType;
        private readonly DialogInvokerRegistryTree followManager;
        private readonly FollowAdaptorControl adaptorControl;
        private readonly FollowAdaptorFunction adaptorFunction;
        /// <summary>
        /// Last LED state seen by Display. It is null until the first update, so a FollowCommand
        /// with no registered delegate resolves to off.
        /// </summary>
        private LedValueEventArgs ledValue;
        #endregion


        #region CONSTRUCTORS
        public SelectionListRegistryTree(MenuItemRegistryTree switchType, string id, AssignerRegularity assUrl, int modNo, int chanNo, 
            AssignerFunctionLocation assignerFunctionLocation,DialogInvokerRegistryTree followManager)
        {
            this.switchType = switchType;
            this.followManager = followManager;

            // Both ids derive from id: id "X" gives "X.FollowAdaptor.Control" for the control and
            // "Follow.X" for the command function.
            this.adaptorControl = new FollowAdaptorControl(id + ".FollowAdaptor.Control", assUrl, modNo, chanNo, this);
            this.adaptorFunction = new FollowAdaptorFunction(FollowLegendStart + id, assUrl, modNo, chanNo, this);

            FunctionId functionId = new FunctionId(id, assUrl, modNo, chanNo);
            // Binds the adaptor control on the front panel to the function named by id, not to the
            // adaptor function created above.
            Assigner.TheAssigner.AssignById(this.adaptorControl.Id, AssignerControlLocation.Front, functionId, assignerFunctionLocation);
        }
        #endregion

        #region METHODS

        private void HandleSwitchValue(SwitchValueEventArgs oValue)
        {
            SwitchEventType switchEventType = oValue.SwitchValue;
            bool setTheFollow;
            bool? turnOn = null;

            // Every branch that sets setTheFollow to true also assigns turnOn, so turnOn.Value
            // below is never read unset.
            switch (switchEventType)
            {
                case SwitchEventType.FollowProgSetOff:
                case SwitchEventType.FollowProgSetOn:
                    setTheFollow = true;
                    turnOn = (switchEventType == SwitchEventType.FollowProgSetOn);
                    break;
                case SwitchEventType.FollowCommand:
                    setTheFollow = true;
                    // Uses the delegate registered for this switch type if there is one; otherwise
                    // true only when the cached LED is On.
                    turnOn = this.followManager.LoadControl(this.switchType, this.ledValue);
                    break;
                // AfvSet and any other event leave following unchanged.
                case SwitchEventType.AfvSet:
                default:
                    setTheFollow = false;
                    break;
            }

            if (setTheFollow)
            {
                TileSwitchValueEventArgs.TileInfo originatingTileInfo = null;

                // Tile details are passed on only when the event came from a tile, so SplitStore
                // can reply with a tile event.
                TileSwitchValueEventArgs tileSwitchEvArgs = oValue as TileSwitchValueEventArgs;
                if (tileSwitchEvArgs != null)
                    originatingTileInfo = tileSwitchEvArgs.OriginatingTileInfo;

                // The manager skips this switch type and sets each other type whose follow setting
                // for this path type is on.
                this.followManager.UnregisterEditor(this.switchType, turnOn.Value, originatingTileInfo);
            }
        }

        private void UpdateLedValue(LedValueEventArgs e)
        {
            this.ledValue = e;

        }
        #endregion
        /// <summary>
        /// Called to set this ASSIGNER function ON or OFF.
        /// </summary>
        /// <param name="e"><code>true</code> / <code>false</code> to turn on / off following.</param>
        /// <param name="originatingTileInfo">The input tile information.</param>
        public void SplitStore(bool e, TileSwitchValueEventArgs.TileInfo originatingTileInfo)
        {
            ValueEventArgs boolValue;

            // With tile info, the value is a tile event carrying FollowProgSetOn or
            // FollowProgSetOff and the tile id. Without it, a plain On or Off switch value is
            // sent.
            if (originatingTileInfo != null)
            {
                SwitchEventType switchEventType = e ? SwitchEventType.FollowProgSetOn : SwitchEventType.FollowProgSetOff;
                boolValue = new TileSwitchValueEventArgs(switchEventType, originatingTileInfo.TileId);
            }
            else
                boolValue = e ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;

            this.adaptorControl.Send(boolValue);
        }


        #region HELPER CLASSES

        /// <summary>
        /// A control that exists on the FRONT panel of all devices (so that cages can follow all of the panels).
        /// </summary>
        private class FollowAdaptorControl : AssignerControl
        {
            #region PRIVATES
            private SelectionListRegistryTree owner;
            #endregion
            #region CONSTRUCTORS
            public FollowAdaptorControl(string id, AssignerRegularity assType, int modNo, int chanNo, SelectionListRegistryTree owner)
                : base(id, assType, modNo, chanNo)
            {
                this.owner = owner;
            }
            #endregion

            private void FreeMemory()
            {
            }

            /// <summary>
            /// Non-LED values are logged and dropped. LED values update the command function's
            /// displays first and then the cached state.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs ledValue = e as LedValueEventArgs;
                if (ledValue == null)
                {
                    EventSource.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                // Update the LED function
                this.owner.adaptorFunction.SendToDisplays(ledValue);

                // Let the main object know what the current status of the LED is
                this.owner.UpdateLedValue(ledValue);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Hands the control's prepare request on to the command function.
                HelperFunctions.PassOnPrepareData(e, this.owner.adaptorFunction, true, true);
            }
        }

        /// <summary>
        /// A command function that the console expects to have so we can turn on/off following.
        /// </summary>
        private class FollowAdaptorFunction : AssignerFunction
        {
            private readonly SelectionListRegistryTree _owner;
            private static readonly string[] assLegends = new[] { "SwitchFollow" };

            public FollowAdaptorFunction(string id, AssignerRegularity assType, int modNo, int chanNo, SelectionListRegistryTree owner)
                : base(id, assType, modNo, chanNo, DisplayAs.AlphaCommand, null, InputValidity.StandardInput,
                       OutputValidity.NoOutput, DisplayUnits.NonUnity, LedColourType.AllGreen, true)
            {
                this._owner = owner;
                this.AddLegends(assLegends);
            }

            #region Methods
            private void FreeMemory()
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs sweOnOffSwitch = e as SwitchValueEventArgs;

                // Non-switch input is logged and ignored.
                if(sweOnOffSwitch == null)
                {
                    EventSource.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
                    return;
                }

                // The switch is handled first and then echoed through the control, so followers
                // are set before the control sends this value.
                this._owner.HandleSwitchValue(sweOnOffSwitch);
                this._owner.adaptorControl.Send(sweOnOffSwitch);
            }
            #endregion
        }

        #endregion
    }
}
