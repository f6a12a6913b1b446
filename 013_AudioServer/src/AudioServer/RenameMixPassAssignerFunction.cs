/*
 * Accepts a mix pass uid and a new name and calls the rename delegate with them. Input of any
 * other type, or with no uid, is logged as an error and dropped, so the delegate only ever gets a
 * real uid. Its default value is null.
 */
using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class RenameMixPassAssignerFunction : DisableableAssignerFunction
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("RenameMixPassAssignerFunction");

        private readonly Action<int, string> renameAction;

        public RenameMixPassAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
                                       string[] legends, Action<int, string> renameAction)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsMixPassUidAndName,
                    null, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            AddLegends(legends);
            this.renameAction = renameAction;
        }

        protected override void Input(ValueEventArgs e)
        {
            // The as-then-is pattern matches only a non-null MixPassIdAndNameValueEventArgs;
            // anything else goes to the unsupported-type trace.
            if (e as MixPassIdAndNameValueEventArgs is MixPassIdAndNameValueEventArgs value)
            {
                // Only the uid is checked; the name goes to renameAction as it is, even if it is
                // null or empty.
                if (value.MixPassUid.HasValue)
                {
                    renameAction(value.MixPassUid.Value, value.MixPassName);
                    // These returns keep each input to a single outcome: a call to renameAction or
                    // one error trace.
                    return;
                }
                Trace.TraceEvent(TraceEventType.Error, 0, "Input() received value containing null MixPass UID.");
                return;
            }
            Trace.TraceEvent(TraceEventType.Error, 0, "Input() received value of unsupported type {0}.", e.GetType());
        }
    }
}
