/*
 * Reacts to each change in a domain's network status by notifying the injected
 * OptionsSetDatabaseEditor. A host domain first gets DisconnectToolbox for its host ID, and then
 * every domain gets UncheckConnection. The shared instance hooks DomainNetworkStatusChanged in its
 * constructor and keeps the editor for the handler. Start and Stop trace events bracket each
 * handling.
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
    internal sealed class ConfigTypeDatabaseEditor : ServerBootstrapComponent
    {
        #region Construction

        [ImportingConstructor]
        private ConfigTypeDatabaseEditor( IRoutingContext context,
                                          OptionsSetDatabaseEditor  uiActivitySubscriber )
        {
            _uiActivitySubscriber = uiActivitySubscriber;

            context.NetManager.Domains.DomainNetworkStatusChanged += DisposeMenuItem;
        }

        #endregion

        private readonly OptionsSetDatabaseEditor _uiActivitySubscriber;

        /// <summary>
        /// Reuses the shared routing trace source rather than creating its own.
        /// </summary>
        private static readonly SeverityTraceSource Trace = RoutingTraceSource.Trace;

        private void DisposeMenuItem( object sender, NetworkStatusEventArgs<Address> e )
        {
            Trace.TraceEvent( TraceEventType.Start, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e );
            try
            {
                // Send a disconnect/shutdown notification to each extant UI.
                var domain = e.Id;

                // The status carried by e is never inspected, so these calls happen on any status
                // change, not only when a connection is lost.
                if( domain.IsHostID )
                {
                    _uiActivitySubscriber.DisconnectToolbox( domain.HostID );
                }

                _uiActivitySubscriber.UncheckConnection( domain );
            }
            finally
            {
                // Stop is written in finally, so a throw from either editor call still closes the
                // Start/Stop pair before the exception propagates.
                Trace.TraceEvent( TraceEventType.Stop, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e );
            }
        }
    }
}
