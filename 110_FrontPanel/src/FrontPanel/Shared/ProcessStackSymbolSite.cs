/*
 * Places an adaptor between a panel switch and the follow function it stands for. The adaptor
 * control is assigned to the real function, and the adaptor function is published under the
 * Follow. prefix for panels to use. Panel presses go through the following block, which decides
 * the switch state, and then on to the real function. LED displays coming back are forwarded to
 * the panels and cached, because the next press depends on them. SendSwitchState lets the block
 * drive the real function without any panel input.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.FrontPanel.Shared.SwitchFollowing;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using System.Diagnostics;

    internal class ProcessStackSymbolSite
    {
        /// <summary>
        /// Panels assign to names that carry this prefix, so the unprefixed name still refers to
        /// the real function.
        /// </summary>
        public const string FunctionNamePrefix = "Follow.";
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SwitchFollowingAdaptor");
        private readonly FollowingSwitchType switchType;
        private readonly SwitchFollowingBlock followingBlock;
        private readonly AdaptorControl control;
        private readonly AdaptorFunction function;
        /// <summary>
        /// Null until the first LED display comes back; ProcessAdaptorPressInput receives it as it
        /// is.
        /// </summary>
        private LedValueEventArgs ledState;

        public ProcessStackSymbolSite(FollowingSwitchType switchType, string name, AssignerRegularity regularity, int regular, int subRegular, AssignerFunctionLocation location, SwitchFollowingBlock followingBlock)
        {
            this.switchType = switchType;
            this.followingBlock = followingBlock;

            this.control = new AdaptorControl(name + ".FollowAdaptor.Control", regularity, regular, subRegular, this);
            this.function = new AdaptorFunction(FunctionNamePrefix + name, regularity, regular, subRegular, this);

            FunctionId functionToAssign =
                    new FunctionId(name, regularity, regular, subRegular);

            // The control's ID is used to bind it, in the given location, to the unprefixed real
            // function.
            Assigner.TheAssigner.AssignById(this.control.Id, AssignerControlLocation.CentreControl, functionToAssign, location);
        }

        /// <summary>
        /// Pressed is a momentary press, whose resulting state the block works out from the cached
        /// LED. On and Off carry an explicit state. Any other switch event is ignored.
        /// </summary>
        private void HandleInput(SwitchValueEventArgs switchState)
        {
            switch (switchState.SwitchValue)
            {
                case SwitchEventType.Pressed:
                    // The tile information is null for input that did not come from a tile.
                    followingBlock.HandleSwitchInput(switchType, followingBlock.ProcessAdaptorPressInput(switchType, ledState), (switchState as TileSwitchValueEventArgs)?.OriginatingTileInfo);
                    break;
                case SwitchEventType.On:
                case SwitchEventType.Off:
                    followingBlock.HandleSwitchInput(switchType, switchState.SwitchValue == SwitchEventType.On, (switchState as TileSwitchValueEventArgs)?.OriginatingTileInfo);
                    break;
            }
        }

        private void StoreLedState(LedValueEventArgs state)
        {
            ledState = state;
        }

        /// <summary>
        /// A tile source is preserved in the value sent on, so the real function can still see
        /// which tile asked for the change.
        /// </summary>
        public void SendSwitchState(bool isOn, TileSwitchValueEventArgs.TileInfo tileInfo)
        {
            ValueEventArgs switchValue;
            
            if (tileInfo != null)
            {
                switchValue = new TileSwitchValueEventArgs(isOn ? SwitchEventType.On : SwitchEventType.Off, tileInfo.TileId);
            }
            else
            {
                switchValue = isOn ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }

            control.Send(switchValue);
        }

        /// <summary>
        /// Faces the real function, receiving what it displays and prepares and relaying it to the
        /// adaptor function.
        /// </summary>
        private class AdaptorControl : AssignerControl
        {
            private readonly ProcessStackSymbolSite owner;

            public AdaptorControl(string name, AssignerRegularity regularity, int regular, int subRegular, ProcessStackSymbolSite owner)
                : base(name, regularity, regular, subRegular)
            {
                this.owner = owner;
            }

            public override void Display(ValueEventArgs e)
            {
                // Anything other than an LED value is logged and dropped, so the panels and cached
                // state stay as they were.
                if (!(e is LedValueEventArgs ledState))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                // The panels are updated first, then the cache used by the next press.
                this.owner.function.SendToDisplays(ledState);
                owner.StoreLedState(ledState);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare data such as validity and legends is copied to the adaptor function; the
                // four flags are passed through to the helper unchanged.
                HelperFunctions.PassOnPrepareData(e, owner.function, true, true, true, true);
            }
        }

        /// <summary>
        /// Faces the panels and is displayed as a toggle, with First validity for both input and
        /// output.
        /// </summary>
        private class AdaptorFunction : AssignerFunction
        {
            private static readonly string[] Legends = { "SwitchFollow" };
            private readonly ProcessStackSymbolSite owner;

            public AdaptorFunction(string name, AssignerRegularity regularity, int regular, int subRegular, ProcessStackSymbolSite owner)
                : base(name, regularity, regular, subRegular, DisplayAs.Toggle, null, InputValidity.First, OutputValidity.First, DisplayUnits.None, LedColourType.Normal, true)
            {
                this.owner = owner;

                AddLegends(Legends);
            }

            /// <summary>
            /// Wrong value types are logged and dropped, so neither the block nor the real function
            /// sees them.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                if (!(e is SwitchValueEventArgs switchState))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
                    return;
                }

                this.owner.HandleInput(switchState);
                // The raw switch value is also forwarded to the real function after the block has
                // handled it, so the block's processing comes first.
                owner.control.Send(switchState);
            }
        }
    }
}
