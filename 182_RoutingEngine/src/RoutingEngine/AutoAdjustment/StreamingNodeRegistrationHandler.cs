/*
 * Refreshes routes when a streaming node registers. The constructor subscribes to the stream
 * manager's RegisteredStreamingNode event, and each event passes the node's address to the shared
 * RoutesRefresher's ViewPath, bracketed by Start and Stop trace events.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;

namespace PRIRORA.RoutingEngine.AutoAdjustment {
	/// <summary>
	/// Refreshes the routes affected by a newly registered streaming node.
	/// </summary>
	[PartCreationPolicy (CreationPolicy.Shared)]
 	[Export (typeof (IServerBootstrapComponent))]
	sealed class StreamingNodeRegistrationHandler : ServerBootstrapComponent{
		readonly RoutesRefresher routesRefresher;

		[ImportingConstructor]
		StreamingNodeRegistrationHandler (IRoutingContext routingContext, RoutesRefresher routesRefresher)
		{
			this.routesRefresher = routesRefresher;

			routingContext.StreamManager.RegisteredStreamingNode += StreamManager_RegisteredStreamingNode;
		}

		/// <summary>
		/// Uses the engine's common trace source rather than one named for this class.
		/// </summary>
		static readonly SeverityTraceSource trace = RoutingTraceSource.Trace;

		void StreamManager_RegisteredStreamingNode (object sender, RegistrationEventArgs<HostID> e)
		{
			trace.TraceEvent (System.Diagnostics.TraceEventType.Start, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
			try {
				var hostId = e.Item;
				routesRefresher.ViewPath (new Address (hostId));
			} finally {
				trace.TraceEvent (System.Diagnostics.TraceEventType.Stop, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
			}
		}
	}
}
