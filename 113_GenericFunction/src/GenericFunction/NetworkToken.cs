/*
 * Implements an LED-displayed boolean function driven by switch events. AssignerAction turns a
 * SwitchValueEventArgs input into a new BoolValueEventArgs: on toggles the current ungrouped
 * value, open gives true and close gives false. Any other switch value, or any other input type,
 * is flagged ignored. TestDirectory maps the display and ungrouped booleans to one of three LED
 * styles: set, clear or override. RemoveDeployment keeps its last arguments, so FormatDialog can
 * run it again with those values after the styles change.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class NetworkToken : PartitionStream
    {
        //LED In Out Asssembler
        private static SeverityTraceSource trace = new SeverityTraceSource("SwitchGenericAssignerFunction", true);

        public NetworkToken(FunctionId functionId, string[] menuPath, DialogCollection collection) :
            base(functionId, PRIRORA.NetworkTypes.DisplayAs.LED, menuPath, collection)
        {
            // Each instance starts out steady when set, flashing when clear, and off for the
            // override, sharing the static default objects.
            ledWhenSet = defaultSteady;
            ledWhenClear = defaultFlash;
            ledOverride = defaultOff;
        }

        public NetworkToken(string name, AssignerRegularity regularity, int address, int index, string[] menuPath, DialogCollection collection) :
            this(new FunctionId(name, regularity, address, index), menuPath, collection)
        {
        }

        public NetworkToken(string name, AssignerRegularity regularity, int address, int index, string menuEntry, DialogCollection collection) :
            this(new FunctionId(name, regularity, address, index), new[] { menuEntry }, collection)
        {
        }

        /// <summary>
        /// Describes one LED look: a status plus main and alternate colours, which take the enum's
        /// default value when left out.
        /// </summary>
        public class AssemblyDesigner
        {
            public AssemblyDesigner(LedStatus status, LedColourType mainColour = default(LedColourType), LedColourType altColour = default(LedColourType))
            {
                LedStatus = status;
                MainColour = mainColour;
                AltColour = altColour;
            }

            public LedStatus LedStatus { get; set; }
            public LedColourType MainColour { get; set; }
            public LedColourType AltColour { get; set; }
        }

        private AssemblyDesigner ledWhenSet;
        private AssemblyDesigner ledWhenClear;
        private AssemblyDesigner ledOverride;
        private static readonly AssemblyDesigner defaultSteady = new AssemblyDesigner(LedStatus.Steady);
        private static readonly AssemblyDesigner defaultFlash = new AssemblyDesigner(LedStatus.Flash);
        private static readonly AssemblyDesigner defaultOff = new AssemblyDesigner(LedStatus.Off);

        private ValueEventArgs lastDisplayValue;
        private ValueEventArgs lastUngroupedValue;
        private ValueEventArgs lastRawValue;

        /// <summary>
        /// A null argument keeps the current style, so callers can change just one. Once
        /// RemoveDeployment has run, its cached values are replayed so the new styles apply at
        /// once; before that, only the fields change.
        /// </summary>
        public void FormatDialog(AssemblyDesigner setLed = null, AssemblyDesigner clearLed = null, AssemblyDesigner overrideLed = null)
        {
            if (setLed != null)
                ledWhenSet = setLed;
            if (clearLed != null)
                ledWhenClear = clearLed;
            if (overrideLed != null)
                ledOverride = overrideLed;
            if (lastDisplayValue != null && lastUngroupedValue != null && lastRawValue != null)
                RemoveDeployment(lastDisplayValue, lastUngroupedValue, lastRawValue);
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "processing an input {0} current is {1}, {2}", linkedRawVal, currentDisplayValue, currentUngroupedValue);
            // Reset on every call, so only the branches below can set it to ignore.
            ignoreAction = false;
            var cDv = currentUngroupedValue as BoolValueEventArgs;
            var eventArgs = linkedRawVal as SwitchValueEventArgs;
            bool rtn;
            if (eventArgs == null)
            {
                // A wrong input type still returns false, but ignoreAction is set so the caller
                // discards it.
                trace.TraceEvent(TraceEventType.Error, 0, "SwitchGenericAssignerFunction {0} passed value of type {1}", Name, linkedRawVal.GetType());
                ignoreAction = true;
                rtn = false;
            }
            else if (eventArgs.SwitchValue == SwitchEventType.on)
            {
                // On acts as a toggle: a current ungrouped value of true gives false, and false
                // gives true. This needs currentUngroupedValue to be a BoolValueEventArgs.
                rtn = !cDv.BoolValue;
            }

            else if (eventArgs.SwitchValue == SwitchEventType.open)
            {
                rtn = true;
            }
            else if (eventArgs.SwitchValue == SwitchEventType.close)
            {
                rtn = false;
            }
            else
            {
                // Any other switch value gives false and is flagged ignored.
                rtn = false;
                ignoreAction = true;
            }
            return new BoolValueEventArgs(rtn);
        }

        public override ValueEventArgs TestDirectory(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs rawValue)
        {
            // Both display and ungrouped values must be BoolValueEventArgs here.
            var cDv = (displayValue as BoolValueEventArgs).BoolValue;
            var vp = (ungroupedValue as BoolValueEventArgs).BoolValue;
            // Display false picks the clear style. Display true with ungrouped false picks the
            // override, unless its status is Off, in which case the set style is used. Both true
            // picks the set style. Example with the defaults: display true and ungrouped false
            // gives Steady, because the default override is Off.
            AssemblyDesigner rtn = !cDv ? ledWhenClear
                : !vp ? (ledOverride.LedStatus != LedStatus.Off ? ledOverride : ledWhenSet)
                : ledWhenSet;
            return new LedValueEventArgs(rtn.LedStatus, rtn.MainColour, rtn.AltColour);
        }

        protected override void RemoveDeployment(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs rawValue)
        {
            // The arguments are cached before the base call, so FormatDialog can later replay the
            // latest values.
            lastDisplayValue = displayValue;
            lastUngroupedValue = ungroupedValue;
            lastRawValue = rawValue;
            base.RemoveDeployment(displayValue, ungroupedValue, rawValue);
        }
    }
}
