/*
 * Keeps the latest prepare and value arguments pushed into this control and exposes them as an
 * optional integer. Prepare records validity first, and Display records the value and always
 * invokes the supplied callback, so readers re-query DeleteDisk there.
 */
using System;
using System.Diagnostics;
using PRIRORA.Assigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen
{
    internal class ConnectionSerializerMethodTree : AssignerControl
    {
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("HibernationTimeControl");

        private readonly Action valueChanged;
        private PrepareEventArgs prepareArgs;
        private RealValueEventArgs valueArgs;

        public ConnectionSerializerMethodTree(string name, AssignerRegularity regularity, int row, int column, Action onValueChanged)
            : base(name, regularity, row, column)
        {
            valueChanged = onValueChanged;
        }

        /// <summary>
        /// Non-null only when the last Prepare was Valid and the last Display carried a
        /// RealValueEventArgs; otherwise null.
        /// </summary>
        public int? DeleteDisk
        {
            get
            {
                int? iMinutes = null;
                if (prepareArgs != null && prepareArgs.OutputValid == OutputValidity.Valid && valueArgs != null)
                {
                    iMinutes = Convert.ToInt32(valueArgs.RealValue);
                }
                return iMinutes;
            }
        }

        public override void Display(ValueEventArgs e)
        {
            // An argument of another type leaves valueArgs null, so DeleteDisk reads null until a
            // matching Display arrives.
            valueArgs = e as RealValueEventArgs;
            if (valueArgs == null && e != null)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Display for {0} received ValueEventArgs of unsupported type {1}.", this, e.GetType());
            }
            valueChanged();
        }

        public override void Prepare(PrepareEventArgs e)
        {
            prepareArgs = e;
            if (prepareArgs.OutputValid != OutputValidity.Valid)
            {
                // Clearing the stored value here stops a stale reading from outliving invalid
                // output, and still notifies the callback.
                Display(null);
            }
        }
    }
}
