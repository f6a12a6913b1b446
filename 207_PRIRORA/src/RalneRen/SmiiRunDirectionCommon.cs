/*
 * Defines a read-only LED that starts green in red-only colour mode with three legends, and a
 * control that tracks a hibernation time. The control stores the latest prepare arguments and
 * displayed real value. Display keeps only a RealValueEventArgs, logs other types, and invokes the
 * callback on every call. HibernationTime returns that value as an int only while output is valid.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen {
    internal class HibernationEnabledLed : ReadonlyLedAssignerFunction {
        public HibernationEnabledLed(string name, AssignerRegularity regularity, int row, int column) : base(name, regularity, row, column, LedStatus.Green, null, LedColourType.RedOnly) {
            AddLegends(new string[]{ "Hibr", "HibEnb", "Hibernation Enabled" });
        }
    }

    internal class HibernationTimeControl : AssignerControl {

        private readonly Action valueChanged;

        public HibernationTimeControl(string name, AssignerRegularity regularity, int row, int column, Action onValueChanged) 
            : base(name, regularity, row, column) {
            valueChanged = onValueChanged;
        }
        private static readonly SeverityTraceSource logSource = new SeverityTraceSource("HibernationTimeControl");

        public int? HibernationTime {
            get {
                int? a = null;
                // Null unless Prepare has run with valid output and Display has stored a real
                // value.
                if (prepareArgs != null && prepareArgs.OutputValid == OutputValidity.Valid && currentValue != null) {
                    a = Convert.ToInt32(currentValue.RealValue);
                }
                return a;
            }
        }

        public override void Display(ValueEventArgs e) {
            // A null or other argument type leaves currentValue null, so HibernationTime becomes
            // null.
            currentValue = e as RealValueEventArgs;
            if (currentValue == null && e != null) {
                logSource.TraceEvent(TraceEventType.Error, 0, "Display for {0} received ValueEventArgs of unsupported type {1}.", new object[] { this, e.GetType() });
            }
            valueChanged();
        }

        public override void Prepare(PrepareEventArgs e) {
            prepareArgs = e;
            if (prepareArgs.OutputValid != OutputValidity.Valid) {
                // Display(null) clears the stored value and notifies the callback, skipping the
                // log because the argument is null.
                Display(null);
            }
        }

        private PrepareEventArgs prepareArgs;
        private RealValueEventArgs currentValue;
    }

}
