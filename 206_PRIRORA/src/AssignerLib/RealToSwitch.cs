/*
 * Lets a switch select one preset value on a real-valued function and light up while that value is
 * current. A hidden control is assigned to the real function. Values it displays are compared with
 * the preset, and the result is shown by a new switch function. Pressing that switch sends the
 * preset back through the same control, carrying the pressing surface's id. Callers assign surface
 * controls to SwitchFunction. The constructor assigns the hidden control itself, so no further
 * set-up call is needed.
 */
using System;
using System.Linq;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib
{
    public class RealToSwitch
    {
        /// <summary>
        /// Default tolerance for deciding that the real value equals the preset, so tiny
        /// floating-point differences still count as a match.
        /// </summary>
        public const double DefaultLedTolerance = 0.0000001;

        private readonly RealControl m_realControl;
        private readonly RealSwitchFunction m_switchFunction;
        /// <summary>
        /// The preset value, both sent on a press and compared against for the LED.
        /// </summary>
        private readonly double m_realValue;
        private readonly double m_ledTolerance;
        private readonly LedValueEventArgs m_onLedValue;
        private readonly LedValueEventArgs m_offLedValue;


        public RealToSwitch(string realFunctionName, AssignerRegularity realFunctionRegularity, int realFunctionRegular, int realFunctionIndex, string switchFunctionName, string[] switchFunctionLegends, double realValue, LedValueEventArgs onLedValue = null, LedValueEventArgs offLedValue = null, AssignerFunctionLocation realFunctionLocation = AssignerFunctionLocation.Local, double ledTolerance = DefaultLedTolerance, LedColourType? switchFunctionBaseColour = null)
            : this(new FunctionId(realFunctionName, realFunctionRegularity, realFunctionRegular, realFunctionIndex), switchFunctionName, switchFunctionLegends, realValue, onLedValue, offLedValue, realFunctionLocation, ledTolerance, switchFunctionBaseColour)
        { }


        public RealToSwitch(FunctionId realFunctionId, string switchFunctionName, string[] switchFunctionLegends, double realValue, LedValueEventArgs onLedValue = null, LedValueEventArgs offLedValue = null, AssignerFunctionLocation realFunctionLocation = AssignerFunctionLocation.Local, double ledTolerance = DefaultLedTolerance, LedColourType? switchFunctionBaseColour = null)
        {
            // Null LED values fall back to the plain On and Off states, and a null base colour
            // falls back to Grey.
            m_onLedValue = onLedValue ?? LedValueEventArgs.On;
            m_offLedValue = offLedValue ?? LedValueEventArgs.Off;
            m_realValue = realValue;
            m_ledTolerance = ledTolerance;
            string realControlName = switchFunctionName + "RealToSwitchControl";
            m_realControl = new RealControl(realControlName, realFunctionId.Regularity, realFunctionId.Regular, realFunctionId.Index, this);
            m_switchFunction = new RealSwitchFunction(switchFunctionName, realFunctionId.Regularity, realFunctionId.Regular, realFunctionId.Index, switchFunctionLegends, this, switchFunctionBaseColour ?? LedColourType.Grey);

            Assigner.TheAssigner.AssignById(m_realControl, realFunctionId, realFunctionLocation);
        }


        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("RealToSwitch");

        /// <summary>
        /// Surface controls are assigned to this function to get both the press action and the LED.
        /// </summary>
        public AssignerFunction SwitchFunction
        {
            get
            {
                return m_switchFunction;
            }
        }

        private void ResolveSymbol(double newValue)
        {
            // The comparison is strict. With a preset of 2.5 and the default tolerance, 2.50000005
            // lights the LED but 2.5000002 does not. A tolerance of zero or less never lights it.
            var alertStatus = Math.Abs(newValue - m_realValue) < m_ledTolerance
                ? m_onLedValue
                : m_offLedValue;
            m_switchFunction.SetLedState(alertStatus);
        }
        
        /// <summary>
        /// Runs when the switch is pressed. The preset sent is the same whatever the real function
        /// currently holds, so repeated presses resend it.
        /// </summary>
        private void FormatVector(short surfaceId)
        {
            // The surface id of the press travels with the value.
            var rveArgs = new RealValueEventArgs(m_realValue, surfaceId);

            m_realControl.Send(rveArgs);
        }

        protected class RealControl : AssignerControl
        {
            private readonly RealToSwitch _class;


            public RealControl(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, RealToSwitch adaptor)
                : base(controlName, controlRegularity, controlRegular, controlIndex)
            {
                _class = adaptor;
            }


            public override void Display(ValueEventArgs e)
            {
                RealValueEventArgs rveArgs = e as RealValueEventArgs;
                if (rveArgs == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "RealToSwitch.Control Display() called but ValueEventArgs ({0}) isn't RealValueEventArgs", e.GetType());
                    return;
                }
                // The LED is recalculated for each value the real function displays.
                _class.ResolveSymbol(rveArgs.RealValue);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Validity from the real function is handed to the switch function through
                // HelperFunctions.PassOnPrepareData.
                HelperFunctions.PassOnPrepareData(e, _class.m_switchFunction);
            }
        }

        protected class RealSwitchFunction : AssignerFunction
        {
            public const int ShortLegendLength = 4;
            private readonly RealToSwitch _class;


            public RealSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, string[] legends, RealToSwitch adaptor, LedColourType baseColour)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.LED, null, InputValidity.Invalid, OutputValidity.Valid, DisplayUnits.None, baseColour)
            {
                _class = adaptor;

                AddLegends(legends);
            }


            protected override internal void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs sveArgs = e as SwitchValueEventArgs;

                if (sveArgs == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "RealToSwitch.Function received invalid input {0}", e);
                    return;
                }

                // Only act on on-press
                if (sveArgs.SwitchValue == SwitchEventType.PersistentOn || sveArgs.SwitchValue == SwitchEventType.PressOn)
                {
                    // Other switch events, including releases, are ignored.
                    _class.FormatVector(sveArgs.SurfaceId);
                }
            }

            public void SetLedState(LedValueEventArgs newLedState)
            {
                SendToDisplays(newLedState);
            }
        }
    }
}
