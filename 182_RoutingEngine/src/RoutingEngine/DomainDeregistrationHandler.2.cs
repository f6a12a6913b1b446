/*
 * Reacts to a domain that is about to be deregistered. The handler is created once as a shared
 * bootstrap component and subscribes to the domains' DomainToBeDeregistered event in its
 * constructor. Unregister resolves the address through the redirector and acts only when the
 * address is its own root. It then disables the client for that address and, for a host address,
 * calls DeregisterHost. DeregisterHost deregisters the streaming node and calls PublishAssistant,
 * tracing each step only when it reports true.
 */
using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DomainDeregistrationHandler : ServerBootstrapComponent
    {
        private readonly IRoutingContext m_context;

        [ImportingConstructor]
        private DomainDeregistrationHandler([Import] IRoutingContext context)
        {
            m_context = context;
            // Events are handled from construction onwards; nothing in this class removes the
            // subscription.
            m_context.NetManager.Domains.DomainToBeDeregistered += Unregister;
        }


        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DomainDeregistrationHandler", SourceLevels.Information);

        private void DeregisterHost(HostID hostID)
        {
            // The returned flag only decides whether a trace line is written; the PublishAssistant
            // step below runs either way.
            if (m_context.StreamManager.DeregisterStreamingNode(hostID))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Deregistered streaming node for {0}", hostID);
            }

            if(this.m_context.ClientManager.Registry.PublishAssistant(hostID))
            {
                s_trace.TraceEvent(
                    TraceEventType.Verbose,
                    0, 
                    "Deregistered routing client for {0}",
                    hostID);
            }
        }

        private void Unregister(object sender, RegistrationEventArgs<Address> e)
        {
            s_trace.TraceEvent(TraceEventType.Start, 0, "DomainToBeDeregistered '{0}'.", e);
            try
            {
                var address = e.Item;
                
                var rootAddress = this.m_context.NetManager.Domains.Redirector.GetRedirectedDomain(address).Address;
                
                // Redirected addresses are skipped: if address A redirects to root R, an event for
                // A returns here, and only an event for R itself goes on to disable the client.
                if(rootAddress != address)
                {
                    return;
                }
            
                this.m_context.RoutingServer.DisableClient(rootAddress, "Domains_DomainToBeDeregistered");
                
                if (address.IsHostID)
                {
                    DeregisterHost(address.HostID);
                }
            }
            finally
            {
                // The finally block pairs the Stop trace with the Start trace even when the early
                // return is taken or a call throws.
                s_trace.TraceEvent(TraceEventType.Stop, 0, "DomainToBeDeregistered '{0}'.", e);
            }
        }
    }
}
