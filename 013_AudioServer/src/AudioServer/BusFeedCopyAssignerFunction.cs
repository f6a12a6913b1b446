/*
 * Receives bus-feed copy commands from the assigner framework and turns each one into calls on the
 * shared CopyManager. A command names one source path regularity with a set of path indices, plus
 * a source bus and a destination bus. The bus pair is passed unchanged to every call.
 */
using AudioServer;
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.AudioUtils;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    class BusFeedCopyAssignerFunction : AssignerFunction
    {
        public BusFeedCopyAssignerFunction(string valueName, AssignerRegularity paramId, int syncObjLen, int syncTime, CopyManager serverApp) : base(valueName, paramId, syncObjLen, syncTime, DisplayAs.DisplayAsNothing) { m_serverApp = serverApp; }
        #region Private Data
        private readonly CopyManager m_serverApp;
        private static readonly SeverityTraceSource SourceLogger = new SeverityTraceSource("BusFeedCopyAssignerFunction", SourceLevels.Information);
        #endregion

        protected override void Input(ValueEventArgs e)
        {
            // Any other argument type is logged as an error and dropped, so nothing is copied for
            // it.
            BusFeedCopyCmdValueEventArgs val = e as BusFeedCopyCmdValueEventArgs;
            if (val == null)
            {
                SourceLogger.TraceEvent(TraceEventType.Error, 0, "Input received value of unsupported type {0}", e.GetType());
            }
            else
            {
                SourceLogger.TraceEvent(TraceEventType.Information, 0, "BusFeedCopy requested for Regularity {0} from bus {1} {2} onto bus {3} {4}",
                    val.RoutingSourcePathRegularity,
                    val.CopySourceBusRegularity, val.CopySourceBusRegular,
                    val.CopyDestBusRegularity, val.CopyDestBusRegular);

                // Each index gets its own call under the same regularity. For example, indices 3
                // and 5 give two BusFeedCopy calls, and an empty set gives none.
                foreach (Int32 elem in val.RoutingSourcePathRegulars)
                {
                    m_serverApp.BusFeedCopy(val.RoutingSourcePathRegularity, elem, val.CopySourceBusRegularity, val.CopySourceBusRegular, val.CopyDestBusRegularity, val.CopyDestBusRegular);
                }
            }
        }
    }
}
