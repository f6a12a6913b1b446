/*
 * Bridges a switch and a SwitchFollowingBlock through two nested controls. The constructor assigns
 * the stub control by id to the function built from title, engineType, regular and preferences.
 * LED displays from that function pass through the stub to the function control's displays and are
 * kept as lastLedValue. Switch input reaching the function control goes to the block and is then
 * sent on through the stub. ViewMemory lets the block send a press state back out the same way.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace FrontPanel.Shared
{
    /*  This class defines two assigner controls:
         *  StubEventArgsPaneEditor, assigned to the switch, which passes
         *  displays on to the switch function and remembers the last LED value.
         *  ControlScopePaneEditor, the switch function, which hands the input
         *  to the switch following block and echoes it to the switch.
         */

    internal class TeltanexOptionsPaneEditor
    {
        #region Public Constructors

        public const string rootWindow = "Follow.";

        public TeltanexOptionsPaneEditor(FollowingSwitchType outputName, string title, AssignerRegularity engineType, int regular, int preferences, AssignerFunctionLocation mixer, SwitchFollowingBlock rootWindow)
        {
            this.outputName = outputName;

            this.followingBlock = rootWindow;

            // The stub is named title plus ".FollowAdaptor.Control", and both controls share the
            // engine type, regular and preferences.
            parentNames = new StubEventArgsPaneEditor(title + ".FollowAdaptor.Control", engineType, regular, preferences, this);
            // The constant is qualified because the constructor parameter rootWindow, which is the
            // following block, hides it; the function control is named "Follow." plus title.
            versionSet = new ControlScopePaneEditor(TeltanexOptionsPaneEditor.rootWindow + title, engineType, regular, preferences, this);

            FunctionId id = new FunctionId(title, engineType, regular, preferences);
            // The id uses the bare title, not the "Follow." name, so the stub attaches to the
            // function called title rather than to the function control created here.
            Assigner.TheAssigner.AssignById(parentNames.Id, AssignerControlLocation.ControlSurface, id, mixer);
        }

        #endregion

        private readonly FollowingSwitchType outputName;
        #region Private Fields
        private readonly SwitchFollowingBlock followingBlock;
        private readonly StubEventArgsPaneEditor parentNames;
        private readonly ControlScopePaneEditor versionSet;
        /// <summary>
        /// Null until the first LED display reaches the stub; ResolveDevice passes it to the block
        /// as it is.
        /// </summary>
        private LedValueEventArgs lastLedValue;
        #endregion
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SwitchFollowingAdaptor");

        #region Event handlers

        /// <summary>
        /// Handles input from the software switch
        /// </summary>
        private void ResolveDevice(SwitchValueEventArgs switchValue)
        {
            SwitchEventType eventType = switchValue.SwitchValue;
            bool processInput = false;
            bool? pressed = null;

            switch (eventType)
            {
                // On lets the block decide the press state from the last LED value, so the result
                // depends on what was last displayed.
                case SwitchEventType.On:
                    {
                        processInput = true;
                        pressed = followingBlock.ProcessAdaptorPressInput(outputName, lastLedValue);
                        break;
                    }
                // Momentary and Hold set the state directly: Hold gives true and Momentary gives
                // false.
                case SwitchEventType.Momentary:
                case SwitchEventType.Hold:
                    {
                        processInput = true;
                        pressed = eventType == SwitchEventType.Hold;
                        break;
                    }
                // Other event types are ignored, and the block is not called.
                default:
                    {
                        break;
                    }
            }

            if (processInput)
            {
                // Tile information is passed only when the input arrived as a
                // TileSwitchValueEventArgs; otherwise the block receives null.
                TileSwitchValueEventArgs.TileInfo originatingTile = null;
                TileSwitchValueEventArgs tileSwitchValue = switchValue as TileSwitchValueEventArgs;
                if (tileSwitchValue != null)
                {
                    originatingTile = tileSwitchValue.OriginatingTileInfo;
                }

                followingBlock.HandleSwitchInput(outputName, pressed.Value, originatingTile);
            }
        }

        private void RegisterAddin(LedValueEventArgs currentValueEventArgs)
        {
            lastLedValue = currentValueEventArgs;
        }

        /// <summary>
        /// Example: pressed true with a tile sends a Hold tile event for that tile id, and pressed
        /// false without a tile sends SwitchValueEventArgs.Off. Either value leaves through the
        /// stub.
        /// </summary>
        public void ViewMemory(bool pressed, TileSwitchValueEventArgs.TileInfo originatingTile)
        {
            ValueEventArgs switchValue;
            if (originatingTile != null)
            {
                switchValue = new TileSwitchValueEventArgs(pressed ? SwitchEventType.Hold : SwitchEventType.Momentary, originatingTile.TileId);
            }
            else
            {
                switchValue = pressed ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }

            parentNames.Send(switchValue);
        }

        #endregion

        #region Private Nested Classes

        /*  This control is assigned to the switch.
            It passes displays onwards to the switch function and
            remembers the last LED value.
            */

        private class StubEventArgsPaneEditor : AssignerControl
        {
            #region Public Constructors

            public StubEventArgsPaneEditor(string senderName, AssignerRegularity engineType, int regular, int preferences, TeltanexOptionsPaneEditor manager)
                : base(senderName, engineType, regular, preferences)
            {
                this.manager = manager;
            }
            #endregion

            #region Private Fields
            private readonly TeltanexOptionsPaneEditor manager;
            #endregion

            #region Public Methods

            /// <summary>
            /// Non-LED values are logged as errors and dropped, so lastLedValue only ever holds an
            /// LED value.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs x = e as LedValueEventArgs;
                if (x == null)
                {
                    TeltanexOptionsPaneEditor.trace.TraceEvent(
                        TraceEventType.Error, 0,
                        "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                // The LED value goes to the function control's displays first and is then stored
                // for the next On input.
                manager.versionSet.SendToDisplays(x);

                manager.RegisterAddin(x);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare data is handed on to the function control, so its displays get the same
                // preparation as the stub.
                PRIRORA.AssignerLib.HelperFunctions.PassOnPrepareData(
                    e, manager.versionSet, true, true, true, true);
            }

            #endregion

        } // end class

        /*  This control is the switch function. It hands input
            signals to the switch following block and echoes them
            back to the switch. */

        private class ControlScopePaneEditor : AssignerFunction
        {
            #region Public Constructors

            public ControlScopePaneEditor(string senderName, AssignerRegularity engineType, int regular, int preferences, TeltanexOptionsPaneEditor manager)
                : base(senderName, engineType, regular, preferences,
                    DisplayAs.FixedStateButton, null, InputValidity.Validated, OutputValidity.Validated,  DisplayUnits.None, LedColourType.Unlit, true)
            {
                this.manager = manager;

                // The function is a fixed-state button with validated input and output, no units
                // and an unlit LED, and its legend is "SwitchFollow".
                AddLegends(legendNames);
            }
            #endregion

            #region Private Fields
            private static readonly string[] legendNames = { "SwitchFollow" };
            private readonly TeltanexOptionsPaneEditor manager;
            #endregion

            #region Protected Methods

            /// <summary>
            /// Non-switch values are logged and ignored. A valid input goes to the block first and
            /// is then sent unchanged through the stub, so the function that the stub is assigned
            /// to sees the same event.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs x = e as SwitchValueEventArgs;
                if (x == null)
                {
                    TeltanexOptionsPaneEditor.trace.TraceEvent(
                        TraceEventType.Error, 0,
                        "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs",
                        e.GetType());
                    return;
                }

                manager.ResolveDevice(x);

                manager.parentNames.Send(x);
            }

            #endregion
        }
        #endregion // Private Nested Classes
    }
}
