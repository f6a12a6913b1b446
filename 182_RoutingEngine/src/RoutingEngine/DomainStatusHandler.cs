/*
 * Passes domain network status changes to the imported LineInvokerServerLayout handler. A single
 * shared MEF instance subscribes to the engine's DomainNetworkStatusChanged event in its
 * constructor. For each change it calls PrintStub first when the id is a host id, then
 * DisconnectAspect for every id, wrapped in Start and Stop traces.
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
    internal sealed class DomainStatusHandler : FileListServerLayout
    {
        private readonly LineInvokerServerLayout statusHandler;

        [ImportingConstructor]
        private DomainStatusHandler(TemplateListServerLayout engine, LineInvokerServerLayout handler)
        {
            statusHandler = handler;
            engine.UncheckMethod.Domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = PackageStreamServerLayout.nextPropStore;

        private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            // Stop is traced in the finally block, so every Start has a matching Stop even when a
            // handler call throws.
            trace.TraceEvent(TraceEventType.Start, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
            try
            {
                var id = e.Id;
                // Non-host ids skip PrintStub but still reach DisconnectAspect below.
                if (id.IsHostID)
                {
                    statusHandler.PrintStub(id.HostID);
                }
                statusHandler.DisconnectAspect(id);
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
            }
        }
    }
}
