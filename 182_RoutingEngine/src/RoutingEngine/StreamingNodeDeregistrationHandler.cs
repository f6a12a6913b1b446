/*
 * When the stream manager raises its deregistering event for a streaming node, drops the routes
 * that the route table reports as visiting that node, and traces the start and end of the work.
 * The constructor subscribes the handler, so the part takes effect as soon as composition creates
 * it as a shared bootstrap component.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export( typeof( IServerBootstrapComponent ) )]
    internal sealed class StreamingNodeDeregistrationHandler : ServerBootstrapComponent
    {
        private readonly IRoutingContext context;

        [ImportingConstructor]
        private StreamingNodeDeregistrationHandler( IRoutingContext context )
        {
            this.context = context;

            // Subscribing here is the only setup the handler needs; no later call is required
            // before deregistrations start being handled.
            context.StreamManager.DeregisteringStreamingNode += new EventHandler<RegistrationEventArgs<HostID>>( OnDeregisteringStreamingNode );
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource Tracer = new PRIRORA.Severity.SeverityTraceSource( "RoutingEngine.AutoAdjustment.StreamingNodeDeregistrationHandler", SourceLevels.Information );

        private void DropRoutesVisitingNode( HostID node )
        {
            var routes = context.Routes.GetRoutesVisitingNode( node );

            // With no routes visiting the node, it returns before resolving the node name, so no
            // Information lines are traced.
            if (routes.Length == 0) return;

            var nodeName = node.ToDecoratedString( context.NetManager );

            ((TraceSource)Tracer).TraceEvent( TraceEventType.Information, 0,
                string.Format( "Starting to automatically drop {0} routes due to streaming node at {1} being unregistered.",
                routes.Length,
                nodeName ) );

            foreach (Route route in routes)
            {
                // Routes are dropped one at a time with a fixed reason string; if a drop throws,
                // the remaining routes stay in place and the finish line is not traced.
                context.RoutingServer.DropRoute( route, "UnmakeRoutesVisitingNode" );
            }
            ((TraceSource)Tracer).TraceEvent( TraceEventType.Information, 0, "Finished dropping routes." );
        }

        private void OnDeregisteringStreamingNode( object sender, RegistrationEventArgs<HostID> e )
        {
            ((TraceSource)Tracer).TraceEvent( TraceEventType.Start, 0, string.Format( "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e ) );
            // The Stop trace sits in finally so it always pairs with the Start trace, even when
            // dropping throws; the exception still propagates to the code raising the event.
            try
            {
                DropRoutesVisitingNode( e.Item );
            }
            finally
            {
                ((TraceSource)Tracer).TraceEvent( TraceEventType.Stop, 0, string.Format( "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e ) );
            }
        }
    }
}
