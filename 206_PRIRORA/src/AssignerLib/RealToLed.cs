/*
 * Turns a real-valued function into an LED indicator. A hidden control is assigned to the real
 * function, and each value it displays is mapped through a sorted threshold table to an LED state.
 * That state is shown by a new LED-only function. The constructor builds both halves and assigns
 * the control, so no further set-up call is needed. LedFunction is the function that surface
 * controls should be assigned to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using PRIRORA.Severity;


namespace PRIRORA.AssignerLib
{
    public class RealToLed
    {
        private readonly RealControl m_realControl;
        private readonly RealLedFunction m_ledFunction;
        /// <summary>
        /// Keys are lower thresholds. Each maps to the LED state shown for values at or above it,
        /// up to the next key.
        /// </summary>
        private readonly SortedDictionary<double, LedValueEventArgs> m_ledStates;
        /// <summary>
        /// Shown when the value is below every key, or when the matching entry's state is null.
        /// </summary>
        private readonly LedValueEventArgs m_initialLedState;



        public RealToLed(FunctionId realFunctionId, string ledFunctionName, string[] ledFunctionLegends, SortedDictionary<double, LedValueEventArgs> ledStates, LedValueEventArgs defaultLedState, AssignerFunctionLocation realFunctionLocation = AssignerFunctionLocation.Local)
        {
            Assigner assigner = Assigner.TheAssigner;
            m_ledStates = ledStates;
            m_initialLedState = defaultLedState;

            // The control and the LED function reuse the real function's regularity, regular and
            // index; only their names differ.
            string realControlName = ledFunctionName + "RealToLedControl";
            m_realControl = new RealControl(realControlName, realFunctionId.Regularity, realFunctionId.Regular, realFunctionId.Index, this);
            m_ledFunction = new RealLedFunction(ledFunctionName, realFunctionId.Regularity, realFunctionId.Regular, realFunctionId.Index, ledFunctionLegends, this);

            assigner.AssignById(m_realControl, realFunctionId, realFunctionLocation);
        }


        public RealToLed(string realFunctionName, AssignerRegularity realFunctionRegularity, int realFunctionRegular, int realFunctionIndex, string ledFunctionName, string[] ledFunctionLegends, SortedDictionary<double, LedValueEventArgs> ledStates, LedValueEventArgs defaultLedState, AssignerFunctionLocation realFunctionLocation = AssignerFunctionLocation.Local)
            : this(new FunctionId(realFunctionName, realFunctionRegularity, realFunctionRegular, realFunctionIndex), ledFunctionName, ledFunctionLegends, ledStates, defaultLedState, realFunctionLocation)
        { }

        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("RealToLed");

        public AssignerFunction LedFunction
        {
            get
            {
                return m_ledFunction;
            }
        }



        protected void RealValueChanged(double newValue)
        {
            // SortedDictionary enumerates keys in ascending order, so the last key not above
            // newValue is the highest threshold reached. With keys 0→Off and 5→On, 3 gives Off
            // while 5 and 7 give On. For -1 nothing matches, the default pair's Value is null, and
            // m_initialLedState is used.
            var current = m_ledStates
                .LastOrDefault(x => newValue >= x.Key).Value ?? m_initialLedState;

            m_ledFunction.SetLedState(current);
        }



        protected class RealControl : AssignerControl
        {
            private readonly RealToLed _class;



            public RealControl(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, RealToLed adaptor)
                : base(controlName, controlRegularity, controlRegular, controlIndex)
            {
                _class = adaptor;
            }



            public override void Display(ValueEventArgs e)
            {
                RealValueEventArgs rveArgs = e as RealValueEventArgs;
                if (rveArgs == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "RealToLed.Control Display() called but ValueEventArgs ({0}) isn't RealValueEventArgs", e.GetType());
                    return;
                }
                // Each value that the real function displays updates the LED straight away.
                _class.RealValueChanged(rveArgs.RealValue);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Validity from the real function is handed to the LED function through
                // HelperFunctions.PassOnPrepareData rather than used here.
                HelperFunctions.PassOnPrepareData(e, _class.m_ledFunction);
            }

            /// <summary>
            /// Sends a new real value out through this control, the opposite direction to Display.
            /// </summary>
            public void SetRealValue(double newValue)
            {
                Send(new RealValueEventArgs(newValue));
            }
        }

        protected class RealLedFunction : AssignerFunction
        {
            public const int ShortLegendLength = 4;
            private readonly RealToLed _class;


            public RealLedFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, string[] legends, RealToLed adaptor)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.LED, null, InputValidity.Invalid, OutputValidity.Valid, DisplayUnits.None, LedColourType.Grey)
            {
                _class = adaptor;

                AddLegends(legends);
            }



            /// <summary>
            /// Left empty, so presses on the LED function never change the real value.
            /// </summary>
            protected override internal void Input(ValueEventArgs e)
            { }

            public void SetLedState(LedValueEventArgs newLedState)
            {
                SendToDisplays(newLedState);
            }
        }
    }
}
