/*
 * Query helpers on connections used to check that routing can go ahead. They collect the distinct
 * hosts at both ends of each connection, check that each host has a streaming node template, and
 * check that every connection is up. The private helpers exist so they can be passed as method
 * groups in the LINQ chains.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.Severity;

    internal static class ConnectionExtensions
    {
        /// <summary>
        /// Each connection contributes its terminals A and B. Distinct removes repeated hosts, so
        /// two connections that share a host yield that host once.
        /// </summary>
        public static IEnumerable<HostID> GetHostIds(this IEnumerable<ConnectionID> connections)
        {
            return connections
                    .SelectMany(GetTerminals)
                    .Select(GetHostId)
                    .Distinct();
        }

        public static Boolean AllHostsHaveStreamingNodes(this IEnumerable<ConnectionID> connections, IRoutingContext context)
        {
            // All stops at the first host whose template lookup yields null. An empty input yields
            // true.
            return connections
                    .GetHostIds()
                    .Select(context.StreamManager.AllocateTemplate.Get)
                    .All(IsNotNull);
        }

        public static Boolean AllAreOnline(this IEnumerable<Connection> connections, SeverityTraceSource logSource)
        {
            // Returns false, after logging, at the first connection whose status is not Up; an empty
            // input yields true.
            foreach (Connection con in connections.Where(c => !IsUp(c)))
            {
                logSource.TraceEvent(TraceEventType.Information, 0, "AllAreOnline: \"{0}\" is {1}", con, con.NetStatus);
                return false;
            }

            return true;
        }

        private static IEnumerable<Terminal> GetTerminals(ConnectionID connection)
        {
            return new[] { connection.A, connection.B };
        }

        private static HostID GetHostId(Terminal terminal)
        {
            return terminal.HostID;
        }

        private static Boolean IsNotNull(StreamingNode streamingNode)
        {
            return streamingNode != null;
        }

        private static Boolean IsUp(Connection connection)
        {
            return connection.NetStatus == NetworkStatus.Up;
        }
    }
}
