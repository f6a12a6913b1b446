/*
 * When the stream manager reports a newly registered streaming node, wraps the node's HostID in an
 * Address and passes it to ClosePage on the injected SymbolLoaderConditionSet. The call is
 * bracketed by Start and Stop traces on the shared routing trace source, and the constructor
 * subscribes the handler once, since the part is a shared composition part.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    [Export( typeof( IServerBootstrapComponent ) )]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StreamingNodeRegistrationHandler : ServerBootstrapComponent
    {
        private readonly SymbolLoaderConditionSet nodeHandler;

        [ImportingConstructor]
        private StreamingNodeRegistrationHandler( IRoutingContext context, SymbolLoaderConditionSet nodeHandler )
        {
            this.nodeHandler = nodeHandler;

            // The context is needed only for this subscription, so it is not stored.
            context.StreamManager.RegisteredStreamingNode += new EventHandler<RegistrationEventArgs<HostID>>( OnRegisteredStreamingNode );
        }

        private static readonly SeverityTraceSource Tracer = PRIRORA.RoutingEngine.RoutingTraceSource.Trace;

        private void OnRegisteredStreamingNode( object sender, RegistrationEventArgs<HostID> e )
        {
            ((System.Diagnostics.TraceSource)Tracer).TraceEvent( System.Diagnostics.TraceEventType.Start, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e );
            // finally keeps the Stop trace paired with Start even if ClosePage throws.
            try
            {
                var node = e.Item;
                nodeHandler.ClosePage(new Address( node ));
            }
            finally
            {
                ((System.Diagnostics.TraceSource)Tracer).TraceEvent( System.Diagnostics.TraceEventType.Stop, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e );
            }
        }
    }
}
