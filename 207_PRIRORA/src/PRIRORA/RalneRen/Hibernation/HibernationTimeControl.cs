/*
 * Holds the latest real value pushed to this assigner control and exposes it as a whole-number
 * HibernationTime. Prepare records the validity information, and when output is not valid it
 * clears the held value through Display(null). Display stores any real value that arrives and then
 * invokes the constructor's callback so the owner can re-read the property.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen.Hibernation
{
    internal class HibernationTimeControl : AssignerControl
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("HibernationTimeControl");

        private readonly Action _valueChanged;
        private PrepareEventArgs _prepareArgs;
        private RealValueEventArgs _value;

        public HibernationTimeControl(string name, AssignerRegularity regularity, int command, int commandSetId, Action valueChanged)
            : base(name, regularity, command, commandSetId)
        {
            _valueChanged = valueChanged;
        }

        /// <summary>
        ///  The current hibernation time, or null when no valid value is available.
        /// </summary>
        public int? HibernationTime
        {
            get
            {
                int? result = null;
                if(_prepareArgs != null && _prepareArgs.OutputValid == OutputValidity.OutputValid && _value != null)
                {
                    // Convert.ToInt32 rounds to the nearest integer and sends halves to the even
                    // neighbour, so 2.5 gives 2 and 3.5 gives 4.
                    result = Convert.ToInt32(_value.RealValue);
                }

                return result;
            }
        }

        public override void Display(ValueEventArgs e)
        {
            // A null or non-real argument leaves _value null, so HibernationTime returns null
            // until a real value arrives.
            _value = e as RealValueEventArgs;
            if(_value == null && e != null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Display for {0} received ValueEventArgs of unsupported type {1}.", this, e.GetType());
            }

            _valueChanged();
        }

        public override void Prepare(PrepareEventArgs e)
        {
            _prepareArgs = e;
            if(_prepareArgs.OutputValid != OutputValidity.OutputValid)
            {
                Display(null);
            }
        }
    }
}
