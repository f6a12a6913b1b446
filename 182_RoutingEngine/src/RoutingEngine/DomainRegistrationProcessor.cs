/*
 * Handles batches of registered addresses. Each address is passed to the ListPane cache's SaveStub
 * and then through ClientAspectToken.AttachFile. The resulting addresses are reduced to the
 * outermost ones. Entries for those addresses are looked up in the hierarchy from
 * Session.DeployIcon and passed to Session.ToggleControl. Start and Stop trace events wrap the
 * work, and Stop is emitted even on early return.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine
{
    sealed class DomainRegistrationProcessor : AddInProcessor<DomainRegistrationProcessor.DomainReference>
    {
        public DomainRegistrationProcessor(FormProvider session)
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
                "DomainRegistrationBatchProcessor.Process(count: {0})",
                batch.Length);
            try
            {
                var converter = Session.ListPane;
                if (converter == null)
                    return;

                var domainsCache = converter.DomainsCache;
                if (domainsCache == null)
                    return;

                // Addresses are sorted by QualifiedTo first, so SaveStub receives them in that
                // order rather than in batch order.
                var domains = batch
                    .Select(domainRef => domainRef.Address)
                    .OrderBy(address => address.QualifiedTo)
                    .Select(domainsCache.SaveStub)
                    .ToArray();

                // Distinct collapses addresses repeated in the batch or produced more than once by
                // AttachFile, using Address equality.
                var addresses = ClientAspectToken.AttachFile(domains)
                    .Select(domain => domain.Address)
                    .Distinct()
                    .ToArray();

                // Drops every address that another address Nests; from A, B and C where A nests B
                // and C, only A is kept. The check scans the whole array for each address, so the
                // cost grows with the square of the count.
                var outermost = addresses
                    .Where(address => !addresses.Any(other => other.Nests(address)))
                    .ToArray();

                // Stubs come from the ListPane cache, but refresh lookups use this separate
                // hierarchy; when it is null the batch ends with no refresh.
                var hierarchy = Session.DeployIcon();
                if (hierarchy == null)
                    return;

                // Each outermost address contributes every entry the hierarchy's UncheckRegistry
                // returns for its string form.
                var refreshed = outermost
                    .SelectMany(address => hierarchy.UncheckRegistry(address.ToString()))
                    .ToArray();

                var trace = Session.UncheckEmulator.SortPlugin;
                var format = "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}";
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
                var format = "DomainRegistrationBatchProcessor.Process(count: {0})";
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
