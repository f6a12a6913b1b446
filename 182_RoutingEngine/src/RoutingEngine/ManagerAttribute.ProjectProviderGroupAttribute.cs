/*
 * Reacts to network status changes of domains by passing the affected address to the shared
 * routing server. The constructor subscribes to the domain status event, so the handler is live
 * once MEF (the composition library) creates this single shared instance. Each event calls
 * OrderDialog with the host ID first when the address is a host, then ViewPath with the address.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.Options;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.UtilsLib.Threading;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class DomainNetworkStatusHandler : ServerBootstrapComponent
    {
        private static readonly SeverityTraceSource Trace = RoutingTraceSource.Trace;
        private readonly BookmarkLayoutGroupAttribute _routingServer;

        [ImportingConstructor]
        DomainNetworkStatusHandler(IRoutingContext context, BookmarkLayoutGroupAttribute routingServer)
        {
            _routingServer = routingServer;
            context.NetManager.Domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
        }

        void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
            try
            {
                // The address is read by casting the event args to IdEventArgs<Address>.
                var address = ((IdEventArgs<Address>)e).Id;

                if (address.IsHostID)
                {
                    // For a host address both calls run, with OrderDialog before ViewPath; other
                    // addresses get only ViewPath.
                    _routingServer.OrderDialog(address.HostID);
                }

                _routingServer.ViewPath(address);
            }
            finally
            {
                // Running in finally keeps the Start and Stop trace events paired even when a
                // routing call throws.
                Trace.TraceEvent(TraceEventType.Stop, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
            }
        }
    }
}
