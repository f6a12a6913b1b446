/*
 * Extension helpers over route connections: they collect the distinct hosts at both ends of a set
 * of connection IDs, check that each host maps to a non-null entry in the router activity, and
 * check that no connection is offline.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine {
    static class FileInfoRegistryTree {
        /// <summary>
        /// Example: IDs (h1→h2) and (h2→h3) flatten to h1, h2, h2, h3, and Distinct leaves h1, h2,
        /// h3.
        /// </summary>
        public static IEnumerable<HostID> UnregisterEditor(this IEnumerable<ConnectionID> connectionIDs) {
            return connectionIDs
                .SelectMany(
                    _ =>
                    new[] {
                        _.A,
                        _.B
                    })
                .Select(_ => _.HostID)
                .Distinct();
        }

        /// <summary>
        /// An empty set of IDs yields no hosts, and All over an empty sequence is true.
        /// </summary>
        public static bool InsertPane(this IEnumerable<ConnectionID> connectionIDs, TeltanexFactoryRegistryTree activity) {
            return connectionIDs
                .UnregisterEditor()
                .Select(activity.SplitStore.JoinAspect.InsertPane)
                .All(_ => _ != null);
        }

        public static bool LoadControl(this IEnumerable<Connection> connections, SeverityTraceSource trace) {
            // Only the first offline connection is traced before returning false; an empty
            // sequence returns true.
            foreach (var connection in connections.Where(_ => _.NetStatus == NetworkStatus.Offline)) {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "AllAreOnline: \"{0}\" is {1}", connection, connection.NetStatus);

                return false;
            }
            return true;
        }
    }
}
