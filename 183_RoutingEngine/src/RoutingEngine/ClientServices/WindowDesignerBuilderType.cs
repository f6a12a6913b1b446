/*
 * Works out which cached routing query results are touched by a batch of address unregistrations,
 * in two passes over the query session. The first pass reads the session's current results and
 * collects, per subject, the distinct non-null results stored under each unregistered address. The
 * second pass reads a further results set and resolves each unregistered address to a domain
 * through that subject's entry. It then gathers the results stored under those domains' addresses.
 * Both passes share one UnregistrationContext holding the batch; affected results go to
 * BuildConditionAndClearCommand and refreshed ones to ToggleNodeAndClearCommand.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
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
    internal sealed class WindowDesignerBuilderType : ReferenceConverterBuilderType<WindowDesignerBuilderType.VectorProviderBuilderType>
    {
        public struct VectorProviderBuilderType
        {
            private Address address;

            public Address Address
            {
                get => address;
                set => address = value;
            }
        }

        /// <summary>
        /// Holds the unregistration batch so the per-subject selectors below can reach it.
        /// </summary>
        private sealed class UnregistrationContext
        {
            public VectorProviderBuilderType[] unregistrations;

            /// <summary>
            /// Looks each unregistration address up directly in the entry's results. The merged
            /// sequence is cleaned of nulls and duplicates, and the entry's
            /// FormatServerAndClearCommand value is kept as the third item.
            /// </summary>
            public BitmapTypeBuilderType<Subject, RoutingQueryResult[], ulong> CollectAffectedResults(KeyValuePair<Subject, BitmapListBuilderType> entry)
            {
                Subject key = entry.Key;
                VectorProviderBuilderType[] array = this.unregistrations;
                return new BitmapTypeBuilderType<Subject, RoutingQueryResult[], ulong>(key, array.Select(GetUnregistrationAddress).SelectMany(entry.Value.DetachStreamAndClearCommand).WhereNotNull<RoutingQueryResult>().Distinct<RoutingQueryResult>().ToArray<RoutingQueryResult>(), entry.Value.FormatServerAndClearCommand);
            }

            /// <summary>
            /// Unlike CollectAffectedResults, first maps each unregistration to a Domain through
            /// this entry, dropping nulls and duplicate domains. The results are then read under
            /// each domain's address, and no null or duplicate filter is applied to them.
            /// </summary>
            public AddinTreeBuilderType<Subject, RoutingQueryResult[], ulong> CollectRefreshedResults(KeyValuePair<Subject, BitmapListBuilderType> entry)
            {
                DomainLookup domainLookup = new DomainLookup();
                domainLookup.owner = this;
                domainLookup.entry = entry;
                Subject key = domainLookup.entry.Key;
                return new AddinTreeBuilderType<Subject, RoutingQueryResult[], ulong>(key, this.unregistrations.Select(domainLookup.FindDomain).WhereNotNull<Domain>().Distinct<Domain>().Select(GetDomainAddress).SelectMany(domainLookup.entry.Value.DetachStreamAndClearCommand).ToArray<RoutingQueryResult>(), domainLookup.entry.Value.FormatServerAndClearCommand);
            }

            private static Address GetUnregistrationAddress(VectorProviderBuilderType unregistration)
            {
                return unregistration.Address;
            }

            private static Address GetDomainAddress(Domain domain)
            {
                return domain.Address;
            }

            /// <summary>
            /// Carries the current entry so FindDomain can serve as a Select selector.
            /// </summary>
            private sealed class DomainLookup
            {
                public UnregistrationContext owner;

                public KeyValuePair<Subject, BitmapListBuilderType> entry;

                public DomainLookup()
                {
                }

                public Domain FindDomain(VectorProviderBuilderType unregistration)
                {
                    return entry.Value.FormatIconAndClearCommand(unregistration.Address);
                }
            }
        }

        public WindowDesignerBuilderType(TraceSource traceSource) : base(traceSource)
        {
        }

        /// <summary>
        /// Both passes read the same captured batch; the order is current results first, then the
        /// second set from DisableTextFileAndClearCommand.
        /// </summary>
        protected override void FormatConnectionAndClearCommand(VectorProviderBuilderType[] unregistrations, QuerySession session)
        {
            UnregistrationContext context = new UnregistrationContext();
            context.unregistrations = unregistrations;
            urlHandle.TraceEvent(TraceEventType.Start, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", new object[]
            {
                context.unregistrations.Length
            });
            try
            {
                // A null snapshot ends the call at once; the finally block still writes the Stop
                // event.
                AspectLayoutBuilderType currentResults = session.HideActivityAndClearCommand;
                if (currentResults == null)
                {
                    return;
                }
                // Subjects whose affected array is empty are dropped here.
                BitmapTypeBuilderType<Subject, RoutingQueryResult[], ulong>[] array = currentResults.Select(context.CollectAffectedResults).Where(HasAffectedResults).ToArray<BitmapTypeBuilderType<Subject, RoutingQueryResult[], ulong>>();
                AspectLayoutBuilderType aspectLayoutBuilderType = session.DisableTextFileAndClearCommand();
                // Returning here also means the affected results gathered above are not passed to
                // the session.
                if (aspectLayoutBuilderType == null)
                {
                    return;
                }
                // No emptiness filter here, so every subject in the second set yields an entry,
                // even one with an empty array.
                AddinTreeBuilderType<Subject, RoutingQueryResult[], ulong>[] array2 = aspectLayoutBuilderType.Select(context.CollectRefreshedResults).ToArray<AddinTreeBuilderType<Subject, RoutingQueryResult[], ulong>>();
                urlHandle.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}", new object[]
                {
                    context.unregistrations.Length,
                    array.Length
                });
                // Affected results are handed over before refreshed ones, and only when there is
                // at least one.
                if (array.Length > 0)
                {
                    session.BuildConditionAndClearCommand(array.Select(ToAffectedSubjectResults));
                }
                // This count includes subjects whose refreshed array is empty.
                urlHandle.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}", new object[]
                {
                    context.unregistrations.Length,
                    array2.Length
                });
                // Only called when the second set had at least one subject.
                if (array2.Length > 0)
                {
                    session.ToggleNodeAndClearCommand(array2.Select(ToRefreshedSubjectResults));
                }
            }
            finally
            {
                urlHandle.TraceEvent(TraceEventType.Stop, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", new object[]
                {
                    context.unregistrations.Length
                });
            }
        }

        /// <summary>
        /// Keeps a subject only if at least one query result was collected for it.
        /// </summary>
        private static bool HasAffectedResults(BitmapTypeBuilderType<Subject, RoutingQueryResult[], ulong> results)
        {
            return results.affectedResultsOfSubject.Length > 0;
        }

        /// <summary>
        /// Affected and refreshed wrappers both convert to SubjectAndQueryResults, keeping the
        /// subject and cacheId unchanged.
        /// </summary>
        private static SubjectAndQueryResults ToAffectedSubjectResults(BitmapTypeBuilderType<Subject, RoutingQueryResult[], ulong> results)
        {
            return new SubjectAndQueryResults(results.subject, results.affectedResultsOfSubject, results.cacheId);
        }

        private static SubjectAndQueryResults ToRefreshedSubjectResults(AddinTreeBuilderType<Subject, RoutingQueryResult[], ulong> results)
        {
            return new SubjectAndQueryResults(results.subject, results.refreshedResultsOfSubject, results.cacheId);
        }
    }
}
