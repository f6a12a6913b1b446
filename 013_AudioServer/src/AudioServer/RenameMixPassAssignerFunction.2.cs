/*
 * Assigner function that forwards a mix pass rename to a callback supplied at construction. Input
 * accepts only MixPassIdAndNameValueEventArgs that carry a UID, and passes that UID and the name
 * to the callback. A missing UID or any other argument type is logged as an error, and nothing
 * else happens.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace AudioServer
{
    internal class RenameMixPassAssignerFunction : DisableableAssignerFunction
    {
        private static readonly SeverityTraceSource log = new SeverityTraceSource("RenameMixPassAssignerFunction");
        private readonly Action<int, string> renameMixPass;

        /// <summary>
        /// The base is set up with string input validity and no output validity, and the legends
        /// are added before the callback is stored.
        /// </summary>
        public RenameMixPassAssignerFunction(string name, AssignerRegularity regularity, int id, int index, string[] legends, Action<int, string> renameMixPass)
            : base(name, regularity, id, index, DisplayAs.Hex, null, InputValidity.String, OutputValidity.None, DisplayUnits.None, LedColourType.Off)
        {
            AddLegends(legends);
            this.renameMixPass = renameMixPass;
        }
        protected override void Input(ValueEventArgs e)
        {
            if (e is MixPassIdAndNameValueEventArgs pair)
            {
                if (pair.MixPassUid.HasValue)
                {
                    // The name is passed on as received; only the UID is checked.
                    renameMixPass(pair.MixPassUid.Value, pair.MixPassName);
                }
                else
                {
                    log.TraceEvent(TraceEventType.Error, 0, "Input() received value containing null MixPass UID.");
                }
            }
            else
            {
                // The argument's runtime type is written to the log so the unsupported case can be
                // identified.
                log.TraceEvent(TraceEventType.Error, 0, "Input() received value of unsupported type {0}.", e.GetType());
            }
        }
    }
}
