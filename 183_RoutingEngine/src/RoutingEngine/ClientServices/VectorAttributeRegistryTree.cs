namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;

    /// <summary>
    /// The domain registrations processor.
    /// </summary>
    internal sealed class VectorAttributeRegistryTree : PageInfoRegistryTree<VectorAttributeRegistryTree.PaneInvokerRegistryTree>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VectorAttributeRegistryTree"/> class.
        /// </summary>
        /// <param name="traceSource">
        /// The trace source.
        /// </param>
        public VectorAttributeRegistryTree(TraceSource traceSource)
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
        protected override void FormatQueueAndTestStream(PaneInvokerRegistryTree[] items, AssistantHelperRegistryTree registries)
        {
            // Traced before the try so the finally block always closes it with a Stop trace.
            this.filterHandle.TraceEvent(TraceEventType.Start, 0, "DomainRegistrationsProcessor.Process(count: {0})", items.Length);

            try
            {
                var manager = registries.TestImageAndTestStream;
                if (manager == null)
                {
                    return;
                }

                // The new cache is sized from manager.InsertPane and filled only for subjects that
                // end up with at least one address.
                var newQueryCache = new Dictionary<Subject, Address[]>(manager.InsertPane);
                foreach (var tree in manager)
                {
                    // A fresh processor per subject keeps each subject's address set separate for
                    // the nesting filter.
                    var processor = new DeviceResolverRegistryTree();
                    var registry = tree.Value;

                    // Process all domain addresses from the registration. 
                    var query = items.Select(n => n.Address).OrderBy(n => n.QualifiedTo).Select(registry.ExitDatabaseAndTestStream).ToArray();

                    // Distinct drops repeated addresses so the same address is not looked up twice
                    // in the join below.
                    processor.addresses = Utils.ProcessEventArgsStubLoader.TestStream(query).Select(n => n.Address).Distinct().ToArray();

                    // Keep only the addresses that are not nested within another address.
                    var names = processor.addresses.Where(processor.Filter).ToArray();
                    // Subjects left with no addresses get no entry, so the join below skips them.
                    if (names.Length > 0)
                    {
                        newQueryCache[tree.Key] = names;
                    }
                }

                // if we don't have a query cache, there is nothing more to do.
                var queryCache = registries.ExtractAddinAndTestStream();
                // Without a query cache no results can be refreshed, so the batch ends after the
                // Stop trace.
                if (queryCache == null)
                {
                    return;
                }

                // Process all query cache entries that have matching subject addresses and
                // add the filtered results to the results.
                var results = newQueryCache.Join(
                    queryCache,
                    entry => entry.Key,
                    cached => cached.Key,
                    (entry, cached) =>
                    {
                        var subject = entry.Key;
                        var tree = cached.Value;
                        // Results are gathered per kept address from the cached registry of the
                        // same subject; subjects missing from either side are dropped by the join.
                        var result = entry.Value.SelectMany(tree.UncheckServerAndTestStream).ToArray();
                        return new SubjectAndQueryResults(subject, result, tree.SortStreamAndTestStream);
                    }).ToArray();
                this.filterHandle.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "DomainRegistrationsProcessor.Process(count: {0}) refreshed {1}",
                    items.Length,
                    results.Length);
                // Subscribers are called only when the join produced at least one subject.
                if (results.Length > 0)
                {
                    registries.UnregisterMenuAndTestStream(results);
                }
            }
            finally
            {
                this.filterHandle.TraceEvent(TraceEventType.Stop, 0, "DomainRegistrationsProcessor.Process(count: {0})", items.Length);
            }
        }

        /// <summary>
        /// A struct to hold the address of any domain changes.
        /// </summary>
        public struct PaneInvokerRegistryTree
        {
            /// <summary>
            /// Gets or sets the address.
            /// </summary>
            public Address Address { get; set; }
        }

        /// <summary>
        /// The registration processor.
        /// </summary>
        private sealed class DeviceResolverRegistryTree
        {
            /// <summary>
            /// The addresses.
            /// </summary>
            public Address[] addresses;

            /// <summary>
            /// A filter that keeps addresses not nested within any of the addresses.
            /// </summary>
            /// <param name="address">
            /// The address.
            /// </param>
            /// <returns>
            /// The <see cref="bool"/>.
            /// </returns>
            public bool Filter(Address address)
            {
                // An address is kept only when no address in the set nests it; whether an address
                // nests itself is decided by Nests.
                return !this.addresses.Any(n => n.Nests(address));
            }
        }
    }
}
