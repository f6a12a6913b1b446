/*
 * Receives a timeout from an assigned function and hands it to InputMonitor through Output.
 * Prepare records validity and Display stores the real value. Output is non-null only when the
 * last prepare was valid and a real value is held. Every Display call, including the one made on
 * invalidation, runs the reset action.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen
{
    internal class InputTimeControl : AssignerControl
    {
        private readonly Action _resetAction;
        private PrepareEventArgs _inputState;
        private RealValueEventArgs _relativeFromScreenSaverEventArgs;

        public InputTimeControl(string name, AssignerRegularity regularity, int regular, int index, Action resetAction)
            : base(name, regularity, regular, index)
        {
            _resetAction = resetAction;
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("InputTimeControl");

        /// <summary>
        /// Return the time this pages input timer expires in milliseconds
        /// Only available when the input function is in a valid state
        /// </summary>
        public int? Output
        {
            get
            {
                int? retValue = null;

                if (_inputState != null && _inputState.OutputValid == OutputValidity.OutputValid)
                {
                    if (_relativeFromScreenSaverEventArgs != null)
                        retValue = Convert.ToInt32(_relativeFromScreenSaverEventArgs.RealValue);
                }
                return retValue;
            }
        }

        public override void Display(ValueEventArgs e)
        {
            _relativeFromScreenSaverEventArgs = e as RealValueEventArgs;
            if (_relativeFromScreenSaverEventArgs == null && e != null)
                s_trace.TraceEvent(TraceEventType.Error, 0, "Display for {0} received ValueEventArgs of unsupported type {1}.", this, e.GetType());
            _resetAction();
        }

        public override void Prepare(PrepareEventArgs e)
        {
            _inputState = e;
            if (_inputState.OutputValid != OutputValidity.OutputValid)
                Display(null);
        }
    }
}
