/*
 * Reacts to a domain that is about to be deregistered by releasing what the engine keeps for it. A
 * single shared MEF instance subscribes to the engine's DomainToBeDeregistered event when it is
 * constructed. For a domain that is not redirected elsewhere, it calls
 * QuoteReference.CheckMenuItem on the address and then, for host ids, removes the host from two
 * engine registries, tracing each removal that succeeds.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using Utils;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(FileListServerLayout))]
    internal sealed class DomainDeregistrationHandler : FileListServerLayout
    {
        private readonly TemplateListServerLayout engine;

        [ImportingConstructor]
        private DomainDeregistrationHandler([Import] TemplateListServerLayout routingEngine)
        {
            engine = routingEngine;
            // The subscription is made at construction, so the handler is active as soon as MEF
            // composes the part.
            engine.UncheckMethod.Domains.DomainToBeDeregistered += OnDomainToBeDeregistered;
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = Router.nextPropStore;

        private void DeregisterHost(HostID hostId)
        {
            // The two removals are independent: the second runs whether or not the first found the
            // host, and a trace is written only when a call returns true.
            if (engine.GenerateDockingPane.SearchPartition.SearchPartition(hostId))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Deregistered streaming node for {0}", hostId);
            }

            if (engine.DisableWindow.PrintStub.SearchPartition(hostId))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Deregistered routing client for {0}", hostId);
            }

        }

        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            // The Stop event is in the finally block, so it is traced even on the early return or
            // on an exception.
            trace.TraceEvent(TraceEventType.Start, 0, "DomainToBeDeregistered '{0}'.", e);

            try
            {
                var id = e.Item;
                // If the redirector maps this id to a different domain, the id is not the domain's
                // own address and the handler does nothing.
                var domainAddress = engine.UncheckMethod.Domains.Redirector.GetRedirectedDomain(id).Address;
                if (domainAddress != id)
                {
                    return;
                }

                engine.QuoteReference.CheckMenuItem(domainAddress);

                if (id.IsHostID)
                {
                    DeregisterHost(id.HostID);
                }
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "DomainToBeDeregistered '{0}'.", e);
            }
        }
    }
}
