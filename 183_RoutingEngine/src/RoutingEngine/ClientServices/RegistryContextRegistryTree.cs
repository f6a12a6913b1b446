namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;

    using Utils;

    /// <summary>
    ///     <see cref="T:RoutingEngine.ClientServices.PageInfoRegistryTree`1" /> responsible for processing
    ///     domain unregistration notification batches and updating cacheable query results in the cache.
    /// </summary>
    internal sealed class RegistryContextRegistryTree : PageInfoRegistryTree<RegistryContextRegistryTree.PartitionTokenRegistryTree>
    {
        /// <summary>
        /// Creates new instance of domain notification batch processor.
        /// </summary>
        public RegistryContextRegistryTree(TraceSource traceSource)
            : base(traceSource)
        {
        }

        /// <summary>
        /// Processes a batch of domain unregistrations and refreshes affected results.
        /// </summary>
        /// <param name="updates">
        /// Tokens of the unregistered domains.
        /// </param>
        /// <param name="session">
        /// Query cache session.
        /// </param>
        protected override void FormatQueueAndTestStream(
            RegistryContextRegistryTree.PartitionTokenRegistryTree[] updates, 
            AssistantHelperRegistryTree session)
        {
            // The scope carries the batch tokens into the per-subject selectors, so each LINQ
            // projection below sees the same batch.
            var scope = new RegistryContextRegistryTree.UnregistrationScope();
            scope.Tokens = updates;
            this.filterHandle.TraceEvent(TraceEventType.Start, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", scope.Tokens.Length);
            try
            {
                // Without cached queries there is nothing to refresh, so the whole batch is
                // dropped; the Stop trace still runs from the finally block.
                var queries = session.TestImageAndTestStream;
                if (queries == null)
                {
                    return;
                }

                // Subjects with no result touched by any token are filtered out, so observers are
                // only told about subjects that changed.
                var affectedResults = queries
                   .Select(scope.SelectAffectedResults)
                  .Where(o => o.affectedResultsOfSubject.Length > 0)
                  .ToArray();

                // Affected results are selected before this check, but they are never sent when
                // the dependencies are null, because both notifications are skipped together.
                var dependencies = session.ExtractAddinAndTestStream();
                if (dependencies == null)
                {
                    return;
                }

                // refresh resolved dependencies of subjects
                var refreshedResults = dependencies
                    .Select(scope.SelectRefreshedResults)
                    .ToArray();

                // This trace reports how many subjects had affected results; the second trace
                // reports how many subjects were refreshed.
                this.filterHandle.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}",
                    scope.Tokens.Length, 
                    affectedResults.Length);

                // An empty batch is not sent, so observers only get a call when at least one
                // subject has affected results.
                if (affectedResults.Length > 0)
                {
                    session.BatchBuildPaneAndTestStream(affectedResults.Select(
                        o => new SubjectAndQueryResults(o.subject, o.affectedResultsOfSubject, o.cacheId)));   
                }

                this.filterHandle.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}",
                    scope.Tokens.Length, 
                    refreshedResults.Length);

                // Unlike the affected results, refreshed results are not filtered by length, so
                // every dependency entry counts here, even one with an empty result array.
                if (refreshedResults.Length > 0)
                {
                    session.UnregisterMenuAndTestStream(refreshedResults.Select(
                        o => new SubjectAndQueryResults(o.subject, o.refreshedResultsOfSubject, o.cacheId)));
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns, so each Start trace is
                // matched by a Stop.
                this.filterHandle.TraceEvent(TraceEventType.Stop, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", scope.Tokens.Length);
            }
        }

        /// <summary>
        /// Token for domain unregistration notifications.
        /// </summary>
        public struct PartitionTokenRegistryTree
        {
            /// <summary>
            /// Gets or sets network address of the domain.
            /// </summary>
            public Address Address { get; set; }
        }

        /// <summary>
        /// Holds the tokens of a batch and selects the query results
        /// that depend on the unregistered domains.
        /// </summary>
        private sealed class UnregistrationScope
        {
            /// <summary>
            /// Tokens of domains from which the notifications originate.
            /// </summary>
            public RegistryContextRegistryTree.PartitionTokenRegistryTree[] Tokens;

            /// <summary>
            /// Selects the query results of a subject affected by the unregistered domains.
            /// </summary>
            public VectorContextRegistryTree<Subject, RoutingQueryResult[], ulong> SelectAffectedResults(
                KeyValuePair<Subject, DeploymentManagerRegistryTree> entry)
            {
                // Results that are reachable from several tokens in the same batch are collapsed
                // by Distinct, so each result appears once per subject.
                var subject = entry.Key;
                var tokens = this.Tokens;
                return new VectorContextRegistryTree<PRIRORA.Routing.Remote.Subject, PRIRORA.Routing.Remote.Querying.RoutingQueryResult[], ulong>(subject, ProcessEventArgsStubLoader.TestStream<RoutingQueryResult>(tokens
                  .Select(GetTokenAddress)
                  .SelectMany(entry.Value.UncheckServerAndTestStream))
                  .Distinct()
                  .ToArray(), entry.Value.SortStreamAndTestStream);
            }

            /// <summary>
            /// Selects the refreshed query results of a subject for the unregistered domains.
            /// </summary>
            public BuilderEventArgsRegistryTree<Subject, RoutingQueryResult[], ulong> SelectRefreshedResults(
                KeyValuePair<Subject, DeploymentManagerRegistryTree> entry)
            {
                // The lookup captures the entry so FindDomain can resolve each token's address
                // against this subject's own dependency data.
                var lookup = new DomainLookup();
                lookup.Scope = this;
                lookup.Entry = entry;
                var subject = lookup.Entry.Key;

                // Tokens resolve to domains through the entry, and duplicate domains are removed
                // before their addresses are expanded into results.
                var domains = ProcessEventArgsStubLoader.TestStream<Domain>(this.Tokens
                  .Select(lookup.FindDomain))
                  .Distinct();

                return new BuilderEventArgsRegistryTree<PRIRORA.Routing.Remote.Subject, PRIRORA.Routing.Remote.Querying.RoutingQueryResult[], ulong>(subject, domains
                  .Select(GetDomainAddress)
                  .SelectMany(lookup.Entry.Value.UncheckServerAndTestStream)
                  .ToArray(), lookup.Entry.Value.SortStreamAndTestStream);
            }

            private static Address GetTokenAddress(RegistryContextRegistryTree.PartitionTokenRegistryTree token)
            {
                return token.Address;
            }

            private static Address GetDomainAddress(Domain domain)
            {
                return domain.Address;
            }

            private sealed class DomainLookup
            {
                public UnregistrationScope Scope;

                public KeyValuePair<Subject, DeploymentManagerRegistryTree> Entry;

                public Domain FindDomain(RegistryContextRegistryTree.PartitionTokenRegistryTree token)
                {
                    return this.Entry.Value.ExitDatabaseAndTestStream(token.Address);
                }
            }
        }
    }
}
