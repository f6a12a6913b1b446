using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Defines an assignble function consisting of one <see cref="EnumToSwitch{TEnum}.EnumControl{FuncEnum}"/>
    /// and one <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{FuncEnum}"/> and takes care of passing Enum changes from one to the other. The <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{FuncEnum}"/>
    /// can set the Enum two values in different ways, or select (using an assignable button) between the Enum's values.
    /// It also connects up and handles prepairing displays.
    /// </summary>
    /// <typeparam name="TEnum">The Enum type</typeparam>
    public class EnumToSwitch<TEnum>
        where TEnum : struct, Enum
    {
        #region Public members
        /// <summary>
        /// The assignable function that sets/selects the Enum value
        /// </summary>
        public AssignerFunction SwitchAssignerFunction { get { return switchFunction; } }
        #endregion

        #region Constructors
        #region Simple constructor taking all params explicitly
        /// <summary>
        /// Create an <see cref="EnumToSwitch{TEnum}"/> function out of a control (the one passed in <see cref="EnumToSwitch(string, AssignerRegularity, int, int, string, string[], TEnum, AssignerFunctionLocation, Nullable{LedColourType}, Nullable{TEnum}, bool)"/>)
        /// and an assignable function (all the other params)
        /// </summary>
        /// <param name="enumFunctionName">The name of the function that passes Enum values around. This function name is fixed as far as the Assigner UI probram goes. 
        /// This function can set a parameter to one of two values, or select one of the values. A second control
        /// supplies the values.</param>
        /// <param name="enumFunctionRegularity">The Regulariy (Window, Global, DAW) of the enumFunction</param>
        /// <param name="enumFunctionRegular">The Regular if the enumFunction</param>
        /// <param name="enumFunctionIndex">The Index if the enumFunction</param>
        /// <param name="switchFunctionName">The name of the assignable function that sets/selects the Enum value</param>
        /// <param name="switchFunctionLegends">The legends used to label the function in its short form. Should be exactly 4 characters long. If not present the function can't be used without assignment</param>
        /// <param name="enumValue">Default value for Enum</param>
        /// <param name="enumFunctionLocation">Tells the Assigner program that this 'control'/enumFunction' isn't physically available and should be ignored</param>
        /// <param name="switchFunctionBaseColour">The SwitchFunction's base colour. Defaults to white.</param>
        /// <param name="switchOffValue">When the SwitchFunction is switched off it sets the value to this. Defaults to not present. The 'off' position
        /// can be set *instead* of an 'on' position. See <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{TFuncEnum}.Input(ValueEventArgs)"/></param>
        /// <param name="allowSwitchOnOff">If false the Switch will ignore alll on/off messages - see <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{TFuncEnum}.Input(ValueEventArgs)"/></param>
        public EnumToSwitch(string enumFunctionName, AssignerRegularity enumFunctionRegularity, int enumFunctionRegular, int enumFunctionIndex,
            string switchFunctionName, string[] switchFunctionLegends, TEnum enumValue, AssignerFunctionLocation enumFunctionLocation = AssignerFunctionLocation.Here,
            LedColourType? switchFunctionBaseColour = null, TEnum? switchOffValue = null, bool allowSwitchOnOff = true)
            : this(new FunctionId(enumFunctionName, enumFunctionRegularity, enumFunctionRegular, enumFunctionIndex), switchFunctionName, switchFunctionLegends, enumValue, enumFunctionLocation, switchFunctionBaseColour, switchOffValue, allowSwitchOnOff)
        { }

        /// <summary>
        /// Create an <see cref="EnumToSwitch{TEnum}"/> function out of a control (the one passed in <see cref="EnumToSwitch(string, AssignerRegularity, int, int, string, string[], TEnum, AssignerFunctionLocation, Nullable{LedColourType}, Nullable{TEnum}, bool)"/>)
        /// and an assignable function (all the other params)
        /// </summary>
        /// <param name="enumFunctionId">The ID of the function that passes Enum values around. This function name is fixed as far as the Assigner UI probram goes. 
        /// This function can set a parameter to one of two values, or select one of the values. A second control
        /// supplies the values.</param>
        /// <param name="switchFunctionName">The name of the assignable function that sets/selects the Enum value</param>
        /// <param name="switchFunctionLegends">The legends used to label the function in its short form. Should be exactly 4 characters long. If not present the function can't be used without assignment</param>
        /// <param name="enumValue">Default value for Enum</param>
        /// <param name="enumFunctionLocation">Tells the Assigner program that this 'control'/enumFunction' isn't physically available and should be ignored</param>
        /// <param name="switchFunctionBaseColour">The SwitchFunction's base colour. Defaults to white.</param>
        /// <param name="switchOffValue">When the SwitchFunction is switched off it sets the value to this. Defaults to not present. The 'off' position
        /// can be set *instead* of an 'on' position. See <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{TFuncEnum}.Input(ValueEventArgs)"/></param>
        /// <param name="allowSwitchOnOff">If false the Switch will ignore alll on/off messages - see <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{TFuncEnum}.Input(ValueEventArgs)"/></param>
        public EnumToSwitch(FunctionId enumFunctionId,
            string switchFunctionName, string[] switchFunctionLegends, TEnum enumValue, AssignerFunctionLocation enumFunctionLocation = AssignerFunctionLocation.Here,
            LedColourType? switchFunctionBaseColour = null, TEnum? switchOffValue = null, bool allowSwitchOnOff = true)
            : this(enumFunctionId, switchFunctionName, switchFunctionLegends, GetSingleValueList(enumValue), GetSingleValueLedMap(enumValue), enumFunctionLocation, switchFunctionBaseColour, enumValue, switchOffValue, allowSwitchOnOff)
        { }
        #endregion
        #region Advanced constructor taking all params explicitly
        /// <summary>
        /// Create an <see cref="EnumToSwitch{TEnum}"/> function out of a control (the one passed in <see cref="EnumToSwitch(string, AssignerRegularity, int, int, string, string[], List{TEnum}, Dictionary{TEnum, LedValueEventArgs}, AssignerFunctionLocation, Nullable{LedColourType}, Nullable{TEnum}, Nullable{TEnum}, bool)"/>)
        /// and an assignable function (all the other params)
        /// </summary>
        /// <param name="enumFunctionName">The name of the function that passes Enum values around. This function name is fixed as far as the Assigner UI probram goes. 
        /// This function can set a parameter to one of two values, or select one of the values. A second control
        /// supplies the values.</param>
        /// <param name="enumFunctionRegularity">The Regulariy (Window, Global, DAW) of the enumFunction</param>
        /// <param name="enumFunctionRegular">The Regular if the enumFunction</param>
        /// <param name="enumFunctionIndex">The Index if the enumFunction</param>
        /// <param name="switchFunctionName">The name of the assignable function that sets/selects the Enum value</param>
        /// <param name="switchFunctionLegends">The legends used to label the function in its short form. Should be exactly 4 characters long. If not present the function can't be used without assignment</param>
        /// <param name="enumValues">List of all possible values for Enum. If null assumes all possible values</param>
        /// <param name="switchLedValues">Map between values of Enum and the Function's Led. If this is present the Function drives its Led based on this, otherwise it does tit based on the Enum</param>
        /// <param name="enumFunctionLocation">Tells the Assigner program that this 'control'/enumFunction' isn't physically available and should be ignored</param>
        /// <param name="switchFunctionBaseColour">The SwitchFunction's base colour. Defaults to white.</param>
        /// <param name="switchOnValue">When the SwitchFunction is switched on it sets the value to this.</param>
        /// <param name="switchOffValue">When the SwitchFunction is switched off it sets the value to this. Defaults to not present. The 'off' position
        /// can be set *instead* of an 'on' position. See <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{TFuncEnum}.Input(ValueEventArgs)"/></param>
        /// <param name="allowSwitchOnOff">If false the Switch will ignore alll on/off messages - see <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{TFuncEnum}.Input(ValueEventArgs)"/></param>
        public EnumToSwitch(string enumFunctionName, AssignerRegularity enumFunctionRegularity, int enumFunctionRegular, int enumFunctionIndex,
            string switchFunctionName, string[] switchFunctionLegends = null, List<TEnum> enumValues = null, Dictionary<TEnum, LedValueEventArgs> switchLedValues = null, AssignerFunctionLocation enumFunctionLocation = AssignerFunctionLocation.Here,
            LedColourType? switchFunctionBaseColour = null, TEnum? switchOnValue = null, TEnum? switchOffValue = null, bool allowSwitchOnOff = true)
            : this(new FunctionId(enumFunctionName, enumFunctionRegularity, enumFunctionRegular, enumFunctionIndex), switchFunctionName, switchFunctionLegends, enumValues, switchLedValues, enumFunctionLocation, switchFunctionBaseColour, switchOnValue, switchOffValue, allowSwitchOnOff)
        { }

        /// <summary>
        /// Create an <see cref="EnumToSwitch{TEnum}"/> function out of a control (the one passed in <see cref="EnumToSwitch(FunctionId, string, string[], List{TEnum}, Dictionary{TEnum, LedValueEventArgs}, AssignerFunctionLocation, Nullable{LedColourType}, Nullable{TEnum}, Nullable{TEnum}, bool)"/>)
        /// and an assignable function (all the other params)
        /// </summary>
        /// <param name="enumFunctionId">The ID of the function that passes Enum values around. This function name is fixed as far as the Assigner UI probram goes. 
        /// This function can set a parameter to one of two values, or select one of the values. A second control
        /// supplies the values.</param>
        /// <param name="switchFunctionName">The name of the assignable function that sets/selects the Enum value</param>
        /// <param name="switchFunctionLegends">The legends used to label the function in its short form. Should be exactly 4 characters long. If not present the function can't be used without assignment</param>
        /// <param name="enumValues">List of all possible values for Enum. If null assumes all possible values</param>
        /// <param name="switchLedValues">Map between values of Enum and the Function's Led. If this is present the Function drives its Led based on this, otherwise it does tit based on the Enum</param>
        /// <param name="enumFunctionLocation">Tells the Assigner program that this 'control'/enumFunction' isn't physically available and should be ignored</param>
        /// <param name="switchFunctionBaseColour">The SwitchFunction's base colour. Defaults to white.</param>
        /// <param name="switchOnValue">When the SwitchFunction is switched on it sets the value to this.</param>
        /// <param name="switchOffValue">When the SwitchFunction is switched off it sets the value to this. Defaults to not present. The 'off' position
        /// can be set *instead* of an 'on' position. See <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{TFuncEnum}.Input(ValueEventArgs)"/></param>
        /// <param name="allowSwitchOnOff">If false the Switch will ignore alll on/off messages - see <see cref="EnumToSwitch{TEnum}.EnumSwitchFunction{TFuncEnum}.Input(ValueEventArgs)"/></param>
        public EnumToSwitch(FunctionId enumFunctionId,
            string switchFunctionName, string[] switchFunctionLegends = null, List<TEnum> enumValues = null, Dictionary<TEnum, LedValueEventArgs> switchLedValues = null, AssignerFunctionLocation enumFunctionLocation = AssignerFunctionLocation.Here,
            LedColourType? switchFunctionBaseColour = null, TEnum? switchOnValue = null, TEnum? switchOffValue = null, bool allowSwitchOnOff = true)
        {
            ledValues = switchLedValues;
            // A null list means every declared value of TEnum, in declaration order; that order is
            // what the press-to-step cycle follows.
            allEnumValues = enumValues ?? new List<TEnum>(Enum.GetValues(typeof(TEnum)).Cast<TEnum>());

            // Can switchOnValue and switchOffValue be activated?
            // Rules: If allowSwitchOnOff is false then neither can be, then
            //   if we have a value for on we use it, otherwise it is worked out when first needed.
            //   if we have a value for off we use it, otherwise it is worked out when first needed.
            onValue = allowSwitchOnOff ? switchOnValue : null;
            // With allowSwitchOnOff false both values stay null and are never worked out, so
            // On and Off messages do nothing.
            offValue = allowSwitchOnOff ? switchOffValue : null;
            // Pending only when switching is allowed and no explicit value was given; the value is
            // then derived from the LED map on first use.
            onValuePending = !onValue.HasValue && allowSwitchOnOff;
            offValuePending = !offValue.HasValue && allowSwitchOnOff;

            string wrapperFunctionName = switchFunctionName + "EnumToSwitchControl";
            // The control's name is the switch name plus a fixed suffix, e.g. "Pan" gives
            // "PanEnumToSwitchControl".
            enumControl = new EnumControl<TEnum>(wrapperFunctionName, enumFunctionId.Regularity, enumFunctionId.Regular, enumFunctionId.Index, this);

            // Legends from Prepare are passed on only when none were given here, so explicit
            // legends are never overwritten.
            passOnLegends = switchFunctionLegends == null;
            string[] legends = switchFunctionLegends ?? defaultLegends;

            passOnBaseColour = switchFunctionBaseColour == null;
            // Without an LED map the LED lights while the button is pressed; with one it shows the
            // current value.
            LedMode ledMode = switchLedValues == null ? LedMode.LedFollowsPress : LedMode.LedFollowsFunction;

            switchFunction = new EnumSwitchFunction<TEnum>(switchFunctionName, enumFunctionId.Regularity, enumFunctionId.Regular, enumFunctionId.Index, ledMode, this, legends, switchFunctionBaseColour ?? LedColourType.White);

            // The control is assigned last, once switchFunction exists, since assignment may
            // deliver values or Prepare that use it.
            Assigner.TheAssigner.AssignById(enumControl, enumFunctionId, enumFunctionLocation);
        }
        #endregion
        #endregion
        #region Private members
        private static readonly string[] defaultLegends = new string[] { "----" };

        /// <summary>
        /// Shared per enum value across all instances of this generic type, so the single-value
        /// constructors reuse one list and map per value; callers must not modify them.
        /// </summary>
        private static readonly Dictionary<TEnum, List<TEnum>> singleValueLists = new Dictionary<TEnum, List<TEnum>>();
        private static readonly Dictionary<TEnum, Dictionary<TEnum, LedValueEventArgs>> singleValueLedMaps = new Dictionary<TEnum, Dictionary<TEnum, LedValueEventArgs>>();

        /// <summary>
        /// A dummy object whose sole function is to be locked on.
        /// </summary>
        private readonly object valueLock = new object();

        /// <summary>
        /// List of all Enum values in correct order
        /// </summary>
        private readonly List<TEnum> allEnumValues;

        /// <summary>
        /// Map between Enum values and LEDs - may not be present
        /// </summary>
        private readonly Dictionary<TEnum, LedValueEventArgs> ledValues;

        /// <summary>
        /// The Enum (Control)
        /// </summary>
        private readonly EnumControl<TEnum> enumControl;

        /// <summary>
        /// The Function
        /// </summary>
        private readonly EnumSwitchFunction<TEnum> switchFunction;

        /// <summary>
        /// Store the Enum value passed from Control to Function
        /// </summary>
        private TEnum currentEnumValue;

        private readonly bool passOnLegends;
        private readonly bool passOnBaseColour;

        /// <summary>
        /// Store the "on" value if one is present
        /// </summary>
        private TEnum? onValue;

        /// <summary>
        /// Store the "off" value if one is present
        /// </summary>
        private TEnum? offValue;

        /// <summary>
        /// Whether the "on" value still has to be worked out
        /// </summary>
        private bool onValuePending;

        /// <summary>
        /// Whether the "off" value still has to be worked out
        /// </summary>
        private bool offValuePending;

        /// <summary>
        /// Enum changed (called from Control) - send out to any LED displays
        /// </summary>
        /// <param name="newValue">New Enum value</param>
        protected virtual void EnumValueChanged(TEnum newValue)
        {
            // A value missing from the LED map, or no map at all, shows as off.
            if (ledValues == null || !ledValues.TryGetValue(newValue, out LedValueEventArgs value)) value = LedValueEventArgs.Off;
            lock (valueLock) currentEnumValue = newValue;
            switchFunction.SetLedValue(value);
        }

        /// <summary>
        /// Select next Enum entry
        /// </summary>
        /// <param name="originatingSurfaceId">The surface ID where a message to this function came from (if relevant)</param>
        protected void SelectNextEnumEntry(short originatingSurfaceId)
        {
            TEnum nextEnum;
            lock (valueLock)
            {
                // If the current value is not in the list, e.g. the default before any value
                // arrives, stepping starts from the first entry.
                if (!allEnumValues.Contains(currentEnumValue)) nextEnum = allEnumValues.First();
                else
                {
                    // Wraps to the start: with 3 values, index 2 goes to (2+1)%3 = 0. An empty
                    // list would fail here.
                    int nextEnumIndex = (allEnumValues.IndexOf(currentEnumValue) + 1) % allEnumValues.Count;
                    nextEnum = allEnumValues.ElementAt(nextEnumIndex);
                }
            }
            SelectEnumEntry(nextEnum, originatingSurfaceId);
        }

        /// <summary>
        /// Set specific Enum entry
        /// </summary>
        /// <param name="enumEntry">Enum entry to be set</param>
        /// <param name="originatingSurfaceId">The surface ID where a message to this function came from (if relevant)</param>
        protected void SelectEnumEntry(TEnum enumEntry, short originatingSurfaceId)
        {
            // The new value goes out through the control; the LED only updates when it comes back
            // via Display.
            enumControl.SetEnumValue(enumEntry, originatingSurfaceId);
        }

        /// <summary>
        /// Pass on prepare data to children
        /// </summary>
        /// <param name="e">Prepare message</param>
        private void PassOnPrepare(PrepareEventArgs e)
        {
            HelperFunctions.PassOnPrepareData(e, switchFunction, passOnLegends, passOnBaseColour, true, true);
        }

        /// <summary>
        /// Get switch on value
        /// </summary>
        /// <returns></returns>
        public TEnum? GetSwitchOnValue()
        {
            // Worked out once and cached; unlocked, so two threads may both calculate, giving the
            // same result.
            if (onValuePending)
            {
                onValue = CalculateSwitchOnValue();
                onValuePending = false;
            }
            return onValue;
        }

        /// <summary>
        /// Get switch off value
        /// </summary>
        /// <returns></returns>
        public TEnum? GetSwitchOffValue()
        {
            if (offValuePending)
            {
                offValue = CalculateSwitchOffValue();
                offValuePending = false;
            }
            return offValue;
        }

        /// <summary>
        /// Return a shared list holding just the given value
        /// </summary>
        /// <param name="t">The Enum value the list is required for</param>
        /// <returns>A shared single-value list</returns>
        private static List<TEnum> GetSingleValueList(TEnum t)
        {
            lock (singleValueLists)
            {
                // Returns the cached list for this value so each value has only one list.
                if (singleValueLists.TryGetValue(t, out List<TEnum> defaultConnection)) return defaultConnection;
                defaultConnection = new List<TEnum> { t };
                singleValueLists.Add(t, defaultConnection);
                return defaultConnection;
            }
        }

        /// <summary>
        /// Return an 'on' default
        /// </summary>
        /// <param name="t">The Enum value for which 'on' is required</param>
        /// <returns>An 'on' default</returns>
        private static Dictionary<TEnum, LedValueEventArgs> GetSingleValueLedMap(TEnum t)
        {
            lock (singleValueLedMaps)
            {
                if (singleValueLedMaps.TryGetValue(t, out Dictionary<TEnum, LedValueEventArgs> ledState)) return ledState;
                // The map lights the LED only for this one value, so every other value reads as
                // off.
                ledState = new Dictionary<TEnum, LedValueEventArgs> { { t, LedValueEventArgs.On } };
                singleValueLedMaps.Add(t, ledState);
                return ledState;
            }
        }

        /// <summary>
        /// Is Enum entry off?
        /// </summary>
        /// <param name="t">Enum value to check</param>
        /// <returns>Off</returns>
        private bool IsEntryOff(TEnum t) => ledValues != null && ledValues.ContainsKey(t) && ledValues[t].LedStatus != LedStatus.On;

        /// <summary>
        /// Is Enum entry on?
        /// </summary>
        /// <param name="t">Enum value to check</param>
        /// <returns>On</returns>
        private bool IsEntryOn(TEnum t) => ledValues != null && ((ledValues.ContainsKey(t) && ledValues[t].LedStatus == LedStatus.On) || !ledValues.ContainsKey(t));

        /// <summary>
        /// Get Enum value that turns Switch on
        /// </summary>
        /// <returns></returns>
        private TEnum? CalculateSwitchOnValue()
        {
            TEnum? result = null;
            // Only a single off candidate gives an on value; zero or several leave it null, so
            // On is ignored. With the single-value map every other value is a candidate
            // unless the enum has two values.
            TEnum[] candidates = allEnumValues.Where(IsEntryOff).ToArray();
            if (candidates.Length == 1) result = candidates[0];
            return result;
        }

        /// <summary>
        /// Get Enum value that turns Switch off
        /// </summary>
        /// <returns></returns>
        private TEnum? CalculateSwitchOffValue()
        {
            TEnum? result = null;
            // Likewise, exactly one on value (including values missing from the map) is needed,
            // else Off is ignored.
            TEnum[] candidates = allEnumValues.Where(IsEntryOn).ToArray();
            if (candidates.Length == 1) result = candidates[0];
            return result;
        }
        #endregion

        #region Protected inner classes
        /// <summary>
        /// Control that contains an Enum
        /// </summary>
        /// <typeparam name="TConEnum">The Enum type</typeparam>
        protected class EnumControl<TConEnum> : AssignerControl
            where TConEnum : struct, Enum
        {
            /// <summary>
            /// Link back to container
            /// </summary>
            private readonly EnumToSwitch<TConEnum> container;

            /// <summary>
            /// Create a control with a single enum
            /// </summary>
            /// <param name="controlName">The name resolved by the Assignable UI to describe this control</param>
            /// <param name="controlRegularity">The Regularity (Window, Global, DAW) of this Control</param>
            /// <param name="controlRegular">The Regular of this Control</param>
            /// <param name="controlIndex">The Index (used for Hardware regularity only) of this Control</param>
            /// <param name="adaptor">adaptor to pass on Enum changes to function</param>
            public EnumControl(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, EnumToSwitch<TConEnum> adaptor)
                : base(controlName, controlRegularity, controlRegular, controlIndex)
            {
                container = adaptor;
            }

            /// <summary>
            /// Set new Enum value
            /// </summary>
            /// <param name="e">Value to set</param>
            public override void Display(ValueEventArgs e)
            {
                // Any other argument type is logged and ignored, leaving the stored value
                // unchanged.
                if (!(e is EnumValueEventArgs<TConEnum> enumEventArgs))
                {
                    EnumToSwitchTrace.Trace.TraceEvent(TraceEventType.Error, 0, "EnumToSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(EnumValueEventArgs<TConEnum>));
                    return;
                }
                container.EnumValueChanged(enumEventArgs.EnumValue);
            }

            /// <summary>
            /// Pass on prepare message
            /// </summary>
            /// <param name="e">The Prepare message</param>
            public override void Prepare(PrepareEventArgs e)
            {
                container.PassOnPrepare(e);
            }

            /// <summary>
            /// Send a new Enum value
            /// </summary>
            /// <param name="newValue">Value to send to all containers</param>
            /// <param name="originatingSurfaceId">The id of the surface that generated this (or null if DAW generated)</param>
            public void SetEnumValue(TConEnum newValue, short originatingSurfaceId)
            {
                // Goes to every function this control is assigned to, tagged with the surface that
                // caused it.
                Send(new EnumValueEventArgs<TConEnum>(newValue, originatingSurfaceId));
            }
        }

        /// <summary>
        /// Function that switches two Enum members or chooses from a selection of them 
        /// </summary>
        /// <typeparam name="TFuncEnum">The Enum Type</typeparam>
        protected class EnumSwitchFunction<TFuncEnum> : AssignerFunction
            where TFuncEnum : struct, Enum
        {
            public const int ShortLegendLength = 4;

            /// <summary>
            /// If we've been constructed with a 'LED' map link to the EnumToSwitch
            /// </summary>
            private readonly LedMode ledMode;

            /// <summary>
            /// Link back to container
            /// </summary>
            private readonly EnumToSwitch<TFuncEnum> container;

            /// <summary>
            /// Create a function that controls a single Enum parameter
            /// </summary>
            /// <param name="functionToCreateName">The name resolved by the Assignable UI to describe this function</param>
            /// <param name="functionToCreateRegularity">The Regularity (Window, Global, DAW) of this function</param>
            /// <param name="functionToCreateRegular">The Regular of this function</param>
            /// <param name="functionToCreateIndex">The Index (used for Hardware regularity only) of this function</param>
            /// <param name="ledMode">If these are LEDs for particular Enum values they are owned by the enclosing container, whose LED passed in here determines whether the Enum value or a function call drives the Led</param>
            /// <param name="adaptor">Adaptor to allow communications between function and container</param>
            /// <param name="legends">The legends used to label the function in its short form. Should be exactly 4 characters long. If not present the function can't be used without assignment</param>
            /// <param name="baseColour">This function's initial base colour.</param>
            public EnumSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, LedMode ledMode, EnumToSwitch<TFuncEnum> adaptor, string[] legends, LedColourType baseColour)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, baseColour, true)
            {
                container = adaptor;
                this.ledMode = ledMode;
                AddLegends(legends);
            }

            /// <summary>
            /// Process incoming message from call to function
            /// </summary>
            /// <param name="e">Incoming message from function call</param>
            protected internal override void Input(ValueEventArgs e)
            {
                if (!(e is SwitchValueEventArgs switchInput))
                {
                    EnumToSwitchTrace.Trace.TraceEvent(TraceEventType.Error, 0, "EnumToSwich.Function.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }

                short surfaceId = switchInput.SurfaceId;
                SwitchEventType switchOut = switchInput.SwitchValue;

                switch (switchOut)
                {
                    case SwitchEventType.Press:
                        container.SelectNextEnumEntry(surfaceId);
                        // Press both steps the value and, in press mode, lights the LED;
                        // a later Release turns it off.
                        if (ledMode == LedMode.LedFollowsPress) SendToDisplays(LedValueEventArgs.On);
                        break;
                    case SwitchEventType.Release:
                        if (ledMode == LedMode.LedFollowsPress) SendToDisplays(LedValueEventArgs.Off);
                        break;
                    case SwitchEventType.On:
                        // On sets the on value and Off the off value; with neither worked
                        // out, the message is ignored.
                        TFuncEnum? switchOnValue = container.GetSwitchOnValue();
                        if (switchOnValue.HasValue) container.SelectEnumEntry(switchOnValue.Value, surfaceId);
                        break;
                    case SwitchEventType.Off:
                        TFuncEnum? switchOffValue = container.GetSwitchOffValue();
                        if (switchOffValue.HasValue) container.SelectEnumEntry(switchOffValue.Value, surfaceId);
                        break;
                }
            }

            /// <summary>
            /// Used to set a value via a container event
            /// </summary>
            /// <param name="ledValue">The value to set</param>
            public void SetLedValue(LedValueEventArgs ledValue)
            {
                // In press mode the LED is driven by Input, so value changes are ignored here.
                if (ledMode == LedMode.LedFollowsFunction) SendToDisplays(ledValue);
            }
        }
        #endregion

        #region Protected inner types
        protected enum LedMode { LedFollowsPress, LedFollowsFunction }
        #endregion
    }
}
