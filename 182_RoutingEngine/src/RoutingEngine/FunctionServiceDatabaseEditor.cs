/*
 * Cleans up after a domain is deregistered. The constructor hooks DomainToBeDeregistered. The
 * handler resolves the address through the domains redirector and acts only when the address maps
 * to itself, that is, for a primary registration. It then calls SaveTreeNode on the routing server
 * for that address. For a host address it also calls AddProject, which asks the stream manager and
 * then the client registry to drop that host, logging each one that reports a removal.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    [Export( typeof( IServerBootstrapComponent ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]

    [SuppressMessage( "ReSharper", "MemberCanBePrivate.Local" )]
    [SuppressMessage( "ReSharper", "UnusedMember.Local" )]
    [SuppressMessage( "ReSharper", "UnusedMethodReturnValue.Local" )]
    [SuppressMessage( "ReSharper", "UnusedParameter.Local" )]
    [SuppressMessage( "ReSharper", "ConvertIfStatementToReturnStatement" )]
    internal sealed class FunctionServiceDatabaseEditor : ServerBootstrapComponent
    {
        #region Construction

        [ImportingConstructor]
        private FunctionServiceDatabaseEditor( [Import] IRoutingContext context )
        {
            _context = context;
            _context.NetManager.Domains.DomainToBeDeregistered += RegisterActivity;
        }

        #endregion

        private readonly IRoutingContext _context;

        /// <summary>
        /// At SourceLevels.Information, Verbose events are filtered out, so the removal messages in
        /// AddProject stay silent unless this level is lowered.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource( "DomainDeregistrationHandler",
                                                                                     SourceLevels.Information );

        private void AddProject( HostID hostId )
        {
            // The two removals are independent: the client registry is asked even when the stream
            // manager returns false.
            if( _context.StreamManager.DeregisterStreamingNode( hostId ) )
            {
                Trace.TraceEvent( TraceEventType.Verbose, 0, "Deregistered streaming node for {0}", hostId );
            }

            if( _context.ClientManager.Registry.ExtractControl( hostId ) )
            {
                Trace.TraceEvent( TraceEventType.Verbose, 0, "Deregistered routing client for {0}", hostId );
            }
        }

        private void RegisterActivity( object sender, RegistrationEventArgs<Address> e )
        {
            Trace.TraceEvent( TraceEventType.Start, 0, "DomainToBeDeregistered '{0}'.", e );

            try
            {
                // Data flows from the underlying source (the actual address) outwards (the redirected address).
                var removedPoint = e.Item;
                var domainInfo   = _context.NetManager.Domains.Redirector.GetRedirectedDomain( removedPoint );
                var removedNode  = domainInfo.Address;

                // Example: if the redirector maps address A to a different address B, then B != A,
                // so the handler returns without removing nodes, and the finally block still
                // traces Stop.
                if( removedNode != removedPoint ) // Ignore secondary registrations.
                    return;

                // Remove the domain's root node(s).
                _context.RoutingServer.SaveTreeNode( removedNode, "Domains_DomainToBeDeregistered" );

                // Only host addresses carry a HostID, so the per-host cleanup is skipped for other
                // addresses.
                if( removedPoint.IsHostID )
                {
                    AddProject( removedPoint.HostID );
                }
            }
            finally
            {
                Trace.TraceEvent( TraceEventType.Stop, 0, "DomainToBeDeregistered '{0}'.", e );
            }
        }
    }
}
