/*
 * Cleans up routing state when a domain is about to be deregistered. The constructor subscribes to
 * the deregistration event. The handler acts only when the redirector maps the address to itself.
 * It then disables the address's group in the routing server. For a host address it also removes
 * the host's streaming node and its server entry in the client registry.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.Options;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class DomainDeregistrationHandler : ServerBootstrapComponent
    {
        /// <summary>
        /// Uses its own trace source at Information level rather than the shared routing trace
        /// source.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DomainDeregistrationHandler", SourceLevels.Information);

        private readonly IRoutingContext _context;

        [ImportingConstructor]
        DomainDeregistrationHandler([Import] IRoutingContext context)
        {
            _context = context;

            _context.NetManager.Domains.DomainToBeDeregistered +=
                OnDomainToBeDeregistered;
        }

        void DeregisterHostServices(HostID hid)
        {
            // Each removal returns a boolean, and a trace line is written only when it returns
            // true.
            if (_context.StreamManager.DeregisterStreamingNode(hid))
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Deregistered streaming node for {0}", hid);

            if (_context.ClientManager.Registry.ClearServer(hid))
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Deregistered routing client for {0}", hid);
        }

        void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "DomainToBeDeregistered '{0}'.", e);
            try
            {
                var address = e.Item;
                var redirect = _context.NetManager.Domains.Redirector.GetRedirectedDomain(address);
                // An address redirected to another domain is left alone, so neither the group nor
                // the host services are touched.
                if (redirect.Address != address)
                    return;

                // The group is disabled before any host cleanup, and the string passed identifies
                // this event as the cause.
                _context.RoutingServer.DisableGroup(redirect.Address, "Domains_DomainToBeDeregistered");

                if (address.IsHostID)
                {
                    DeregisterHostServices(address.HostID);
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "DomainToBeDeregistered '{0}'.", e);
            }
        }
    }
}
