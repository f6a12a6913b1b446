/*
 * Keeps the latest hibernation time shown for an assigner function and calls the supplied callback
 * whenever the display changes. Prepare stores the validity, Display stores the value, and
 * HibernationTime combines the two.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// Control containing UI widgets for our read or write actions.
    /// </summary>
    internal class HibernationTimeControl : AssignerControl
    {
        private readonly Action displayChanged;
        private PrepareEventArgs prepareArgs;
        private RealValueEventArgs realValue;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("HibernationTimeControl");

        public int? HibernationTime
        {
            get
            {
                int? value = null;
                // Yields null until Prepare has reported valid output and Display has received a
                // RealValueEventArgs.
                if (prepareArgs != null && prepareArgs.OutputValid == OutputValidity.Valid && realValue != null)
                {
                    value = Convert.ToInt32(realValue.RealValue);
                }

                return value;
            }
        }

        public HibernationTimeControl(String functionName, AssignerRegularity regularity, int boardType, int cardType, Action onDisplay)
            : base(functionName, regularity, boardType, cardType)
        {
            displayChanged = onDisplay;
        }

        public override void Display(ValueEventArgs e)
        {
            // Log the unexpected events, but ignore them...
            realValue = e as RealValueEventArgs;
            // Any other type, or null, clears the stored value; only a non-null value of the wrong
            // type is logged.
            if (realValue == null && e != null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Display for {0} received ValueEventArgs of unsupported type {1}.", this, e.GetType());
            }

            // If we don't have a value, we still need to Display/Paint...
            displayChanged();
        }

        public override void Prepare(PrepareEventArgs e)
        {
            prepareArgs = e;
            if (prepareArgs.OutputValid != OutputValidity.Valid)
            {
                // Invalid output goes through Display(null), which clears the value and still
                // calls the callback so the view repaints.
                Display(null);
            }
        }
    }
}
