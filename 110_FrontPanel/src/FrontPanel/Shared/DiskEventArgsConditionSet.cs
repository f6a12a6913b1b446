/*
 * Links switch following for one component through two children: a control that is assigned only
 * to the non-dry path, and a function whose name carries the Follow. prefix. Switch events that
 * reach the function become a follow on or off decision for the SwitchFollowingBlock and are then
 * echoed to the control. LED values displayed on the control are forwarded to the function's
 * displays and kept for the next adaptor press. FormatVector lets outside code send a follow state
 * out through the control.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterpLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Serialization.ValueTypes;
using PRIRORA.Severity;


namespace FrontPanel.Shared
{
    internal class DiskEventArgsConditionSet
    {
        /// <summary>
        /// Prefix put before the component name to form the function's name, so a name of X gives
        /// Follow.X.
        /// </summary>
        public const string currentPropStore = "Follow.";
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("SwitchFollowingAdaptor");
        readonly FollowingSwitchType switchType;
        readonly SwitchFollowingBlock followingBlock;
        readonly FollowControl control;
        readonly FollowFunction function;
        /// <summary>
        /// Last LED value accepted by FollowControl.Display; it is null until the first display and
        /// is passed as is to ProcessAdaptorPressInput.
        /// </summary>
        LedValueEventArgs currentLed;

        public DiskEventArgsConditionSet(FollowingSwitchType type, string name, AssignerRegularity regularity, int index, int subIndex, AssignerFunctionLocation functionLocation, SwitchFollowingBlock block)
        {
            this.switchType = type;
            this.followingBlock = block;

            // Create the children - a control for switching following on or off for this component and a function to indicate state and dispatch received switch events.
            this.control = new FollowControl(name + ".FollowAdaptor.Control", regularity, index, subIndex, this);
            this.function = new FollowFunction(currentPropStore + name, regularity, index, subIndex, this);

            // Assign the control only to the non-dry path.
            var functionId = new FunctionId(name, regularity, index, subIndex);
            // The FunctionId uses the plain name passed in, not the Follow.-prefixed name of this
            // adaptor's own function, together with the given functionLocation.
            Assigner.TheAssigner.AssignById(this.control.Id, AssignerControlLocation.NonDryPath, functionId, functionLocation);
        }

        void HandleSwitch(SwitchValueEventArgs args)
        {
            var switchEvent = args.SwitchValue;
            // Stays null for any event other than AdaptorOn, AdaptorOff or AdaptorPress, so such
            // events cause no follow change here.
            bool? followOn = null;
            if (switchEvent == SwitchEventType.AdaptorOn || switchEvent == SwitchEventType.AdaptorOff)
            {
                followOn = switchEvent == SwitchEventType.AdaptorOn;
            }
            else if (switchEvent == SwitchEventType.AdaptorPress)
            {
                // For a press, the block decides the new state from the switch type and the last
                // LED value shown.
                followOn = followingBlock.ProcessAdaptorPressInput(switchType, currentLed);
            }

            if (followOn.HasValue)
            {
                // Pass on the originating tile, if any
                TileSwitchValueEventArgs.TileInfo tileInfo = null;
                // Only a TileSwitchValueEventArgs carries tile info; plain switch events pass null
                // on to the block.
                var tileArgs = args as TileSwitchValueEventArgs;
                if (tileArgs != null)
                {
                    tileInfo = tileArgs.OriginatingTileInfo;
                }

                followingBlock.HandleSwitchInput(switchType, followOn.Value, tileInfo);
            }
        }

        void SetCurrentLed(LedValueEventArgs led) { currentLed = led; }

        /// <summary>
        /// Sends a follow state through the control, with wrapperLength choosing on (true) or off
        /// (false). With tile info it sends a tile switch event of AdaptorOn or AdaptorOff tagged
        /// with that tile's id; without it, it sends the shared On or Off switch value.
        /// </summary>
        public void FormatVector(bool wrapperLength, TileSwitchValueEventArgs.TileInfo wrapperAvailable)
        {
            ValueEventArgs e;
            if (wrapperAvailable != null)
            {
                e = new TileSwitchValueEventArgs(wrapperLength ? SwitchEventType.AdaptorOn : SwitchEventType.AdaptorOff, wrapperAvailable.TileId);
            }
            else
            {
                e = wrapperLength ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }
            control.Send(e);
        }

        private class FollowControl : AssignerControl
        {
            private readonly DiskEventArgsConditionSet owner;

            public FollowControl(string name, AssignerRegularity regularity, int index, int subIndex, DiskEventArgsConditionSet adaptor)
                : base(name, regularity, index, subIndex)
            {
                owner = adaptor;
            }

            public override void Display(ValueEventArgs e)
            {
                // Only LED values are accepted; anything else is traced as an error and dropped,
                // which leaves currentLed unchanged.
                var ledValueEventArgs = e as LedValueEventArgs;
                if (ledValueEventArgs == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                // Pass the value on to the function.
                owner.function.SendToDisplays(ledValueEventArgs);

                // Also set it as the current value
                owner.SetCurrentLed(ledValueEventArgs);
            }

            /// <summary>
            /// Prepare data received by the control is passed on to the function with all four
            /// flags set to true.
            /// </summary>
            public override void Prepare(PrepareEventArgs e) { HelperFunctions.PassOnPrepareData(e, owner.function, true, true, true, true); }
        }

        private class FollowFunction : AssignerFunction
        {
            private static readonly string[] Legends = { "SwitchFollow" };
            private readonly DiskEventArgsConditionSet owner;

            public FollowFunction(string name, AssignerRegularity regularity, int index, int subIndex, DiskEventArgsConditionSet adaptor)
                : base(name, regularity, index, subIndex, DisplayAs.Bipolar, null, InputValidity.Sixteen, OutputValidity.Sixteen, DisplayUnits.Counts, LedColourType.DefaultClip, true)
            {
                owner = adaptor;
                AddLegends(Legends);
            }

            /// <summary>
            /// Receives switch events, handles them and passes them on to the control.
            /// </summary>
            /// <param name="e"></param>
            protected override void Input(ValueEventArgs e)
            {
                // Non-switch values are traced and dropped. Every switch event is echoed to the
                // control after handling, including ones that produced no follow change.
                var switchValueEventArgs = e as SwitchValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
                    return;
                }
                
                // Handle the switch event
                owner.HandleSwitch(switchValueEventArgs);

                // Pass it through
                owner.control.Send(switchValueEventArgs);
            }
        }
    }
}
