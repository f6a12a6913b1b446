/*
 * Connects a switch-following block to the assigner through two linked halves: a control named
 * name + ".FollowAdaptor.Control" and a function named "Follow." + name. The constructor binds the
 * control to the function identified by the plain name, so anything the control sends reaches that
 * function, and that function's LED output comes back to the control's Display. LED values
 * arriving there are passed on to whatever displays the "Follow." function and are cached for
 * later press decisions. Switch input reaching the "Follow." function is turned into a pressed
 * state for the block and then echoed on through the control. ListDeployment lets the block push a
 * switch value out along the same control path.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.FrontPanel.Shared.Query;

namespace FrontPanel.Shared
{
    internal class BitmapInvokerPluginEventArgs
    {
        #region Constructors

        public BitmapInvokerPluginEventArgs(FollowingSwitchType switchType, string name, AssignerRegularity regularity,
            int regular, int subRegular, AssignerFunctionLocation location,
            SwitchFollowingBlock block)
        {
            // Both adaptor halves are given this instance, so their overrides can reach the shared
            // fields and the private handlers below.
            this.switchType = switchType;
            switchFollowingBlock = block;
            bayFollowAdaptorUi = new SwitchFollowingAdaptorControl(String.Concat(name, ".FollowAdaptor.Control"),
                regularity, regular, subRegular, this);
            bayFollowAdaptorSwitch = new SwitchFollowingAdaptorFunction(FOLLOW_SWITCH_ASSIGNABLE_PREFIX + name, regularity, regular,
                subRegular, this);
            FunctionId functionId = new FunctionId(name, regularity, regular, subRegular);
            // Runs last because the control must already exist to supply its Id. The FunctionId
            // uses the bare name, not the "Follow." prefix, so the control is bound to the
            // followed function and not to its own adaptor function.
            Assigner.TheAssigner.AssignById(bayFollowAdaptorUi.Id, AssignerControlLocation.File, functionId, location);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// With tile info, the value is a TileSwitchValueEventArgs of PressedDown or PressedUp
        /// carrying the tile's id. Without it, the value is the shared On or Off value. Either way
        /// it goes through the control to the function named by the constructor's name.
        /// </summary>
        public void ListDeployment(bool pressed, TileSwitchValueEventArgs.TileInfo tileInfo)
        {
            ValueEventArgs switchValue;
            if (tileInfo != null)
                switchValue = new TileSwitchValueEventArgs(pressed ? SwitchEventType.PressedDown : SwitchEventType.PressedUp, tileInfo.TileId);
            else
                switchValue = pressed ? (ValueEventArgs) SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            bayFollowAdaptorUi.Send(switchValue);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A ClickedPress leaves the pressed or released decision to the block, which receives the
        /// last cached LED value. That value is null until Display has run once. PressedDown maps
        /// to true and PressedUp to false. Any other event type yields null and the input is
        /// dropped before it reaches HandleSwitchInput.
        /// </summary>
        private void OnSwitchInput(SwitchValueEventArgs e)
        {
            SwitchEventType switchEventType = e.SwitchValue;
            bool? pressedState;
            switch (switchEventType)
            {
                case SwitchEventType.ClickedPress:
                    pressedState = switchFollowingBlock.ProcessAdaptorPressInput(switchType, lastLedValue);
                    break;
                case SwitchEventType.PressedDown:
                case SwitchEventType.PressedUp:
                    pressedState = switchEventType == SwitchEventType.PressedDown;
                    break;
                default:
                    pressedState = null;
                    break;
            }
            bool? pressed = pressedState;
            if (!pressed.HasValue)
                return;
            // The originating tile is passed only when the input really is a tile switch event.
            // Otherwise the block receives null.
            TileSwitchValueEventArgs.TileInfo originatingTileInfo = null;
            TileSwitchValueEventArgs tileSwitchValueEventArgs = e as TileSwitchValueEventArgs;
            if (tileSwitchValueEventArgs != null)
                originatingTileInfo = tileSwitchValueEventArgs.OriginatingTileInfo;
            switchFollowingBlock.HandleSwitchInput(switchType, pressed.Value, originatingTileInfo);
        }

        /// <summary>
        /// Only caches the value. The cached value is read on the next ClickedPress.
        /// </summary>
        private void OnLedDisplay(LedValueEventArgs e)
        {
            lastLedValue = e;
        }

        #endregion

        #region Fields

        private readonly FollowingSwitchType switchType;

        private readonly SwitchFollowingBlock switchFollowingBlock;

        private readonly SwitchFollowingAdaptorControl bayFollowAdaptorUi;

        private readonly SwitchFollowingAdaptorFunction bayFollowAdaptorSwitch;

        /// <summary>
        /// Public, so other code can build the adaptor function's name; a name of "Bay" gives
        /// "Follow.Bay".
        /// </summary>
        public const string FOLLOW_SWITCH_ASSIGNABLE_PREFIX = "Follow.";

        /// <summary>
        /// Null until the first LED value arrives through the control's Display.
        /// </summary>
        private LedValueEventArgs lastLedValue;

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SwitchFollowingAdaptor");

        #endregion

        #region Nested Types

        private class SwitchFollowingAdaptorControl : AssignerControl
        {
            #region Constructors

            public SwitchFollowingAdaptorControl(string name, AssignerRegularity regularity, int regular,
                int subRegular, BitmapInvokerPluginEventArgs adaptor)
                : base(name, regularity, regular, subRegular)
                => this.adaptor = adaptor;

            #endregion

            #region Overrides of AssignerControl

            /// <summary>
            /// A value that is not an LED value is logged as an error and dropped without being
            /// cached. A valid value is forwarded to the adaptor function's displays before it is
            /// cached.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                if (!(e is LedValueEventArgs ledValueEventArgs))
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", (object) e.GetType(), (object) typeof (LedValueEventArgs));
                }
                else
                {
                    adaptor.bayFollowAdaptorSwitch.SendToDisplays(ledValueEventArgs);
                    adaptor.OnLedDisplay(ledValueEventArgs);
                }
            }

            /// <summary>
            /// Prepare data received from the followed function is passed on to the adaptor
            /// function, so controls assigned to "Follow." + name receive the same preparation.
            /// </summary>
            public override void Prepare(PrepareEventArgs e) => HelperFunctions.PassOnPrepareData(e, adaptor.bayFollowAdaptorSwitch, true, true, true, true);

            #endregion

            #region Fields

            private readonly BitmapInvokerPluginEventArgs adaptor;

            #endregion
        }

        private class SwitchFollowingAdaptorFunction : AssignerFunction
        {
            #region Constructors

            public SwitchFollowingAdaptorFunction(string name, AssignerRegularity regularity, int regular,
                int subRegular, BitmapInvokerPluginEventArgs adaptor)
                : base(name, regularity, regular, subRegular, DisplayAs.Latching, null)
            {
                this.adaptor = adaptor;
                AddLegends(legends);
            }

            #endregion

            #region Overrides of AssignerFunction

            /// <summary>
            /// Input that is not a switch value is logged and ignored. A switch value goes to the
            /// block first and is then forwarded unchanged through the control to the followed
            /// function.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                if (!(e is SwitchValueEventArgs switchValueEventArgs))
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", (object) e.GetType());
                }
                else
                {
                    adaptor.OnSwitchInput(switchValueEventArgs);
                    adaptor.bayFollowAdaptorUi.Send(switchValueEventArgs);
                }
            }

            #endregion

            #region Fields

            private readonly BitmapInvokerPluginEventArgs adaptor;

            private static readonly string[] legends =
            {
                "SwitchFollow"
            };

            #endregion
        }

        #endregion
    }
}
