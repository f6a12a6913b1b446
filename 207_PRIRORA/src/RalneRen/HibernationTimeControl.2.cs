/*
 * Keeps the latest real value received by Display and the latest prepare arguments. The
 * hibernation time in minutes is exposed only while the prepare arguments report arbitrary output
 * and a real value is held. The callback runs after every Display call, including the clearing
 * call made by Prepare.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen
{
    internal class HibernationTimeControl : AssignerControl
    {
        private readonly Action valueChanged;

        public HibernationTimeControl(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, Action onValueChanged) :
            base(name, regularity, primaryIndex, secondaryIndex)
        {
            valueChanged = onValueChanged;
        }

        public int? ValidHibernationTimeMinutes
        {
            get
            {
                int? validHibernationTimeMinutes = null;
                // Both conditions must hold, so a value left from before a non-arbitrary prepare
                // still reads as null.
                if (prepareArgs != null && prepareArgs.OutputValid == OutputValidity.ArbitraryOutput && realValue != null)
                {
                    validHibernationTimeMinutes = Convert.ToInt32(realValue.RealValue);
                }
                return validHibernationTimeMinutes;
            }
        }

        private PrepareEventArgs prepareArgs;

        public override void Display(ValueEventArgs e)
        {
            realValue = e as RealValueEventArgs;
            // An argument of another type still clears the held value, is logged, and the callback
            // fires.
            if (realValue == null && e != null)
            {
                Source.TraceEvent(TraceEventType.Error, 0, "Display for {0} received ValueEventArgs of unsupported type {1}.", this, e.GetType());
            }
            valueChanged();
        }

        public override void Prepare(PrepareEventArgs e)
        {
            prepareArgs = e;
            if (prepareArgs.OutputValid != OutputValidity.ArbitraryOutput)
            {
                // Clears the held value and notifies the owner through Display.
                Display(null);
            }
        }

        private RealValueEventArgs realValue;

        private static readonly SeverityTraceSource Source = new SeverityTraceSource("HibernationTimeControl");
    }
}
