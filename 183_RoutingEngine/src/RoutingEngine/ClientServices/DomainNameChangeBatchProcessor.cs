/*
 * Applies a batch of name changes to the results held by each subscription of a query session,
 * then passes the changed results back to the session. For every subscription, the handler is
 * asked for the results matching each change Id, and their DisplayName is overwritten with the new
 * name. Each subscription with matches becomes one SubjectAndQueryResults, and the session
 * receives all of them in a single SplitConditionAndJoinDirectory call. Start and Stop traces
 * bracket the work.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Processes batches of domain name change events.
    /// </summary>
    internal sealed class DomainNameChangeBatchProcessor : ToolboxCollectionMemoryResolver<NameChangedEventArgs<Address>>
    {
        /// <summary>Creates a new instance of the <see cref="DomainNameChangeBatchProcessor"/> class.</summary>
        /// <param name="container">Trace source.</param>
        public DomainNameChangeBatchProcessor(TraceSource container) : base(container) {}

        /// <summary>
        /// Updates the display names of matching query results after a name change.
        /// </summary>
        /// <param name="changes">Batch of changes to process.</param>
        /// <param name="session">The query session.</param>
        protected override void UnregisterMenuItemAndJoinDirectory(
            NameChangedEventArgs<Address>[] changes,
            QuerySession session)
        {
            dataInstance.TraceEvent(
                TraceEventType.Start,
                0,
                "DomainNameChangeBatchProcessor.Process(count: {0})",
                changes.Length);
            // The finally block traces Stop even when the method returns early because there are
            // no subscriptions, or when a lookup or the session call throws.
            try {
                var subscriptions = session.UnregisterPartitionAndJoinDirectory;
                if (subscriptions == null) {
                    return;
                }

                var sqrList = new List<SubjectAndQueryResults>();
                foreach (var kvp in subscriptions) {
                    var queryResultList = new List<RoutingQueryResult>();
                    var handlerInstance = kvp.Value;
                    foreach (var args in changes) {
                        // ToArray runs the lookup once, so the renamed objects are the same ones
                        // later added to the list.
                        var queryEntities = handlerInstance.PrintConditionAndJoinDirectory(args.Id).ToArray();

                        if (queryEntities.Length != 0) {
                            foreach (var f in queryEntities) {
                                f.DisplayName = args.NewName;
                            }
                        }
                        
                        // An empty lookup adds nothing, so a subscription that no change touches
                        // ends with an empty list and is skipped below.
                        queryResultList.AddRange(queryEntities);
                    }

                    // For example, three subscriptions where only one matches any changed Id give
                    // a list of one entry, and the trace reports refreshed 1.
                    if (queryResultList.Count > 0) {
                        sqrList.Add(new SubjectAndQueryResults(kvp.Key, queryResultList.ToArray(), handlerInstance.CopyComponentAndJoinDirectory));
                    }
                }

                dataInstance.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "DomainNameChangeBatchProcessor.Process(count: {0}) refreshed {1}",
                    changes.Length, sqrList.Count);
                // The session is called only when at least one subscription has renamed results.
                if (sqrList.Count > 0) {
                    session.SplitConditionAndJoinDirectory(sqrList);
                }
            }
            finally {
                dataInstance.TraceEvent(
                    TraceEventType.Stop,
                    0,
                    "DomainNameChangeBatchProcessor.Process(count: {0})",
                    changes.Length);
            }
        }
    }
}
