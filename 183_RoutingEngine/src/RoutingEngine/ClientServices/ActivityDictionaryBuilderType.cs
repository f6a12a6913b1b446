/*
 * Works out which cached routing query results must be refreshed after a batch of address
 * registrations. The base class supplies a query session and the registrations. From the session's
 * current results the method picks, per subject, the registered addresses that resolve to a
 * domain, keeping only those no other picked address nests. It then reads a second results set
 * from the session and joins the two by subject, pulling the query results stored under each kept
 * address. Any non-empty set is handed back to the session in one call, with Start, Information
 * and Stop trace events around the work.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Batch processor over registrations; each item is a StoreCollectionBuilderType carrying one
    /// address.
    /// </summary>
    internal sealed class ActivityDictionaryBuilderType : ReferenceConverterBuilderType<ActivityDictionaryBuilderType.StoreCollectionBuilderType>
    {
        public struct StoreCollectionBuilderType
        {
            private Address address;

            public Address Address
            {
                get => address;
                set => address = value;
            }
        }

        /// <summary>
        /// Filter over one subject's candidate addresses; addresses must be assigned before
        /// IsNotNested runs, since Any on a null array throws.
        /// </summary>
        private sealed class UncoveredAddressFilter
        {
            public Address[] addresses;

            public UncoveredAddressFilter()
            {
            }

            /// <summary>
            /// True when no member of addresses Nests the given one. The set includes the address
            /// itself, so its own Nests result counts too.
            /// </summary>
            public bool IsNotNested(Address address)
            {
                NestingCheck nestingCheck = new NestingCheck();
                nestingCheck.owner = this;
                nestingCheck.address = address;
                return !this.addresses.Any(nestingCheck.Nests);
            }

            /// <summary>
            /// Holds the address under test so Nests can be passed to Any as a predicate.
            /// </summary>
            private sealed class NestingCheck
            {
                public UncoveredAddressFilter owner;

                public Address address;

                public NestingCheck()
                {
                }

                public bool Nests(Address other)
                {
                    return other.Nests(address);
                }
            }
        }

        public ActivityDictionaryBuilderType(TraceSource traceSource) : base(traceSource)
        {
        }

        /// <summary>
        /// Reads two results sets from the session in a fixed order: the first chooses addresses,
        /// the second supplies the results to refresh.
        /// </summary>
        protected override void FormatConnectionAndClearCommand(StoreCollectionBuilderType[] registrations, QuerySession session)
        {
            urlHandle.TraceEvent(TraceEventType.Start, 0, "DomainRegistrationsProcessor.Process(count: {0})", registrations.Length);
            try
            {
                // A null snapshot ends the call early; the finally block still writes the Stop
                // event.
                AspectLayoutBuilderType currentResults = session.HideActivityAndClearCommand;
                if (currentResults == null)
                {
                    return;
                }
                Dictionary<Subject, Address[]> dictionary = new Dictionary<Subject, Address[]>(currentResults.DetachMethod);
                foreach (KeyValuePair<Subject, BitmapListBuilderType> entry in currentResults)
                {
                    UncoveredAddressFilter filter = new UncoveredAddressFilter();
                    BitmapListBuilderType value = entry.Value;
                    // Each registration address, sorted by QualifiedTo, is looked up in this
                    // subject's results. The lookup may give null for addresses it does not know.
                    Domain[] array = registrations.Select(GetRegistrationAddress).OrderBy(GetQualifiedTo).Select(value.FormatIconAndClearCommand).ToArray<Domain>();
                    // Nulls are dropped and duplicate addresses removed. Distinct keeps first-seen
                    // order, so the QualifiedTo order carries through.
                    filter.addresses = array.WhereNotNull<Domain>().Select(GetDomainAddress).Distinct<Address>().ToArray<Address>();
                    // Example: with A and B where A.Nests(B), B is dropped; A stays only if no
                    // member, A itself included, Nests it.
                    Address[] array2 = filter.addresses.Where(filter.IsNotNested).ToArray<Address>();
                    // Subjects left with no addresses get no entry and take no further part.
                    if (array2.Length > 0)
                    {
                        dictionary[entry.Key] = array2;
                    }
                }
                // Second results set, fetched only after the first pass is done; null ends the
                // call.
                AspectLayoutBuilderType aspectLayoutBuilderType = session.DisableTextFileAndClearCommand();
                if (aspectLayoutBuilderType == null)
                {
                    return;
                }
                // Inner join on subject: a subject missing from either side yields nothing.
                SubjectAndQueryResults[] array3 = (from addressEntry in dictionary
                                                   join resultEntry in aspectLayoutBuilderType on GetSubjectOfAddresses(addressEntry) equals GetSubjectOfResults(resultEntry)
                                                   select CreateSubjectResults(addressEntry, resultEntry)).ToArray<SubjectAndQueryResults>();
                urlHandle.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationsProcessor.Process(count: {0}) refreshed {1}", new object[]
                {
                    registrations.Length,
                    array3.Length
                });
                // The session is only called when at least one subject has results to refresh.
                if (array3.Length > 0)
                {
                    session.ToggleNodeAndClearCommand(array3);
                }
            }
            finally
            {
                urlHandle.TraceEvent(TraceEventType.Stop, 0, "DomainRegistrationsProcessor.Process(count: {0})", new object[]
                {
                    registrations.Length
                });
            }
        }

        private static Address GetRegistrationAddress(StoreCollectionBuilderType registration)
        {
            return registration.Address;
        }

        private static DomainField GetQualifiedTo(Address address)
        {
            return address.QualifiedTo;
        }

        private static Address GetDomainAddress(Domain domain)
        {
            return domain.Address;
        }

        private static Subject GetSubjectOfAddresses(KeyValuePair<Subject, Address[]> addressEntry)
        {
            return addressEntry.Key;
        }

        private static Subject GetSubjectOfResults(KeyValuePair<Subject, BitmapListBuilderType> resultEntry)
        {
            return resultEntry.Key;
        }

        /// <summary>
        /// For each kept address, fetches the stored query results from the second set's entry and
        /// flattens them into one array, passing along that entry's FormatServerAndClearCommand
        /// value.
        /// </summary>
        private static SubjectAndQueryResults CreateSubjectResults(KeyValuePair<Subject, Address[]> addressEntry, KeyValuePair<Subject, BitmapListBuilderType> resultEntry)
        {
            Subject key = addressEntry.Key;
            BitmapListBuilderType value = resultEntry.Value;
            RoutingQueryResult[] affectedResultsOfSubject = addressEntry.Value.SelectMany(value.DetachStreamAndClearCommand).ToArray<RoutingQueryResult>();
            return new SubjectAndQueryResults(key, affectedResultsOfSubject, value.FormatServerAndClearCommand);
        }
    }
}
