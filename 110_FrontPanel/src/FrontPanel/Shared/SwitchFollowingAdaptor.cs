/*
 * Sits between one existing switch function and the hardware so that other switch types can follow
 * it. The constructor attaches an internal control to the existing function by its id and creates
 * a new function, named with the Follow. prefix, for hardware switches to use. LED output from the
 * existing function passes through the control to the new function's displays and is remembered
 * there. Presses on the new function go first to the owning SwitchFollowingBlock and then back to
 * the existing function through the control. FollowSwitch injects on/off events along that same
 * route.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtilsLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;
using PRIRORA.Severity;
using DisplayUnits = PRIRORA.NetworkTypes.DisplayUnits;
using InputValidity = PRIRORA.NetworkTypes.InputValidity;
using LedColourType = PRIRORA.NetworkTypes.LedColourType;
using OutputValidity = PRIRORA.NetworkTypes.OutputValidity;

namespace FrontPanel.Shared
{
    internal class SwitchFollowingAdaptor
    {
        static readonly SeverityTraceSource logger = new SeverityTraceSource("SwitchFollowingAdaptor");
        /// <summary>
        /// Prefix for the exposed function's name: a config string "X" gives "Follow.X".
        /// </summary>
        public const string Follow = "Follow.";
        private readonly FollowingSwitchType followingSwitchType;
        private readonly SwitchFollowingBlock follower;
        private readonly SwitchFollowingAdaptorControl followControl;
        private readonly SwitchFollowingAdaptorFunction followFunction;
        /// <summary>
        /// Last LED value shown by the existing function. It is null until the first Display
        /// arrives, and ProcessAdaptorPressInput's default treats null as off.
        /// </summary>
        private LedValueEventArgs latestLedValueEventArgs;

        public SwitchFollowingAdaptor(FollowingSwitchType followingSwitchType, string configString, AssignerRegularity regularity, int switchId, int buttonId, AssignerFunctionLocation location, SwitchFollowingBlock follower)
        {
            this.followingSwitchType = followingSwitchType;
            this.follower = follower;

            string controlName = configString + ".FollowAdaptor.Control";
            followControl = new SwitchFollowingAdaptorControl(controlName, regularity, switchId, buttonId, this);
            followFunction = new SwitchFollowingAdaptorFunction(Follow + configString, regularity, switchId, buttonId, this);

            // Rebuilds the existing function's id from the same name, regularity, ids and
            // location. AssignById attaches followControl to it, so Display receives its LED
            // output and Send passes switch events to it.
            var localControlId = new NetworkFunctionId(configString, regularity, switchId, buttonId, location);

            Assigner.TheAssigner.AssignById(followControl, localControlId);
        }

        /// <summary>
        /// Handling switch input from assignable switching functions
        /// </summary>
        /// <param name="switchValueEventArgs"></param>
        private void HandleSwitchValue(SwitchValueEventArgs switchValueEventArgs)
        {
            var switchMessage = switchValueEventArgs.SwitchValue;
            // Stays null for event types not handled below, in which case nothing is passed to the
            // block.
            bool? switchingOn = null;

            // On swtiching functions we can choose what to do from what presses we get
            switch (switchMessage)
            {
                // The block decides what a press means: a custom handler for this switch type if
                // one is set, otherwise whether the last stored LED value was On.
                case SwitchEventType.ON_PRESS:
                    switchingOn = follower.ProcessAdaptorPressInput(followingSwitchType, latestLedValueEventArgs);
                    break;
                // Push and release map directly: ON_PUSH gives true and ON_RELEASE gives false.
                case SwitchEventType.ON_PUSH:
                case SwitchEventType.ON_RELEASE:
                    switchingOn = switchMessage == SwitchEventType.ON_PUSH;
                    break;
            }

            if (switchingOn != null)
            {
                // Tile info is present only when the event came from a tile; plain switch events
                // pass null on, and FollowSwitch uses that null to choose plain On/Off events.
                TileSwitchValueEventArgs.TileInfo originatingTileInfo = null;
                var tileSwitchValueEventArgs = switchValueEventArgs as TileSwitchValueEventArgs;
                if (tileSwitchValueEventArgs != null)
                {
                    originatingTileInfo = tileSwitchValueEventArgs.OriginatingTileInfo;
                }

                follower.HandleSwitchInput(followingSwitchType, switchingOn.Value, originatingTileInfo);
            }
        }

        private void StoreLatestLedValue(LedValueEventArgs ledValue)
        {
            latestLedValueEventArgs = ledValue;
        }

        /// <summary>
        /// Incoming switch
        /// </summary>
        public void FollowSwitch(bool on, TileSwitchValueEventArgs.TileInfo originatingTileInfo)
        {
            // With tile info the event is rebuilt as a push or release carrying the originating
            // tile id; without it the shared On/Off values are used. It goes straight to the
            // existing function through followControl, not through followFunction.Input, so
            // HandleSwitchValue is not run again for it.
            ValueEventArgs eventArgs;
            if (originatingTileInfo != null)
            {
                eventArgs = new TileSwitchValueEventArgs(on ? SwitchEventType.ON_PUSH : SwitchEventType.ON_RELEASE, originatingTileInfo.TileId);
            }
            else
            {
                eventArgs = on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }

            followControl.Send(eventArgs);
        }

        /// <summary>
        /// Class that handles the incoming switch value (from the follow control)
        /// </summary>
        private class SwitchFollowingAdaptorControl : AssignerControl
        {
            private readonly SwitchFollowingAdaptor followerReference;

            public SwitchFollowingAdaptorControl(string configString, AssignerRegularity regularity, int switchId, int buttonId, SwitchFollowingAdaptor follower)
                : base(configString, regularity, switchId, buttonId)
            {
                followerReference = follower;
            }

            /// <summary>
            /// Mirrors the existing function's LED output onto followFunction's displays and keeps
            /// a copy for the next ON_PRESS decision. A value of any other type is logged and
            /// dropped.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                var ledValueEventArgs = e as LedValueEventArgs;

                // safety
                if (ledValueEventArgs == null)
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                followerReference.followFunction.SendToDisplays(ledValueEventArgs);
                followerReference.StoreLatestLedValue(ledValueEventArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare requests from the existing function are handed on to followFunction.
                HelperFunctions.PassOnPrepareData(e, followerReference.followFunction);
            }
        }

        /// <summary>
        /// Class that sends the follow state out to hardware and handles switch presses
        /// </summary>
        private class SwitchFollowingAdaptorFunction : AssignerFunction
        {
            static private readonly string[] legends = { "SwitchFollow" };

            private readonly SwitchFollowingAdaptor followerReference;

            /// <summary>
            /// Shown as an LED with on/off units and valid for both input and output, so it can
            /// take switch presses as well as show state.
            /// </summary>
            public SwitchFollowingAdaptorFunction(string configString, AssignerRegularity regularity, int switchId, int buttonId, SwitchFollowingAdaptor follower)
                : base(configString, regularity, switchId, buttonId, DisplayAs.LED, null, InputValidity.I_VALID, OutputValidity.O_VALID, DisplayUnits.ON_OFF, LedColourType.DARK_THEME_LED_COLOURS, true)
            {
                followerReference = follower;
                AddLegends(legends);
            }

            /// <summary>
            /// Takes hardware switch events: the block is told first, and then the same event goes
            /// to the existing function through followControl.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                var switchValueEventArgs = e as SwitchValueEventArgs;

                // safety
                if (switchValueEventArgs == null)
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
                    return;
                }

                // This must run before the Send below. ON_PRESS reads latestLedValueEventArgs,
                // which at this point still holds the LED value from before this press is
                // forwarded.
                followerReference.HandleSwitchValue(switchValueEventArgs);
                followerReference.followControl.Send(switchValueEventArgs);
            }
        }

    }
}
