/*
 * Extension that reports whether no connection in a sequence is Offline. It traces and returns
 * false at the first Offline connection, and returns true otherwise, including for an empty
 * sequence; any other status counts as online.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    static class SymbolOptionsPaneSite
    {
        public static bool RebuildNode(this IEnumerable<Connection> connections, PRIRORA.Severity.SeverityTraceSource trace)
        {
            foreach (var connection in connections.Where(c => c.NetStatus == PRIRORA.SolraLor.NetworkStatus.Offline))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "AllAreOnline: \"{0}\" is {1}", connection, connection.NetStatus);
                return false;
            }
            return true;
        }
    }
}
