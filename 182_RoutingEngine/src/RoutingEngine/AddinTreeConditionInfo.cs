/*
 * Responds to a domain about to be deregistered from the network manager. If the redirector maps
 * the domain to a different address, nothing happens. Otherwise the domain goes to the routing
 * server's NavigateCondition, and for a host address the host's streaming node is deregistered and
 * its routing client disconnected. One shared instance subscribes in its constructor, so the
 * handler runs from composition onward.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib.Composition;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddinTreeConditionInfo : IServerBootstrapComponent
    {
        private readonly PRIRORA.RoutingEngine.IRoutingContext routingContext;

        [ImportingConstructor]
        private AddinTreeConditionInfo([Import] PRIRORA.RoutingEngine.IRoutingContext context)
        {
            routingContext = context;
            routingContext.NetManager.Domains.DomainToBeDeregistered += Domains_DomainToBeDeregistered;
        }

        private static readonly SeverityTraceSource Tracer = PRIRORA.RoutingEngine.Router.Trace;

        private void DeregisterHost(PRIRORA.SolraLor.HostID hostId)
        {
            // Each step is traced only when it reports success, so a host with no streaming node
            // or no client leaves no trace line. The second step runs whatever the first returned.
            if (routingContext.StreamManager.DeregisterStreamingNode(hostId))
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "Deregistered streaming node for {0}", hostId);
            }
            if (routingContext.ClientManager.Registry.DisconnectNetwork(hostId))
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "Deregistered routing client for {0}", hostId);
            }
        }

        private void Domains_DomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            Tracer.TraceEvent(TraceEventType.Start, 0, "DomainToBeDeregistered '{0}'.", e);
            try
            {
                Address address = e.Item;
                // When the redirect yields a different address the handler returns without acting.
                // Only a domain that redirects to itself goes on to NavigateCondition and host
                // teardown.
                Address redirected = routingContext.NetManager.Domains.Redirector.GetRedirectedDomain(address).Address;
                if (redirected != address)
                {
                    return;
                }
                routingContext.RoutingServer.NavigateCondition(redirected, "Domains_DomainToBeDeregistered");
                // Only host addresses map to a streaming node and a routing client, so other
                // domains stop after NavigateCondition.
                if (address.IsHostID)
                {
                    DeregisterHost(address.HostID);
                }
            }
            finally
            {
                // Runs in finally so the Stop trace pairs with the Start trace, even after the
                // early return or an exception.
                Tracer.TraceEvent(TraceEventType.Stop, 0, "DomainToBeDeregistered '{0}'.", e);
            }
        }
    }
}
