/*
 * Applies a batch of network status changes to routing query results. For each entry of the
 * registries' TestImageAndTestStream collection, every item's Id is looked up with
 * UncheckServerAndTestStream, and each returned result gets IsOnline set from that item's status.
 * Matches are grouped per entry key together with that registry's SortStreamAndTestStream. Only
 * keys with at least one match are passed, as one batch, to UnregisterMenuAndTestStream.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.Routing.Remote.Querying;

    /// <summary>
    /// The domain network status change batch processor.
    /// </summary>
    internal sealed class DomainOptionsRegistryTree : PageInfoRegistryTree<NetworkStatusEventArgs<Address>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainOptionsRegistryTree"/> class.
        /// </summary>
        /// <param name="traceSource">
        /// The trace source.
        /// </param>
        public DomainOptionsRegistryTree(TraceSource traceSource)
            : base(traceSource)
        {
        }

        /// <summary>
        /// Formats the queue and test stream.
        /// </summary>
        /// <param name="items">
        /// The items.
        /// </param>
        /// <param name="registries">
        /// The registries.
        /// </param>
        protected override void FormatQueueAndTestStream(NetworkStatusEventArgs<Address>[] items, AssistantHelperRegistryTree registries)
        {
            // Paired with the Stop event in the finally block, so both are traced even on the
            // early return or an exception.
            this.filterHandle.TraceEvent(TraceEventType.Start, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", items.Length);
            try
            {
                var manager = registries.TestImageAndTestStream;
                if (manager == null)
                {
                    // With no collection there is nothing to update, and nothing is passed on.
                    return;
                }

                var results = new List<SubjectAndQueryResults>();
                foreach (var tree in manager)
                {
                    var treeResults = new List<RoutingQueryResult>();
                    var registry = tree.Value;
                    foreach (var item in items)
                    {
                        // Materialized once so the same result objects are updated and then
                        // collected.
                        var result = registry.UncheckServerAndTestStream(item.Id).ToArray();
                        if (result.Length > 0)
                        {
                            // Any status other than Available marks the results offline.
                            var status = item.Status == NetworkStatus.Available;
                            foreach (var queryResult in result)
                            {
                                queryResult.IsOnline = status;
                            }
                        }

                        // Results from every item under this key are gathered, so two items
                        // matching 1 and 2 results give 3.
                        treeResults.AddRange(result);
                    }

                    // Keys with no matches are left out, so the batch holds only changed entries.
                    if (treeResults.Count > 0)
                    {
                        results.Add(new SubjectAndQueryResults(tree.Key, treeResults.ToArray(), registry.SortStreamAndTestStream));
                    }
                }

                // The refreshed count is the number of keys, not of individual results.
                this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0}) refreshed {1}", items.Length, results.Count);
                if (results.Count > 0)
                {
                    // One call covers the whole batch and is skipped when nothing matched.
                    registries.UnregisterMenuAndTestStream(results);
                }
            }
            finally
            {
                this.filterHandle.TraceEvent(TraceEventType.Stop, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", items.Length);
            }
        }
    }
}
