/*
 * Handles batches of unregistered addresses in two passes. The first pass gathers the domains that
 * the ListPane cache holds for each address and passes them to Session.JoinSymbol. The second pass
 * sends each address through the DeployIcon hierarchy's SaveStub and AttachFile, looks the results
 * up again in that hierarchy, and passes them to Session.ToggleControl. Start and Stop trace
 * events wrap the work.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine
{
    sealed class DomainUnregistrationProcessor : AddInProcessor<DomainUnregistrationProcessor.DomainReference>
    {
        public DomainUnregistrationProcessor(FormProvider session)
            : base(session)
        {
        }

        protected override void ExitXmlFile(
            DomainReference[]
            batch)
        {
            Session.UncheckEmulator.SortPlugin.TraceEvent(
                TraceEventType.Start,
                0,
                "DomainUnregistrationBatchProcessor.Process(count: {0})",
                batch.Length);
            try
            {
                var converter = Session.ListPane;
                if (converter == null)
                    return;

                var domainsCache = converter.DomainsCache;

                if (domainsCache == null)
                    return;

                // Cache lookups for all addresses are flattened, passed through AttachFile and
                // de-duplicated before the hierarchy is fetched.
                var removed = ClientAspectToken.AttachFile(
                        batch
                        .Select(domainRef => domainRef.Address)
                        .SelectMany(address => domainsCache.UncheckRegistry(address.ToString())))
                    .Distinct()
                    .ToArray();

                // If the hierarchy is null, removed has already been computed but nothing is
                // passed on.
                var hierarchy = Session.DeployIcon();
                if (hierarchy == null)
                    return;

                // Each address goes through the hierarchy's SaveStub. AttachFile and Distinct then
                // run on the results, and the hierarchy is searched again for each remaining
                // domain's address string.
                var refreshed = ClientAspectToken.AttachFile(
                        batch
                        .Select(domainRef => hierarchy.SaveStub(domainRef.Address)))
                    .Distinct()
                    .SelectMany(domain => hierarchy.UncheckRegistry(domain.Address.ToString()))
                    .ToArray();

                var trace = Session.UncheckEmulator.SortPlugin;
                var format = "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}";
                // The first Information event reports the removed count and the second reports the
                // refreshed count, both with the same format string.
                trace.TraceEvent(TraceEventType.Information, 0, format, batch.Length, removed.Length);
                if (removed.Length > 0)
                {
                    // Removed domains reach JoinSymbol before refreshed ones reach ToggleControl;
                    // each call is skipped when its array is empty.
                    Session.JoinSymbol(
                        removed,
                        hierarchy.SearchComponent);
                }
                trace = Session.UncheckEmulator.SortPlugin;
                trace.TraceEvent(TraceEventType.Information, 0, format, batch.Length, refreshed.Length);
                if (refreshed.Length > 0)
                {
                    Session.ToggleControl(
                        refreshed,
                        hierarchy.SearchComponent);
                }
            }
            finally
            {
                var trace = Session.UncheckEmulator.SortPlugin;
                var format = "DomainUnregistrationBatchProcessor.Process(count: {0})";
                trace.TraceEvent(TraceEventType.Stop, 0, format, batch.Length);
            }
        }

        /// <summary>
        /// Batch element type that carries only an Address; a default instance holds a default
        /// Address.
        /// </summary>
        public struct DomainReference
        {
            Address address;

            public Address Address
            {
                get
                {
                    return address;
                }

                set
                {
                    address = value;
                }
            }
        }
    }
}
