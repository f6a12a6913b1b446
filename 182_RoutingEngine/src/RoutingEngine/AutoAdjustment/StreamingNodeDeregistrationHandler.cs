/*
 * Drops every route that visits a streaming node while that node is being deregistered. The
 * constructor subscribes to the stream manager's DeregisteringStreamingNode event, and the handler
 * passes the node's ID to DropRoutesVisitingNode. That method asks the routing server to drop each
 * route found. Start and Stop trace events bracket the handling.
 */
using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;

namespace PRIRORA.RoutingEngine.AutoAdjustment {
	#region
	/// <summary>
	/// Drops the routes formerly into/out-of/running on the streaming node.
	/// </summary>
	[PartCreationPolicy (CreationPolicy.Shared)]
 	[Export (typeof (IServerBootstrapComponent))]
	sealed class StreamingNodeDeregistrationHandler : ServerBootstrapComponent {
		readonly IRoutingContext routingContext;

		[ImportingConstructor]
		StreamingNodeDeregistrationHandler (IRoutingContext routingContext)
		{
			this.routingContext = routingContext;
			routingContext.StreamManager.DeregisteringStreamingNode += StreamManager_DeregisteringStreamingNode;
		}

		static readonly SeverityTraceSource trace = new SeverityTraceSource ("RoutingEngine.AutoAdjustment.StreamingNodeDeregistrationHandler", SourceLevels.Information);

		/// <summary>
		/// Drops the routes formerly into/out-of/running on the streaming node.
		/// </summary>
		void DropRoutesVisitingNode (HostID nodeId)
		{
			var routes = routingContext.Routes.GetRoutesVisitingNode (nodeId);
			// When no route visits the node, nothing is logged.
			if (0 == routes.Length)
				return;
            
			var streamingNode = nodeId.ToDecoratedString (routingContext.NetManager);
			trace.TraceEvent (TraceEventType.Information, 0, string.Format("Starting to automatically drop {0} routes due to streaming node at {1} being unregistered.", routes.Length, streamingNode));
			foreach (var route in routes)
				routingContext.RoutingServer.DropRoute (route, "UnmakeRoutesVisitingNode");
			trace.TraceEvent (TraceEventType.Information, 0, "Finished dropping routes.");
		}

		void StreamManager_DeregisteringStreamingNode (object sender, RegistrationEventArgs<HostID> e) {
			trace.TraceEvent (TraceEventType.Start, 0, string.Format("StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e));
			try {
				DropRoutesVisitingNode (e.Item);
			} finally {
				trace.TraceEvent (TraceEventType.Stop, 0, string.Format("StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e));
			}
		}
	}
	#endregion
}
