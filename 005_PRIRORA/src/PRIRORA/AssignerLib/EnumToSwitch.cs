/*
 * Links a surface's enum-valued function to a switch function. An EnumControl bound to the enum
 * function receives value changes, and an EnumSwitchFunction receives switch events. A Press steps
 * through the configured value list with wrap-around and sends the chosen value back out through
 * the control. On and Off pick fixed values, which are given or else resolved once from the LED
 * table. Each reported value change updates currentValue under a lock and, in LedFollowsFunction
 * mode, drives the switch LED from the LED table. Prepare data arriving at the control is
 * forwarded to the switch function, so the switch mirrors the enum function's state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// EnumToSwitch has the capability to translate parts of the values of an enum into a switch function pressed
    /// event triggers going to the next enum value in the list. Iteration of the enum values is wrap around.
    /// If a value in the enum but missing from the list is selected the first value in the list will be used.
    /// </summary>
    public class EnumToSwitch<TEnum> where TEnum : struct, Enum
    {
        /// <summary>
        /// Legend used when the caller gives none; in that case legendsNotGiven also lets later
        /// prepare data replace it.
        /// </summary>
        private static readonly string[] DefaultSwitchFunctionSwitchLegends = {"----"};
        private readonly EnumControl<TEnum> enumControl;
        private readonly EnumSwitchFunction<TEnum> switchFunction;
        /// <summary>
        /// Order in which presses cycle; this may be the caller's list or the shared AllValues
        /// list.
        /// </summary>
        private readonly List<TEnum> availableValues;

        /// <summary>
        /// Null means there is no LED table, which selects LedMode.LedFollowsPress and makes every
        /// value's LED Off on change.
        /// </summary>
        private readonly Dictionary<TEnum, LedValueEventArgs> ledValues;

        /// <summary>
        /// Guards only currentValue, which Display callbacks write and presses read.
        /// </summary>
        private readonly object enumValueLock = new object();     // lock obj for the current enum value

        /// <summary>
        /// Every declared value of TEnum in the order Enum.GetValues returns them, shared by all
        /// instances with the same TEnum.
        /// </summary>
        private static readonly
            List<TEnum> AllValues = new List<TEnum>(((TEnum[]) Enum.GetValues(typeof(TEnum))).Cast<TEnum>());
        /// <summary>
        /// Holds default(TEnum) until the first value change arrives; if that default is not in
        /// availableValues, the first press selects the list's first entry.
        /// </summary>
        private TEnum currentValue;

        private readonly bool legendsNotGiven;
        private readonly bool baseColourNotGiven;
        private readonly bool passOnInputValidity;

        /// <summary>
        /// A null value with its resolve flag set means the value is computed on first use; a null
        /// value with the flag cleared means On/Off does nothing.
        /// </summary>
        private TEnum? selectedSwitchOnValue;
        private TEnum? selectedSwitchOffValue;
        private bool resolveSwitchOnValue;
        private bool resolveSwitchOffValue;

        /// <summary>
        /// Per-value caches of one-element lists and one-entry LED tables, shared by every instance
        /// with the same TEnum and guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<TEnum, List<TEnum>> singleValueLists = new Dictionary<TEnum, List<TEnum>>();
        private static readonly Dictionary<TEnum, Dictionary<TEnum, LedValueEventArgs>> singleValueLedValues = new Dictionary<TEnum, Dictionary<TEnum, LedValueEventArgs>>();


        
        /// <summary>
        /// Builds both FunctionIds from names that share one regularity, regular and index, and
        /// chains with the single enumValue and an optional switch-off value.
        /// </summary>
        public EnumToSwitch(
            string enumFunctionName, AssignerRegularity enumFunctionRegularity,
            int enumFunctionRegular, int enumFunctionIndex, string switchFunctionName, string[] switchFunctionLegends,
            TEnum enumValue, LedColourType? switchFunctionBaseColour = null, TEnum? switchOffValue = null,
            bool allowSwitchOnOff = true, bool displayOnly = false)
            :
                this(
                    new FunctionId(enumFunctionName, enumFunctionRegularity, enumFunctionRegular, enumFunctionIndex),
                    new FunctionId(switchFunctionName, enumFunctionRegularity, enumFunctionRegular, enumFunctionIndex),
                    switchFunctionLegends, enumValue, switchFunctionBaseColour, switchOffValue, allowSwitchOnOff,
                    displayOnly)
        {
        }

        /// <summary>
        /// Same as the previous form, but takes the switch FunctionId as given instead of building
        /// it from a name.
        /// </summary>
        public EnumToSwitch(
            string enumFunctionName, AssignerRegularity enumFunctionRegularity,
            int enumFunctionRegular, int enumFunctionIndex, FunctionId switchFunctionId, string[] switchFunctionLegends,
            TEnum enumValue, LedColourType? switchFunctionBaseColour = null, TEnum? switchOffValue = null,
            bool allowSwitchOnOff = true, bool displayOnly = false)
            :
                this(
                    new FunctionId(enumFunctionName, enumFunctionRegularity, enumFunctionRegular, enumFunctionIndex),
                    switchFunctionId,
                    switchFunctionLegends, enumValue, switchFunctionBaseColour, switchOffValue, allowSwitchOnOff,
                    displayOnly)
        {
        }

        /// <summary>
        /// The switch FunctionId takes its regularity, regular and index from enumFunctionId.
        /// </summary>
        public EnumToSwitch(
            FunctionId enumFunctionId, string switchFunctionName, string[] switchFunctionLegends, TEnum enumValue,
            LedColourType? switchFunctionBaseColour = null, TEnum? switchOffValue = null, bool allowSwitchOnOff = true,
            bool displayOnly = false)
            :
                this(enumFunctionId,
                    new FunctionId(switchFunctionName, enumFunctionId.Regularity, enumFunctionId.Regular,
                        enumFunctionId.Index),
                    switchFunctionLegends, enumValue, switchFunctionBaseColour, switchOffValue, allowSwitchOnOff,
                    displayOnly)
        {
        }

        /// <summary>
        /// List form: both FunctionIds are built from names sharing regularity, regular and index.
        /// </summary>
        public EnumToSwitch(
            string enumFunctionName, AssignerRegularity enumFunctionRegularity,
            int enumFunctionRegular, int enumFunctionIndex, string switchFunctionName,
            string[] switchFunctionLegends = null, List<TEnum> enumValues = null,
            Dictionary<TEnum, LedValueEventArgs> switchLedValues = null,
            LedColourType? switchFunctionBaseColour = null, TEnum? switchOnValue = null, TEnum? switchOffValue = null,
            bool allowSwitchOnOff = true, bool displayOnly = false)
            :
                this(
                    new FunctionId(enumFunctionName, enumFunctionRegularity, enumFunctionRegular, enumFunctionIndex),
                    new FunctionId(switchFunctionName, enumFunctionRegularity, enumFunctionRegular, enumFunctionIndex),
                    switchFunctionLegends, enumValues, switchLedValues, switchFunctionBaseColour, switchOnValue,
                    switchOffValue, allowSwitchOnOff, displayOnly)
        {
        }

        /// <summary>
        /// List form with an explicit switch FunctionId; only the enum FunctionId is built here.
        /// </summary>
        public EnumToSwitch(
            string enumFunctionName, AssignerRegularity enumFunctionRegularity,
            int enumFunctionRegular, int enumFunctionIndex, FunctionId switchFunctionId,
            string[] switchFunctionLegends = null, List<TEnum> enumValues = null,
            Dictionary<TEnum, LedValueEventArgs> switchLedValues = null, LedColourType? switchFunctionBaseColour = null,
            TEnum? switchOnValue = null, TEnum? switchOffValue = null, bool allowSwitchOnOff = true, bool displayOnly = false)
            :
                this(
                    new FunctionId(enumFunctionName, enumFunctionRegularity, enumFunctionRegular, enumFunctionIndex),
                    switchFunctionId, switchFunctionLegends, enumValues, switchLedValues, switchFunctionBaseColour,
                    switchOnValue, switchOffValue, allowSwitchOnOff, displayOnly
                )
        {
        }

        /// <summary>
        /// List form whose switch FunctionId copies regularity, regular and index from
        /// enumFunctionId.
        /// </summary>
        public EnumToSwitch(
            FunctionId enumFunctionId, string switchFunctionName,
            string[] switchFunctionLegends = null, List<TEnum> enumValues = null,
            Dictionary<TEnum, LedValueEventArgs> switchLedValues = null,
            LedColourType? switchFunctionBaseColour = null, TEnum? switchOnValue = null,
            TEnum? switchOffValue = null, bool allowSwitchOnOff = true, bool displayOnly = false)
            :
                this(enumFunctionId,
                    new FunctionId(switchFunctionName, enumFunctionId.Regularity, enumFunctionId.Regular,
                        enumFunctionId.Index),
                    switchFunctionLegends, enumValues, switchLedValues, switchFunctionBaseColour,
                    switchOnValue,
                    switchOffValue, allowSwitchOnOff, displayOnly)
        {
        }

        /// <summary>
        /// Core constructor; every public list form ends here. Fields are set before the control is
        /// bound, because the control's callbacks read them.
        /// </summary>
        public EnumToSwitch(
            FunctionId enumFunctionId, FunctionId switchFunctionId, string[] switchFunctionLegends = null,
            List<TEnum> enumValues = null, Dictionary<TEnum, LedValueEventArgs> switchLedValues = null,
            LedColourType? switchFunctionBaseColour = null, TEnum? switchOnValue = null, TEnum? switchOffValue = null,
            bool allowSwitchOnOff = true, bool displayOnly = false)
        {
            // A null list means all enum values; a given list is stored by reference, so later
            // changes to it change the cycling.
            availableValues = enumValues ?? AllValues;
            // enum value that have separate LED behaviour
            ledValues = switchLedValues;
            if (ledValues == null && displayOnly)
            {
                // Display-only without a table: every listed value lights On. Distinct keeps
                // ToDictionary from failing on duplicate list entries.
                ledValues = availableValues.Distinct().ToDictionary(value => value, value => LedValueEventArgs.On);
            }
            // what should be selected when the switch on and off functions are pressed
            selectedSwitchOnValue = allowSwitchOnOff ? switchOnValue : null;
            // When allowSwitchOnOff is false, both values stay null and both resolve flags stay
            // false, so On and Off events are ignored.
            selectedSwitchOffValue = allowSwitchOnOff ? switchOffValue : null;
            // if the switch are allowed the values must be explicitly given
            resolveSwitchOnValue = !selectedSwitchOnValue.HasValue && allowSwitchOnOff;
            // Resolution is deferred to GetSwitchOnValue/GetSwitchOffValue, so it only happens if
            // On or Off is actually received.
            resolveSwitchOffValue = !selectedSwitchOffValue.HasValue && allowSwitchOnOff;

            // The control name is derived from the switch function's name, not the enum
            // function's.
            var enumControlName = switchFunctionId.Name + "EnumToSwitchControl";
            // create assigner control which will receive the surfaces enum value change
            enumControl = new EnumControl<TEnum>(enumControlName,
                switchFunctionId.Regularity, switchFunctionId.Regular, switchFunctionId.Index, this);
            legendsNotGiven = switchFunctionLegends == null; ;
            var switchLegends = switchFunctionLegends ?? DefaultSwitchFunctionSwitchLegends;
            // function base colour not given, led behaviour unknown, i.e. that the led status is updated when the switch are pressed
            baseColourNotGiven = !switchFunctionBaseColour.HasValue;
            // In display-only mode the switch keeps its own input validity instead of copying the
            // enum function's.
            passOnInputValidity = !displayOnly; // input validity is defined by given display values
            // Without a table the LED shows press and release; with a table it shows the state of
            // the current enum value.
            var ledMode = (ledValues == null) ? LedMode.LedFollowsPress : LedMode.LedFollowsFunction;
            // create assigner switch function which received the switch on/off actions
            switchFunction = new EnumSwitchFunction<TEnum>(switchFunctionId, ledMode, this, switchLegends,
                switchFunctionBaseColour.GetValueOrDefault());
            // register listener on given surface enum function id
            Assigner.TheAssigner.AssignById(enumControl, enumFunctionId);
        }

        public AssignerFunction SwitchAssignerFunction => switchFunction;

        /// <summary>
        /// Yields a value only when exactly one entry of availableValues has a table LED other than
        /// Off. Example: with list [A,B,C] and table {A:On, B:Flash}, there are two matches, so the
        /// result is null. With no table there are no matches, so the result is null.
        /// </summary>
        private TEnum? FindSwitchOnValue()
        {
            /*****************************************************
                take the values within the led dictionary
                whose led is not off and use it
                if there is exactly one of them
            ******************************************************/
            TEnum? firstWithNonOffLed = null;
            var availableWithLedEnabled = availableValues.Where(HasLedOn).ToArray();
            if (availableWithLedEnabled.Length == 1)
            {
                firstWithNonOffLed = availableWithLedEnabled[0];
            }

            return firstWithNonOffLed;
        }

        /// <summary>
        /// Yields a value only when exactly one entry is Off in the table or is missing from it.
        /// Example: with list [A,B] and table {A:On}, only B matches, so B is returned. With no
        /// table the result is null.
        /// </summary>
        private TEnum? FindSwitchOffValue()
        {
            /*****************************************************
                take the values whose led is off or that are
                missing from the led dictionary and use it
                if there is exactly one of them
            ******************************************************/
            TEnum? firstWithLedOff = null;
            var availableWithLedDisabled = availableValues.Where(HasLedOff).ToArray();
            if (availableWithLedDisabled.Length == 1)
            {
                firstWithLedOff = availableWithLedDisabled[0];
            }
            return firstWithLedOff;
        }

        /// <summary>
        /// Values absent from the table, or any value when there is no table, count as LED Off. The
        /// lock covers only the assignment; the LED update runs outside it and does nothing in
        /// LedFollowsPress mode.
        /// </summary>
        protected virtual void EnumValueChanged(TEnum newValue)
        {
            if (ledValues == null || !ledValues.TryGetValue(newValue, out var ledValueEventArgs))
            {
                ledValueEventArgs = LedValueEventArgs.Off;
            }
            lock (enumValueLock)
            {
                currentValue = newValue;
            }
            switchFunction.SetLedValue(ledValueEventArgs);
        }

        /// <summary>
        /// Reads currentValue under the lock and sends the next value outside it. currentValue
        /// itself is not changed here; it changes only when EnumValueChanged reports the value
        /// back.
        /// </summary>
        protected void SelectNextEnumEntry(short originatingSurfaceId)
        {
            TEnum nextValue;
            lock (enumValueLock)
            {
                if (!availableValues.Contains(currentValue))
                {
                    // An unknown current value restarts at the first entry; an empty list makes
                    // First throw InvalidOperationException.
                    nextValue = availableValues.First();
                }
                else
                {
                    // Example: with list [A,B,C] and current C, the index is (2+1)%3=0, giving A.
                    // With duplicates, IndexOf uses the first occurrence: in [A,B,A,C], A always
                    // steps to B, so C is never reached by pressing.
                    var index = (availableValues.IndexOf(currentValue) + 1) % availableValues.Count;
                    nextValue = availableValues.ElementAt(index);
                }
            }
            SelectEnumEntry(nextValue, originatingSurfaceId);
        }

        protected void SelectEnumEntry(TEnum enumEntry, short originatingSurfaceId)
        {
            // The value goes out through the control, tagged with the surface that caused it;
            // local state updates only when it comes back through Display.
            enumControl.SetEnumValue(enumEntry, originatingSurfaceId);
        }

        private void ApplyPrepareData(PrepareEventArgs prepareArgs)
        {
            // Legends and base colour are copied only when the caller gave none. Output validity
            // is always copied, and input validity is copied unless the switch is display-only.
            HelperFunctions.PassOnPrepareData(prepareArgs, switchFunction, legendsNotGiven, baseColourNotGiven, true, passOnInputValidity);
        }

        /// <summary>
        /// Resolved once on the first call and then cached, even when the result is null; later
        /// edits to the LED table are not seen.
        /// </summary>
        public TEnum? GetSwitchOnValue()
        {
            if (resolveSwitchOnValue)
            {
                selectedSwitchOnValue = FindSwitchOnValue();
                resolveSwitchOnValue = false;
            }

            return selectedSwitchOnValue;
        }

        /// <summary>
        /// Mirrors GetSwitchOnValue for the Off event, caching the result of FindSwitchOffValue
        /// after the first call.
        /// </summary>
        public TEnum? GetSwitchOffValue()
        {
            if (resolveSwitchOffValue)
            {
                selectedSwitchOffValue = FindSwitchOffValue();
                resolveSwitchOffValue = false;
            }

            return selectedSwitchOffValue;
        }

        /// <summary>
        /// Returns the same list instance for a value every time, so any mutation by a caller is
        /// seen by every other user.
        /// </summary>
        private static List<TEnum> GetSingleValueList(TEnum value)
        {
            lock (singleValueLists)
            {
                if (singleValueLists.TryGetValue(value, out var existing))
                {
                    return existing;
                }
                var valueList = new List<TEnum> { value };
                singleValueLists.Add(value, valueList);
                return valueList;
            }
        }

        /// <summary>
        /// Like GetSingleValueList, but caches a one-entry table mapping the value to LED On.
        /// </summary>
        private static Dictionary<TEnum, LedValueEventArgs> GetSingleValueLedValues(TEnum value)
        {
            lock (singleValueLedValues)
            {
                if (singleValueLedValues.TryGetValue(value, out var existing))
                {
                    return existing;
                }
                var valueLeds = new Dictionary<TEnum, LedValueEventArgs> { { value, LedValueEventArgs.On } };
                singleValueLedValues.Add(value, valueLeds);
                return valueLeds;
            }

        }

        private bool HasLedOn(TEnum value)
        {
            // False when there is no table or when the value is missing from it.
            return ledValues != null && (ledValues.ContainsKey(value) && ledValues[value].LedStatus != LedStatus.Off);
        }

        private bool HasLedOff(TEnum value)
        {
            // The && groups first: the result is (present and Off) or absent, and it is always
            // false when there is no table.
            return ledValues != null && (ledValues.ContainsKey(value) && ledValues[value].LedStatus == LedStatus.Off || !ledValues.ContainsKey(value));
        }

        /// <summary>
        /// Control side bound to the enum function: Display receives value changes, Prepare
        /// forwards prepare data, and SetEnumValue sends values out.
        /// </summary>
        protected class EnumControl<TConEnum> : AssignerControl where TConEnum : struct, Enum
        {
            private readonly EnumToSwitch<TConEnum> owner;

            public EnumControl(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, EnumToSwitch<TConEnum> adaptor)
                : base(controlName, controlRegularity, controlRegular, controlIndex)
            {
                owner = adaptor;
            }

            public override void Display(ValueEventArgs e)
            {
                // Values of any other type are traced and dropped without changing the current
                // value.
                if (!(e is EnumValueEventArgs<TConEnum> newValueEventArgs))
                {
                    global::PRIRORA.AssignerLib.EnumToSwitchTrace.Trace.TraceEvent(TraceEventType.Error, 0,
                        "EnumToSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(), typeof(EnumValueEventArgs<TConEnum>));
                    return;
                }
                owner.EnumValueChanged(newValueEventArgs.EnumValue);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                owner.ApplyPrepareData(e);
            }

            public void SetEnumValue(TConEnum newValue, short originatingSurfaceId)
            {
                var eventArgs = new EnumValueEventArgs<TConEnum>(newValue, originatingSurfaceId);
                Send(eventArgs);
            }
        }

        protected enum LedMode
        {
            LedFollowsPress,
            LedFollowsFunction
        }

        /// <summary>
        /// Switch side that receives Press/Release/On/Off. It is created as a switch with LED Off
        /// and valid input and output.
        /// </summary>
        protected class EnumSwitchFunction<TFuncEnum> : AssignerFunction where TFuncEnum : struct, Enum
        {
            public const int ShortLegendLength = 4;

            private readonly EnumToSwitch<TFuncEnum> owner;
            private readonly LedMode ledMode;

            public EnumSwitchFunction(FunctionId functionToCreateId, LedMode ledMode, EnumToSwitch<TFuncEnum> adaptor, string[] legends, LedColourType baseColour)
                : base(functionToCreateId, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, baseColour)
            {
                owner = adaptor;
                this.ledMode = ledMode;
                // These legends stay in place unless prepare data replaces them, which happens
                // only when the caller gave none.
                AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                if (!(e is SwitchValueEventArgs switchValue))
                {
                    global::PRIRORA.AssignerLib.EnumToSwitchTrace.Trace.TraceEvent(TraceEventType.Error, 0, "EnumToSwich.Function.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }
                var surfaceId = switchValue.SurfaceId;
                // Press advances the enum; On/Off jump to their resolved values; Press/Release
                // drive the LED directly only in LedFollowsPress mode.
                switch (switchValue.SwitchValue)
                {
                    case SwitchEventType.Press:
                        owner.SelectNextEnumEntry(surfaceId);
                        if (ledMode == LedMode.LedFollowsPress)
                        {
                            SendToDisplays(LedValueEventArgs.On);
                        }
                        break;
                    case SwitchEventType.Release:
                        if (ledMode == LedMode.LedFollowsPress)
                        {
                            SendToDisplays(LedValueEventArgs.Off);
                        }
                        break;
                    case SwitchEventType.On:
                        var newEnumValue1 = owner.GetSwitchOnValue();
                        // A null result means no fixed value applies, so the event is ignored.
                        if (newEnumValue1.HasValue)
                        {
                            owner.SelectEnumEntry(newEnumValue1.Value, surfaceId);
                        }
                        break;
                    case SwitchEventType.Off:
                        var newEnumValue2 = owner.GetSwitchOffValue();
                        if (newEnumValue2.HasValue)
                        {
                            owner.SelectEnumEntry(newEnumValue2.Value, surfaceId);
                        }
                        break;
                    // Other switch event types are ignored.
                    default:
                        return;
                }
            }

            /// <summary>
            /// In LedFollowsPress mode value changes leave the LED alone, because Press and Release
            /// already control it.
            /// </summary>
            public void SetLedValue(LedValueEventArgs ledValue)
            {
                if (ledMode == LedMode.LedFollowsFunction)
                {
                    SendToDisplays(ledValue);
                }
            }
        }
    }
}
