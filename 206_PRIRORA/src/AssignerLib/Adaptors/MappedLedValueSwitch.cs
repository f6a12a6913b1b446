/*
 * Wraps an existing assigner function in a new function whose LED displays are translated through
 * a status-keyed mapping. The constructor builds a control assigned to the original function by
 * id, and a new function registered under the mapped name, both with the original regularity,
 * regular and index. Display values reaching the control go through ControlDispayValueChanged,
 * which swaps in the mapped args for a known LedStatus before sending to the new function's
 * displays. Input on the new function goes back out through the control, and the control's prepare
 * data is handed on to the new function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    public class MappedLedValueSwitch
    {
        private static readonly SeverityTraceSource TheTrace = new SeverityTraceSource("MappedLedValueSwitch");
        /// <summary>
        /// Legend given to the new function when the caller supplies none; in that case passLegends
        /// is true and is handed to HelperFunctions.PassOnPrepareData on each Prepare.
        /// </summary>
        private static readonly string[] NoLegend = {"----"};

        private readonly object currentPropStore = new object ();
        private readonly MappedLedValueSwitchControl theControl;
        private readonly MappedLedValueSwitchFunction theFunction;
        private readonly bool passLegends;
        /// <summary>
        /// Holds the caller's dictionary by reference, so later changes to it alter the mapping;
        /// statuses without an entry pass through unchanged.
        /// </summary>
        private readonly Dictionary<LedStatus, LedValueEventArgs> forwardDict;

        public MappedLedValueSwitch(
            string originalFunctionName,
            AssignerRegularity originalFunctionRegularity,
            int originalFunctionRegular,
            int originalFunctionIndex,
            string mappedLedSwitchFunctionName,
            Dictionary<LedStatus, LedValueEventArgs> mappingDictionary,
            string[] mappedLedSwitchFunctionLegends = null,
            AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.OnThisDevice
            )
            :
            this(new FunctionId(originalFunctionName,originalFunctionRegularity,originalFunctionRegular,originalFunctionIndex), 
            mappedLedSwitchFunctionName, mappingDictionary, mappedLedSwitchFunctionLegends, originalFunctionLocation)
        {
        }

        public MappedLedValueSwitch(
            FunctionId originalFunctionId,
            string mappedLedSwitchFunctionName, 
            Dictionary<LedStatus, LedValueEventArgs> mappingDictionary, 
            string[] mappedLedSwitchFunctionLegends = null, 
            AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.OnThisDevice
            )
        {
            var assigner = Assigner.TheAssigner;
            this.forwardDict = mappingDictionary;
            // True exactly when no legends were given, so the new function's own legends are the
            // NoLegend entry.
            this.passLegends = mappedLedSwitchFunctionLegends == null;

            var legends = mappedLedSwitchFunctionLegends ?? NoLegend;
            // Example: a mapped name of "Mute" gives a control named
            // "MuteMappedLedValueSwitchControl".
            var controlName = mappedLedSwitchFunctionName + "MappedLedValueSwitchControl";

            theControl = new MappedLedValueSwitchControl(controlName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this);
            theFunction = new MappedLedValueSwitchFunction(mappedLedSwitchFunctionName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index, this, legends);

            // Both the control and the function exist before this call, so if the assigner calls
            // Display or Prepare on the control during assignment, theFunction is already set.
            assigner.AssignById(theControl, originalFunctionId, originalFunctionLocation);
        }

        public bool PassLegendsThrough { get { return this.passLegends; } }

        public AssignerFunction MappedLedAssignerFunction { get { return theFunction; } }

        /// <summary>
        /// A hit in forwardDict replaces the whole event args with the mapped one, and a miss
        /// forwards the original args, so each display update reaches the new function's displays
        /// once.
        /// </summary>
        protected void ControlDispayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            LedValueEventArgs networkValueEventArgs;
            if (forwardDict.TryGetValue(ledValueEventArgs.LedStatus, out networkValueEventArgs))
            {
                this.theFunction.SendToDisplays(networkValueEventArgs);
            }
            else
            {
                this.theFunction.SendToDisplays(ledValueEventArgs);
            }
        }

        protected class MappedLedValueSwitchControl : AssignerControl
        {
            private readonly MappedLedValueSwitch adaptor;

            public MappedLedValueSwitchControl(
                string name, 
                AssignerRegularity regularity, 
                int regular, 
                int index, 
                MappedLedValueSwitch adaptor)
                : base(name, regularity, regular, index)
            {
                this.adaptor = adaptor;
            }

            public override void Display(ValueEventArgs e)
            {
                var eventArgs = e as LedValueEventArgs;
                if (eventArgs == null)
                {
                    // Values that are not LED values are logged as errors and dropped, so nothing
                    // reaches the new function's displays for them.
                    TheTrace.TraceEvent(TraceEventType.Error, 0, "MappedLedValueSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                this.adaptor.ControlDispayValueChanged(eventArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Passes the original function's prepare data to the new function, with
                // PassLegendsThrough as the flag, which is true only when the constructor got no
                // legends.
                HelperFunctions.PassOnPrepareData(e, this.adaptor.theFunction, this.adaptor.PassLegendsThrough);
            }
        }

        protected class MappedLedValueSwitchFunction : AssignerFunction
        {
            private readonly MappedLedValueSwitch adaptor;
            public const int ShortLegendLength = 4;

            public MappedLedValueSwitchFunction(
                string functionToCreateName,
                AssignerRegularity functionToCreateRegularity,
                int functionToCreateRegular,
                int functionToCreateIndex,
                MappedLedValueSwitch adaptor,
                string[] legends)
                : base(
                functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex)
            {
                this.adaptor = adaptor;

                AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                TheTrace.TraceEvent(TraceEventType.Verbose, 0, "Adaptor sending {0} to underlying function via control", e);
                // Input is sent unchanged through the control assigned to the original function;
                // no reverse mapping of LED values is applied.
                this.adaptor.theControl.Send(e);
            }
        }
    }
}
