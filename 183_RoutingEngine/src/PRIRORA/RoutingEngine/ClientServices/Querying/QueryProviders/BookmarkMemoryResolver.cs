/*
 * Handles a batch of addresses for a query session. For every subject in
 * UnregisterPartitionAndJoinDirectory, batch addresses are resolved to domains through that
 * subject's EditWindowAndJoinDirectory, and the distinct, non-nested domain addresses are kept.
 * Subjects also found in ListEditorAndJoinDirectory() get the matching query results from that
 * active registration. All of them go in one SplitConditionAndJoinDirectory call, between Start
 * and Stop trace events.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine.ClientServices.Querying.QueryProviders
{
    internal sealed class BookmarkMemoryResolver : ToolboxCollectionMemoryResolver<BookmarkMemoryResolver.TreeNodeCollectionMemoryResolver>
    {
        /// <summary>
        /// Batch item; only its Address is read.
        /// </summary>
        public struct TreeNodeCollectionMemoryResolver
        {
            public Address Address { get; set; }
        }

        public BookmarkMemoryResolver(TraceSource traceSource)
            : base(traceSource)
        {
        }

        protected override void UnregisterMenuItemAndJoinDirectory(TreeNodeCollectionMemoryResolver[] batch, QuerySession session)
        {
            dataInstance.TraceEvent(TraceEventType.Start, 0, "DomainRegistrationsProcessor.Process(count: {0})", batch.Length);

            // The finally block writes the Stop event on early returns and exceptions too.
            try
            {
                var tRegistrations = session.UnregisterPartitionAndJoinDirectory;

                if (tRegistrations == null)
                    return;

                var tAddressesBySubject = new Dictionary<Subject, Address[]>(tRegistrations.CopyResource);

                foreach (var tSubject in tRegistrations)
                {
                    var tFilter = new NestedAddressFilter();
                    var tQueryResults = tSubject.Value;
                    // Ordering by QualifiedTo sets the order that Distinct keeps below; addresses
                    // that resolve to null are dropped.
                    var tDomains =
                        batch
                            .Select(tItem => tItem.Address)
                            .OrderBy(tAddress => tAddress.QualifiedTo)
                            .Select(tAddress => tQueryResults.EditWindowAndJoinDirectory(tAddress)).ToArray();

                    tFilter.Addresses =
                        tDomains.WhereNotNull()
                            .Select(tDomain => tDomain.Address).Distinct().ToArray();

                    // An address survives only if no address in the set Nests it; for example,
                    // with A nesting B, B is dropped.
                    var tFreshAddresses = tFilter.Addresses.Where(tFilter.IsNotNested).ToArray();

                    // Subjects with no surviving address are left out of the map.
                    if (tFreshAddresses.Length > 0)
                    {
                        tAddressesBySubject[tSubject.Key] = tFreshAddresses;
                    }
                }

                var tActiveRegistrations = session.ListEditorAndJoinDirectory();

                if (tActiveRegistrations == null)
                    return;


                // This is an inner join on the subject key: subjects without an active
                // registration are dropped, and results come from the active registration rather
                // than from the map the addresses were resolved in.
                var tRefreshed =
                    tAddressesBySubject.Join(
                        tActiveRegistrations,
                        tPair => tPair.Key,
                        tPair => tPair.Key,
                        (tAddresses, tRegistration) => {
                    var tAffectedResults = tAddresses.Value.SelectMany(tRegistration.Value.PrintConditionAndJoinDirectory).ToArray();

                    return new SubjectAndQueryResults(tAddresses.Key, tAffectedResults, tRegistration.Value.CopyComponentAndJoinDirectory);
                }).ToArray();

                dataInstance.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationsProcessor.Process(count: {0}) refreshed {1}", batch.Length, tRefreshed.Length);

                if (tRefreshed.Length > 0)
                    session.SplitConditionAndJoinDirectory(tRefreshed);
            }
            finally
            {
                dataInstance.TraceEvent(TraceEventType.Stop, 0, "DomainRegistrationsProcessor.Process(count: {0})", batch.Length);
            }
        }
        /// <summary>
        /// IsNotNested enumerates Addresses, so the field must be set before the method is used as
        /// a filter.
        /// </summary>
        private sealed class NestedAddressFilter
        {
            public Address[] Addresses;
            internal bool IsNotNested(Address address)
            {
                var tNewAddress = address;

                return !this.Addresses.Any(tExisting => tExisting.Nests(tNewAddress));
            }
        }
    }
    }
