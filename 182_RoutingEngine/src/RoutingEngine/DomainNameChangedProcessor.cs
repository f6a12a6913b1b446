/*
 * Applies batches of name-change events to cached routing domains. For each event it sets
 * DisplayName to the new name on the domains the cache returns for the event's address string. The
 * touched domains go to Session.ToggleControl together with the cache's SearchComponent. Start and
 * Stop trace events wrap the work.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine
{
    sealed class DomainNameChangedProcessor : AddInProcessor<NameChangedEventArgs<Address>>
    {
        public DomainNameChangedProcessor(FormProvider session)
            : base(session)
        {
        }

        protected override void ExitXmlFile(
            NameChangedEventArgs<Address>[]
            batch)
        {
            Session.UncheckEmulator.SortPlugin.TraceEvent(
                TraceEventType.Start,
                0,
                "DomainNameChangeBatchProcessor.Process(count: {0})",
                batch.Length);
            try
            {
                var converter = Session.ListPane;
                // Without a converter or cache nothing is renamed, but the finally block still
                // emits the Stop event.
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
                    // ToArray runs the lookup once, so the same domains are renamed and then added
                    // to refreshed.
                    var domains = domainsCache.UncheckRegistry(key).ToArray();

                    if (domains.Length > 0)
                    {
                        foreach (var domain in domains)
                        {
                            domain.DisplayName = change.NewName;
                        }
                    }

                    // Addresses with no cached domains add nothing, so refreshed counts domains,
                    // not events; events matching 2, 0 and 2 domains give 4.
                    refreshed.AddRange(domains);
                }
                var trace = Session.UncheckEmulator.SortPlugin;
                var format = "DomainNameChangeBatchProcessor.Process(count: {0}) refreshed {1}";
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
                var format = "DomainNameChangeBatchProcessor.Process(count: {0})";
                trace.TraceEvent(TraceEventType.Stop, 0, format, batch.Length);
            }
        }
    }
}
