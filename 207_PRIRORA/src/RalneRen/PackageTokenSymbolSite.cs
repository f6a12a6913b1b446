/*
 * Keeps the latest prepare state and the latest displayed real value, and invokes the supplied
 * callback on every display. When Prepare reports an output that is not valid, it forces a display
 * of null, which clears the stored value and still invokes the callback. RemoveDialog reads both
 * fields and yields an integer only when the recorded output is valid and a real value is held.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// Control that keeps the latest real value and notifies a callback whenever it is displayed.
    /// </summary>
    class PackageTokenSymbolSite : AssignerControl
    {
        private readonly Action displayCallback;

        private PrepareEventArgs lastPrepare;

        private RealValueEventArgs realValueArgs;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("InputTimeControl");

        public PackageTokenSymbolSite(string name, AssignerRegularity regularity, int regular, int index,
            Action onDisplay) : base(name, regularity, regular, index)
        {
            displayCallback = onDisplay;

        }

        /// <summary>
        /// Return value as an integer, or null if data is not valid.
        /// </summary>
        public int? RemoveDialog
        {
            get
            {
                int? result = null;

                // Both checks are needed: for example, after a valid Prepare but before any
                // Display, realValueArgs is still null and the result stays null.
                if (lastPrepare != null
                    && lastPrepare.OutputValid == OutputValidity.Valid
                    && realValueArgs != null)
                {
      
                    result = Convert.ToInt32(realValueArgs.RealValue);
                }

                return result;
            }
        }

        public override void Display(ValueEventArgs e)
        {
            // Any argument that is not a real value, including null, clears the stored value; only
            // non-null arguments are logged.
            realValueArgs = e as RealValueEventArgs;

            if (realValueArgs == null
                && e != null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "Display for {0} received ValueEventArgs of unsupported type {1}.", this,
                        e.GetType());
            }

            displayCallback();
        }

        public override void Prepare(PrepareEventArgs e)
        {
            lastPrepare = e;

            if (lastPrepare.OutputValid != OutputValidity.Valid)
            {
                // Pass 'null' message .
                Display(null);
            }
        }
    }
}
