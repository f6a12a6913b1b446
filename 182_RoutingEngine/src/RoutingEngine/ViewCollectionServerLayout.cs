namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.Severity;

    /// <summary>
    /// Methods added to the class library for easier access.
    /// </summary>
    internal static class ViewCollectionServerLayout
    {
        /// <summary>
        /// Gets the collection of hosts consisting of unique host IDs.
        /// </summary>
        /// <param name="connectionIds">
        ///  The input collection.
        /// </param>
        /// <returns>
        ///  Collection of host IDs.
        /// </returns>
        public static IEnumerable<HostID> PrintStub(this IEnumerable<ConnectionID> connectionIds)
        {
            var ids = connectionIds;
            // Each connection yields both of its terminals, so one connection gives two host IDs
            // and a chain of N connections gives 2N before de-duplication.
            var hostIds = ids.SelectMany(GetTerminals).Select(GetHostId);
            // Hosts shared by adjacent connections appear twice, so Distinct leaves each host
            // once; an empty input gives an empty result.
            return hostIds.Distinct();
        }

        /// <summary>
        /// Determine if every host used by the connections is known to the engine.
        /// </summary>
        /// <param name="connectionIds">
        /// The input collection of connection IDs.
        /// </param>
        /// <param name="engine">
        /// The engine that knows the hosts.
        /// </param>
        /// <returns>
        /// TRUE if a device object exists for every host; otherwise FALSE.
        /// </returns>
        public static bool DisconnectAspect(this IEnumerable<ConnectionID> connectionIds, TemplateListServerLayout engine)
        {
            // A null device means the engine does not know that host; the lookup is deferred until
            // All enumerates it.
            var devices = connectionIds.PrintStub().Select<HostID, DeploymentEditorServerLayout>(engine.GenerateDockingPane.SearchPartition.DisconnectAspect);
            // All stops at the first unknown host and returns true for an empty collection.
            return devices.All(IsNotNull);
        }

        /// <summary>
        /// Determine if all connections are online.
        /// </summary>
        /// <param name="connections">
        /// The input collection of connections.
        /// </param>
        /// <param name="traceSource">
        /// Trace source to display detailed trace output.
        /// </param>
        /// <returns>
        /// TRUE if no connection is offline; otherwise FALSE.
        /// </returns>
        public static bool QuoteReference(this IEnumerable<Connection> connections, SeverityTraceSource traceSource)
        {
            // Filtering is lazy, so connections are only checked until the first offline one is
            // found.
            var offline = connections.Where(IsOffline);
            foreach (var connection in offline)
            {
                // Only the first offline connection is traced, because the method returns at once.
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "AllAreOnline: \"{0}\" is {1}",
                    connection,
                    connection.NetStatus);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A method that provides the terminals for a connection id.
        /// </summary>
        /// <param name="connectionId">
        /// The connection id.
        /// </param>
        /// <returns>
        /// The terminals.
        /// </returns>
        private static IEnumerable<Terminal> GetTerminals(ConnectionID connectionId)
        {
            // Terminal A is yielded first and terminal B second.
            yield return connectionId.A;

            yield return connectionId.B;
        }

        /// <summary>
        /// A method that provides the host ID of a terminal.
        /// </summary>
        /// <param name="terminal">
        /// The terminal.
        /// </param>
        /// <returns>
        /// The host ID.
        /// </returns>
        private static HostID GetHostId(Terminal terminal)
        {
            var hostId = terminal.HostID;
            return hostId;
        }

        /// <summary>
        /// A method that checks if a device object is not-null.
        /// </summary>
        /// <param name="device">
        /// The device object.
        /// </param>
        /// <returns>
        /// TRUE if the object is not null; otherwise FALSE.
        /// </returns>
        private static bool IsNotNull(DeploymentEditorServerLayout device)
        {
            var exists = device != null;
            return exists;
        }

        /// <summary>
        /// A method that determines if a connection is down.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        /// <returns>
        /// TRUE if the connection is disconnected; otherwise FALSE.
        /// </returns>
        private static bool IsOffline(Connection connection)
        {
            var offline = connection.NetStatus == NetworkStatus.Offline;
            return offline;
        }
    }
}
