/*
 * Applies batches of network status events to cached routing domains. For each event it looks up
 * domains by the address string and sets their IsOnline flag from the event's status. It then
 * passes every matched domain to Session.ToggleControl with the cache's SearchComponent. Start and
 * Stop trace events wrap the work, and Stop is emitted even when a missing converter or cache
 * returns early.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;


namespace PRIRORA.RoutingEngine
{
    sealed class DomainStateChangedProcessor : AddInProcessor<NetworkStatusEventArgs<Address>>
    {
        public DomainStateChangedProcessor(FormProvider session)
            : base(session)
        {
        }

        protected override void ExitXmlFile(
            NetworkStatusEventArgs<Address>[]
            batch)
        {
            Session.UncheckEmulator.SortPlugin.TraceEvent(
                TraceEventType.Start,
                0,
                "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})",
                batch.Length);
            try
            {
                var converter = Session.ListPane;

                // Without a ListPane there is no cache to update, so the batch is dropped.
                if (converter == null)
                    return;

                var domainsCache = converter.DomainsCache;
                if (domainsCache == null)
                    return;

                var refreshed = new List<RoutingDomain>();

                foreach (var change in batch)
                {
                    var address = change.Id;

                    var key = address.ToString();
                    // ToArray runs the lookup once, so the same domains are updated and then
                    // collected.
                    var domains = domainsCache.UncheckRegistry(key).ToArray();

                    if (domains.Length > 0)
                    {
                        // Only NetworkStatus.Online maps to true, and any other status marks the
                        // domains offline; the flag is computed once per event.
                        var isOnline = change.Status == NetworkStatus.Online;

                        foreach (var domain in domains)
                        {
                            domain.IsOnline = isOnline;
                        }
                    }

                    // Later events for the same address overwrite IsOnline, and the domain is
                    // added once per event, so duplicates can appear in refreshed.
                    refreshed.AddRange(domains);
                }
                var trace = Session.UncheckEmulator.SortPlugin;
                var format = "DomainNetworkStatusChangeBatchProcessor.Process(count: {0}) refreshed {1}";
                trace.TraceEvent(TraceEventType.Information, 0, format, batch.Length, refreshed.Count);

                // ToggleControl is skipped when no event matched a cached domain.
                if (refreshed.Count > 0)
                {
                    Session.ToggleControl(
                        refreshed,
                        domainsCache.SearchComponent);
                }
            }
            finally
            {
                var trace = Session.UncheckEmulator.SortPlugin;
                var format = "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})";
                trace.TraceEvent(TraceEventType.Stop, 0, format, batch.Length);
            }
        }
    }
}
