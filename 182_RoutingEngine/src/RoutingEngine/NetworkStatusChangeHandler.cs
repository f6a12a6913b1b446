/*
 * Forwards domain network status changes to the shared SymbolLoaderConditionSet. The handler
 * subscribes to DomainNetworkStatusChanged in its constructor. Each event first updates route
 * ownership through OrderActivity for a host address, then refreshes local routes through
 * ClosePage for any address.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class NetworkStatusChangeHandler : ServerBootstrapComponent
    {
        private readonly SymbolLoaderConditionSet m_routesRefresher;
        [ImportingConstructor]
        private NetworkStatusChangeHandler(IRoutingContext context, SymbolLoaderConditionSet routesRefresher)
        {
            this.m_routesRefresher = routesRefresher;
            context.NetManager.Domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
        }

        private static readonly SeverityTraceSource s_trace = RoutingTraceSource.Trace;


        private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            s_trace.TraceEvent(TraceEventType.Start, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
            try
            {
                var componentAddress = e.Id;
                // Only a host address carries a HostID for looking up that client's routes; other
                // domain addresses go straight to the refresh.
                if (componentAddress.IsHostID)
                {
                    m_routesRefresher.OrderActivity(componentAddress.HostID);
                }
            
                // Runs for hosts and other domains alike, so a host change both updates ownership
                // and refreshes local routes.
                m_routesRefresher.ClosePage(componentAddress);
            }
            finally
            {
                s_trace.TraceEvent(TraceEventType.Stop, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
            }
        }
    }
}
