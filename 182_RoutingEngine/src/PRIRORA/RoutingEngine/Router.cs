/*
 * Holds the single shared router that MEF composes around a RoutingServer, and exposes it as an
 * IRoutingContext whose network manager, stream manager and route database all come from
 * process-wide singletons. Construction stores the router in the static Instance property and
 * hands it to the server, so Instance is null until composition has happened. The nested Snapshot
 * type captures the current network snapshot and the application-layer routes for DataContract
 * serialization.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.AutoAdjustment;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class Router : IRoutingContext
    {
        private static readonly SeverityTraceSource MyTrace = new SeverityTraceSource("RoutingEngine.Router", SourceLevels.Information);
        private readonly RoutingServer routingServer;
        private readonly RoutesRefresher routesRefresher;

        /// <summary>
        /// MEF calls this private constructor; with the shared creation policy, the assertion on
        /// Instance expects exactly one construction per process.
        /// </summary>
        [ImportingConstructor]
        private Router(RoutingServer listener)
        {
            PriroraAssert.Assert(Instance == null);
            Instance = this;

            routingServer = listener;

            routesRefresher = new RoutesRefresher();
            // Runs after both fields are assigned, so the server is handed a router that is
            // already fully set up.
            RoutingServer.Router = this;
        }

        public static Router Instance { get; private set; }

        public SeverityTraceSource Trace
        {
            get { return MyTrace; }
        }

        public RouteStreamer RouteStreamer
        {
            get { return Singleton<RouteStreamer>.Instance; }
        }

        public RoutingServer RoutingServer
        {
            get { return routingServer; }
        }

        public RoutesRefresher RoutesRefresher
        {
            get { return routesRefresher; }
        }

        NetManager IRoutingContext.NetManager
        {
            get { return NetManager.Instance; }
        }

        RouteStreamer IRoutingContext.StreamManager
        {
            get { return RouteStreamer; }
        }

        /// <summary>
        /// The router composes no client manager; its clients are in the routing client registry.
        /// </summary>
        ClientManager IRoutingContext.ClientManager
        {
            get { throw new NotSupportedException(); }
        }

        RouteDatabase IRoutingContext.Routes
        {
            get { return RouteDatabase.Instance; }
        }

        /// <summary>
        /// Produces text such as Router [at "hostA"][route count: 12], reading the local name and
        /// the count at the moment of the call.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder()
                .Append("Router [at \"").Append(NetManager.Instance.LocalName).Append("\"]")
                .Append("[route count: ").Append(RouteDatabase.Instance.Count).Append("]")
                .ToString();
        }

        [DataContract]
        public class Snapshot
        {
            /// <summary>
            /// Takes the network snapshot first, then logs the total and local-host route counts
            /// before filtering; the value returned through t is not kept.
            /// </summary>
            internal Snapshot(IProvidesLocalHost localHost)
            {
                ulong t;
                NetSnapshot = NetManager.Instance.Snapshotter.GetCurrentSnapshot(out t);
                MyTrace.TraceEvent(TraceEventType.Information, 0, string.Format("Routing Snapshot: total routes in database: {0}.", RouteDatabase.Instance.Count));
                MyTrace.TraceEvent(TraceEventType.Information, 0, string.Format("Routing Snapshot: local routes in database: {0}.", RouteDatabase.Instance.GetRoutesOfClient(localHost.LocalHost.Address.HostID).Length));
                // Filters by layer alone, across every client, so Routes can hold more entries
                // than the local-host count logged just above.
                var localRoutes = RouteDatabase.Instance.All
                    .Where(r => r.Layer == Layers.Application)
                    .ToArray();
                MyTrace.TraceEvent(TraceEventType.Information, 0, string.Format("Storing all routes at the operator level ({0}).", localRoutes.Length));
                Routes = localRoutes;
            }

            /// <summary>
            /// ToArray never yields null, so a snapshot built by this constructor is invalid only
            /// when the snapshotter returned null.
            /// </summary>
            internal bool IsValid { get { return NetSnapshot != null && Routes != null; } }
            [DataMember]
            public PRIRORA.SolraLor.Snapshot NetSnapshot { get; private set; }

            [DataMember]
            public Route[] Routes { get; private set; }
        }
    }
}
