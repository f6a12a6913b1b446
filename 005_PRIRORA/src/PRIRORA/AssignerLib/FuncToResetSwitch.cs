/*
 * Ties a switch function to a resettable function. A control bound to the target sends
 * ResetValueEventArgs when the switch is pressed or switched on, and the switch LED shows
 * pressedLedValue while the switch is held. Prepare data from the target reaches the switch
 * through the control. The switch takes its output validity from the target's input validity and,
 * when no legends were given, builds "Reset" legends from the target's legends.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    public class FuncToResetSwitch
    {
        private static readonly SeverityTraceSource source = new SeverityTraceSource("FuncToResetSwitch");

        /// <summary>
        /// Used only when no legends are given; the first prepare data then replaces it with
        /// derived legends.
        /// </summary>
        private static readonly string[] resetLegendsFallback = { "RTRS" };

        private readonly ResettableFuncControl resettableFuncControl;
        private readonly ResetSwitchFunction resetSwitch;
        /// <summary>
        /// LED state shown from Press until Release; Flash when not given.
        /// </summary>
        private readonly LedValueEventArgs pressedLedValue;
        private readonly bool legendsNotGiven;

        internal bool UseAdaptedFunctionLegends => legendsNotGiven;

        /// <summary>
        /// The switch FunctionId takes its regularity, regular and index from the resettable
        /// function's id.
        /// </summary>
        public FuncToResetSwitch(
            FunctionId resettableFunctionId, string switchFunctionName,
            string[] switchFunctionLegends = null, LedValueEventArgs pressedLedValue = null)
            : this(resettableFunctionId,
                new FunctionId(switchFunctionName, resettableFunctionId.Regularity, resettableFunctionId.Regular,
                    resettableFunctionId.Index), switchFunctionLegends, pressedLedValue)
        {
        }

        /// <summary>
        /// The control id reuses the switch function's name plus a suffix. Binding runs after the
        /// chained constructor, so resettableFuncControl already exists.
        /// </summary>
        public FuncToResetSwitch(
            FunctionId resettableFunctionId, FunctionId switchFunctionId,
            string[] switchFunctionLegends = null, LedValueEventArgs pressedLedValue = null)
            :
                this(
                    new ControlId($"{switchFunctionId.Name}.FuncToResetSwitchCon", switchFunctionId.Regularity,
                        switchFunctionId.Regular, switchFunctionId.Index), switchFunctionId,
                    switchFunctionLegends, pressedLedValue)
        {
            Assigner.TheAssigner.AssignById(resettableFuncControl, resettableFunctionId);
        }

        /// <summary>
        /// This overload does not bind the control; a caller using it directly must assign the
        /// control itself.
        /// </summary>
        public FuncToResetSwitch(
            ControlId resettableFuncControlId, FunctionId switchFunctionId,
            string[] switchFunctionLegends = null, LedValueEventArgs pressedLedValue = null)
        {
            this.pressedLedValue = pressedLedValue ?? LedValueEventArgs.Flash;
            legendsNotGiven = switchFunctionLegends == null;
            resettableFuncControl = new ResettableFuncControl(resettableFuncControlId, this);
            resetSwitch = new ResetSwitchFunction(switchFunctionId, switchFunctionLegends ?? resetLegendsFallback,
                this);
        }

        public AssignerFunction SwitchFunction => resetSwitch;

        /// <summary>
        /// The reset carries the originating surface id out through the control bound to the
        /// target.
        /// </summary>
        private void SendReset(short surfaceId)
        {
            var eventArgs = new ResetValueEventArgs(surfaceId);
            resettableFuncControl.Send(eventArgs);
        }

        protected class ResettableFuncControl : AssignerControl
        {
            private readonly FuncToResetSwitch owner;

            public ResettableFuncControl(ControlId controlId, FuncToResetSwitch adaptor) : base(controlId)
            {
                owner = adaptor;
            }

            /// <summary>
            /// Target values are not needed; only its prepare data matters.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
            }

            public override void Prepare(PrepareEventArgs e)
            {
                owner.resetSwitch.ApplyPrepareData(e);
            }
        }

        protected class ResetSwitchFunction : AssignerFunction
        {
            private readonly FuncToResetSwitch owner;

            /// <summary>
            /// Created with no initial LED value and a red base colour; prepare data may later
            /// replace the colour.
            /// </summary>
            public ResetSwitchFunction(
                FunctionId functionToCreateId, string[] legends, FuncToResetSwitch adaptor)
                :
                    base(functionToCreateId, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid,
                        DisplayUnits.DisplayUnitsUnknown, LedColourType.Red)
            {
                owner = adaptor;
                AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                if (!(e is SwitchValueEventArgs switchValue))
                {
                    source.TraceEvent(TraceEventType.Error, 0, "FuncToResetSwitch received invalid input {0}", e);
                    return;
                }

                switch (switchValue.SwitchValue)
                {
                    // Press lights the LED before sending the reset; On resets without touching
                    // the LED; Release only clears it. Off and other event types are ignored.
                    case SwitchEventType.Press:
                        SendToDisplays(owner.pressedLedValue);
                        owner.SendReset(e.SurfaceId);
                        break;

                    case SwitchEventType.On:
                        owner.SendReset(e.SurfaceId);
                        break;

                    case SwitchEventType.Release:
                        SendToDisplays(LedValueEventArgs.Off);
                        break;
                }
            }

            /// <summary>
            /// Output is valid while the target's input is valid, that is while it can be reset.
            /// </summary>
            internal void ApplyPrepareData(PrepareEventArgs prepareArgs)
            {
                // Output is valid exactly when the target reports valid input.
                SetOutputValidity(
                    prepareArgs.InputValid == InputValidity.InputValid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid,
                    false);
                if (owner.UseAdaptedFunctionLegends)
                {
                    // Example: target legends ["Gain","Gn"] become ["Rst","Reset Gain","Reset
                    // Gn"]; null legends give just ["Rst"].
                    var legendCount = prepareArgs.Legends?.Length ?? 0;
                    var resetLegends = new string[legendCount + 1];
                    resetLegends[0] = "Rst";

                    if (prepareArgs.Legends != null)
                    {
                        for (var i = 0; i < legendCount; ++i)
                        {
                            resetLegends[i + 1] = "Reset " + prepareArgs.Legends[i];
                        }
                    }

                    ReplaceLegends(resetLegends, false);
                }
                // Output validity and legends are not forwarded, since both were set above; base
                // colour and input validity are copied from the target.
                HelperFunctions.PassOnPrepareData(
                    prepareArgs, this, false, true, false, true);
            }
        }
    }
}
