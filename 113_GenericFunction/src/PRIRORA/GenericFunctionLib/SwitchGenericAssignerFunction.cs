/*
 * Turns switch presses, on/off events or plain booleans into a boolean state, and shows that state
 * as an LED. AssignerAction computes the new own (ungrouped) state. ConvertToOutput picks one of
 * three configurable LedValue settings from the displayed state and the own state.
 * GetLinkedInputValue turns a change into an explicit On or Off switch event for linked functions.
 * SetLedStates replaces the LED settings and refreshes the display.
 */
using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    public class SwitchGenericAssignerFunction : GenericAssignerFunction
    {
        /// <summary>
        /// Immutable LED setting: a status plus main and alternate colours, with both colours
        /// NotSet unless given.
        /// </summary>
        public class LedValue
        {
            private readonly LedStatus ledStatus;
            private readonly LedColourType mainColour;
            private readonly LedColourType altColour;

            public LedValue(LedStatus ledStatus, LedColourType mainColour = LedColourType.NotSet, LedColourType altColour = LedColourType.NotSet)
            {
                this.ledStatus = ledStatus;
                this.mainColour = mainColour;
                this.altColour = altColour;
            }

            public LedStatus LedStatus => ledStatus;

            public LedColourType MainColour => mainColour;

            public LedColourType AltColour => altColour;
        }

        /// <summary>
        /// Every instance starts with the shared default settings until SetLedStates replaces them.
        /// </summary>
        public SwitchGenericAssignerFunction(FunctionId functionId, string[] legends, GenericFunction genFunc) : base(functionId, DisplayAs.DisplayAsSwitch, legends, genFunc, DisplayUnits.DisplayUnitsUnknown)
        {
            onLedValue = s_defaultOnLedValue;
            offLedValue = s_defaultOffLedValue;
            onDueToGroupLedValue = s_defaultOnDueToGroupValue;
        }

        public SwitchGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, GenericFunction genFunc) : this(new FunctionId(name, regularity, regular, index), legends, genFunc)
        {
        }

        /// <summary>
        /// Each field holds the LED setting for one state: own state on, displayed state off, and
        /// displayed state on only because of grouping.
        /// </summary>
        private LedValue onLedValue;
        private LedValue offLedValue;
        private LedValue onDueToGroupLedValue;

        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("SwitchGenericAssignerFunction");
        protected static readonly LedValue s_defaultOnLedValue = new LedValue(LedStatus.On);
        protected static readonly LedValue s_defaultOffLedValue = new LedValue(LedStatus.Off);
        /// <summary>
        /// Its NotSet status tells ConvertToOutput to fall back to onLedValue for the grouped-on
        /// case.
        /// </summary>
        protected static readonly LedValue s_defaultOnDueToGroupValue = new LedValue(LedStatus.NotSet);

        /// <summary>
        /// Returns a const default LedValue that can be passed into SetLedStates for
        /// to specify that the onLedValue should return to its default state
        /// </summary>
        public static LedValue DefaultOnLedValue => s_defaultOnLedValue;
        /// <summary>
        /// Returns a const default LedValue that can be passed into SetLedStates for
        /// to specify that the offLedValue should return to its default state
        /// </summary>
        public static LedValue DefaultOffLedValue => s_defaultOffLedValue;
        /// <summary>
        /// Returns a const default LedValue that can be passed into SetLedStates for
        /// to specify that the onDueToGroupLedValue should return to its default state
        /// </summary>
        public static LedValue DefaultOnDueToGroupLedValue => s_defaultOnDueToGroupValue;

        /// <summary>
        /// Null arguments leave that setting as it is; pass a Default*LedValue to restore a
        /// default. The on and off settings may not have status NotSet because ConvertToOutput uses
        /// them directly, while the grouped setting may.
        /// </summary>
        public void SetLedStates(LedValue onLedValue = null, LedValue offLedValue = null, LedValue onDueToGroupLedValue = null)
        {
            PriroraAssert.Assert(onLedValue == null || onLedValue.LedStatus != LedStatus.NotSet, "SwitchGenericAssignerFunction.SetLedStates passed invalid onLedValue");
            PriroraAssert.Assert(offLedValue == null || offLedValue.LedStatus != LedStatus.NotSet, "SwitchGenericAssignerFunction.SetLedStates passed invalid offLedValue");
            if (onLedValue != null)
                this.onLedValue = onLedValue;
            if (offLedValue != null)
                this.offLedValue = offLedValue;
            if (onDueToGroupLedValue != null)
                this.onDueToGroupLedValue = onDueToGroupLedValue;
            CallUpdateDisplay();
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "processing an input {0} current is {1}, {2}", linkedRawInputVal, currentDisplayValue, currentUngroupedValue);

            ignoreAction = false;
            // The own ungrouped state, not the displayed one, is what a Press toggles.
            var currentBoolValueEvent = currentUngroupedValue as BoolValueEventArgs;
            PriroraAssert.Assert(currentBoolValueEvent != null, "SwitchGenericAssignerFunction.AssignerAction: currentUngroupedValue is invalid type");
            bool newBoolValue;

            switch (linkedRawInputVal)
            {
                case SwitchValueEventArgs switchValueEvent:
                    switch (switchValueEvent.SwitchValue)
                    {
                        // Press flips the current ungrouped state. Case order matters: this
                        // guarded case must come before the plain Press case.
                        case SwitchEventType.Press when !currentBoolValueEvent.BoolValue:
                        case SwitchEventType.On:
                            newBoolValue = true;
                            break;
                        case SwitchEventType.Press:
                        case SwitchEventType.Off:
                            newBoolValue = false;
                            break;
                        // Any other SwitchEventType value leaves the state false but is flagged as
                        // ignored, so the caller should not apply it.
                        default:
                            newBoolValue = false;
                            ignoreAction = true;
                            break;
                    }
                    break;

                // A boolean input sets the state directly without toggling.
                case BoolValueEventArgs boolValueEvent:
                    newBoolValue = boolValueEvent.BoolValue;
                    break;

                // Unsupported input types are logged and ignored rather than thrown, unlike the
                // text and regularity assigners.
                default:
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "SwitchGenericAssignerFunction {0} passed value of type {1}", Name, linkedRawInputVal.GetType());
                    ignoreAction = true;
                    newBoolValue = false;
                    break;
            }

            return BoolValueEventArgs.GetBoolValueEventArgs(newBoolValue);
        }

        /// <summary>
        /// Both value arguments must be BoolValueEventArgs. The displayed state being off gives
        /// offLedValue. When it is on and the own state is also on, the result is onLedValue. When
        /// it is on while the own state is off, the switch is on only through grouping, which gives
        /// onDueToGroupLedValue if set or else onLedValue.
        /// </summary>
        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            var displayBool = (currentDisplayVal as BoolValueEventArgs).BoolValue;
            var rawBool = (currentUngroupedVal as BoolValueEventArgs).BoolValue;

            LedValue ledValue;
            if (!displayBool)
                ledValue = offLedValue;
            else
            {
                if (!rawBool)
                    ledValue = onDueToGroupLedValue.LedStatus != LedStatus.NotSet ? onDueToGroupLedValue : onLedValue;
                else
                    ledValue = onLedValue;
            }
            return LedValueEventArgs.Create(ledValue.LedStatus, ledValue.MainColour, ledValue.AltColour);
        }

        /// <summary>
        /// Explicit On and Off raw events pass through as they are. Anything else, such as a Press,
        /// is replaced by the On or Off event matching the input function's new ungrouped state, so
        /// linked functions receive the resulting state rather than a toggle.
        /// </summary>
        protected override ValueEventArgs GetLinkedInputValue(ValueEventArgs inputFunctionPreviousDisplayValue, ValueEventArgs inputFunctionNewDisplayValue, ValueEventArgs inputFunctionNewUngroupedValue, ValueEventArgs rawInputValue)
        {
            bool newBoolValue;
            if (rawInputValue is SwitchValueEventArgs switchValueEventArgs && (switchValueEventArgs == SwitchValueEventArgs.On || switchValueEventArgs == SwitchValueEventArgs.Off))
                newBoolValue = switchValueEventArgs == SwitchValueEventArgs.On;
            else
            {
                // Without a boolean ungrouped value there is no state to forward, so a wrong type
                // is rejected.
                if (inputFunctionNewUngroupedValue is not BoolValueEventArgs boolValueEvent)
                    throw new ArgumentOutOfRangeException(nameof(inputFunctionNewUngroupedValue), "not a BoolValueEventArgs");

                newBoolValue = boolValueEvent.BoolValue;
            }
            return newBoolValue ? (ValueEventArgs)SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
        }
    }
}
