/*
 * Connects a switch-following block to the assigner through a private control and function pair.
 * The constructor builds both halves and assigns the control to the function identified by the
 * bare name, so that function's displays reach the control's Display and the control's Send
 * reaches that function. Switch input on the adaptor's own function is resolved to on or off and
 * handed to the block, then sent on unchanged through the control. The block can push a state back
 * through SendFollowState. The only state that changes after construction is lastLedValue, which
 * the control's Display writes and Press handling reads.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtilsLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace FrontPanel.Shared
{
    internal class SwitchFollowingAdaptor
    {
        #region Fields

        /// <summary>
        /// Prefixed to the given name for the adaptor's own function, keeping its id distinct from
        /// the unprefixed function id the control is assigned to.
        /// </summary>
        public const string FunctionNamePrefix = "Follow.";

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(typeof(SwitchFollowingAdaptor).Name, true);

        private readonly FollowingSwitchType switchType;
        private readonly SwitchFollowingBlock block;
        private readonly SwitchFollowingAdaptorControl control;
        private readonly SwitchFollowingAdaptorFunction function;
        /// <summary>
        /// Null until the control's Display has received its first LED value. It is passed to the
        /// block on Press, so a press before any display passes null.
        /// </summary>
        private LedValueEventArgs lastLedValue;

        #endregion
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="SwitchFollowingAdaptor"/> class.
        /// </summary>
        /// <param name="name">
        /// The function name.
        /// </param>
        /// <param name="block">
        /// The block for which this is created.
        /// </param>
        public SwitchFollowingAdaptor(FollowingSwitchType switchType, string name, AssignerRegularity regularity, int regular, int index, AssignerFunctionLocation functionLocation, SwitchFollowingBlock block)
        {
            this.switchType = switchType;
            this.block = block;

            // Create control
            control = new SwitchFollowingAdaptorControl(name + ".FollowAdaptor.Control", regularity, regular, index, this);

            // Create function
            function = new SwitchFollowingAdaptorFunction(FunctionNamePrefix + name, regularity, regular, index, this);

            // Wire up assigner function - adaptor control
            FunctionId functionId = new FunctionId(name, regularity, regular, index);
            // The control is local while the function may sit at any location. The assignment
            // links the adaptor's control to the existing unprefixed function, not to the
            // adaptor's own prefixed one.
            Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.Local, functionId, functionLocation);
        }

        /// <summary>
        /// On and Off carry their state directly and Press asks the block for it. Any other switch
        /// event leaves handled false, so the block is never called for it.
        /// </summary>
        private void ProcessSwitchInput(SwitchValueEventArgs args)
        {
            SwitchEventType eventType = args.SwitchValue;

            bool handled;
            // Stays null for event types that are not handled.
            bool? on = null;

            switch (eventType)
            {
                case SwitchEventType.On:
                case SwitchEventType.Off:
                    handled = true;
                    on = eventType == SwitchEventType.On;
                    break;

                case SwitchEventType.Press:
                    handled = true;
                    // A press carries no state of its own, so the block decides it from the switch
                    // type and the last LED value shown.
                    on = block.ProcessAdaptorPressInput(switchType, lastLedValue);
                    break;

                default:
                    handled = false;
                    break;
            }

            if (handled)
            {
                // Stays null unless the event came from a tile. Passing it on lets the block tell
                // tile input apart from plain switch input.
                TileSwitchValueEventArgs.TileInfo tileInfo = null;

                if (args is TileSwitchValueEventArgs)
                {
                    tileInfo = ((TileSwitchValueEventArgs)args).OriginatingTileInfo;
                }

                block.HandleSwitchInput(switchType, on.Value, tileInfo);
            }
        }

        #endregion

        private void StoreLedValue(LedValueEventArgs ledValue)
        {
            lastLedValue = ledValue;
        }

        /// <summary>
        /// With tile info, builds a fresh tile event carrying On or Off and the tile's id. Without
        /// it, sends the shared On or Off value. For example, on=true with null tileInfo sends
        /// SwitchValueEventArgs.On through the control.
        /// </summary>
        public void SendFollowState(bool on, TileSwitchValueEventArgs.TileInfo tileInfo)
        {
            ValueEventArgs args;
            if (tileInfo != null)
            {
                var eventType = on ? SwitchEventType.On : SwitchEventType.Off;
                args = new TileSwitchValueEventArgs(eventType, tileInfo.TileId);
            }
            else
            {
                args = on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }

            control.Send(args);
        }

        #region Inner Classes

        /// <summary>
        /// The control side of the adaptor.
        /// </summary>
        private class SwitchFollowingAdaptorControl : AssignerControl
        {
            #region Fields

            /// <summary>
            /// A back-reference used to reach the adaptor's function and its stored LED value.
            /// </summary>
            private SwitchFollowingAdaptor adaptor;

            #endregion

            #region Construction and Destruction

            /// <summary>
            /// Initializes a new instance of the <see cref="SwitchFollowingAdaptorControl" /> class.
            /// </summary>
            /// <param name="name">
            /// The name.
            /// </param>
            /// <param name="regularity">
            /// The regularity.
            /// </param>
            /// <param name="regular">
            /// The regular.
            /// </param>
            /// <param name="index">
            /// The index.
            /// </param>
            /// <param name="adaptor">
            /// The adaptor.
            /// </param>
            public SwitchFollowingAdaptorControl(string name, AssignerRegularity regularity, int regular, int index, SwitchFollowingAdaptor adaptor)
                : base(name, regularity, regular, index)
            {
                this.adaptor = adaptor;
            }

            #endregion

            #region Display

            /// <summary>
            /// Only LED values are accepted. Anything else is traced as an error and dropped,
            /// leaving lastLedValue unchanged. A valid value is first mirrored to the displays of
            /// the adaptor's own function and then stored for later Press handling.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;

                if (ledValueEventArgs == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                adaptor.function.SendToDisplays(ledValueEventArgs);
                adaptor.StoreLedValue(ledValueEventArgs);
            }

            #endregion

            #region Process Prepare

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare data arriving at the control is handed on to the adaptor's own function,
                // so that function is prepared from the same data.
                HelperFunctions.PassOnPrepareData(e, adaptor.function);
            }

            #endregion
        }

        /// <summary>
        /// The function side of the adaptor.
        /// </summary>
        private class SwitchFollowingAdaptorFunction : AssignerFunction
        {
            #region Fields

            /// <summary>
            /// The single legend added to the adaptor's function in its constructor.
            /// </summary>
            private static readonly string[] s_legends = {"SwitchFollow"};
            private readonly SwitchFollowingAdaptor adaptor;

            #endregion

            #region Construction and Destruction

            /// <summary>
            /// Initializes a new instance of the <see cref="SwitchFollowingAdaptorFunction" /> class.
            /// </summary>
            /// <param name="name">
            /// The name.
            /// </param>
            /// <param name="regularity">
            /// The regularity.
            /// </param>
            /// <param name="regular">
            /// The regular.
            /// </param>
            /// <param name="index">
            /// The index.
            /// </param>
            /// <param name="adaptor">
            /// The adaptor.
            /// </param>
            public SwitchFollowingAdaptorFunction(string name, AssignerRegularity regularity, int regular, int index, SwitchFollowingAdaptor adaptor) : base(name, regularity, regular, index, DisplayAs.Led, null, InputValidity.Valid, OutputValidity.Valid)
            {
                this.adaptor = adaptor;
                AddLegends(s_legends);
            }

            #endregion

            #region Input

            /// <summary>
            /// Non-switch values are traced as errors and dropped. A switch value first updates the
            /// block through ProcessSwitchInput and is then sent through the control, so the
            /// assigned function receives the original event whether or not the block handled it.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs switchValueEventArgs = e as SwitchValueEventArgs;

                if (switchValueEventArgs == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
                    return;
                }

                adaptor.ProcessSwitchInput(switchValueEventArgs);
                adaptor.control.Send(switchValueEventArgs);
            }

            #endregion
        }

        #endregion
    }
}
