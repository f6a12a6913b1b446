/*
 * Applies a batch of name changes to the results already held by each subscriber in the session's
 * publish registry. For each registry entry, the Id of every change is passed to
 * InsertGroupAndDisconnectNetwork, and each result it returns has its DisplayName set to NewName.
 * Subscribers with at least one affected result are collected with their key, results and
 * BatchBuildAddinAndDisconnectNetwork, then handed to CloneEmulatorAndDisconnectNetwork in a
 * single call. Start, information and stop traces bracket the work.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    internal sealed class NetworkAttributeConditionInfo : TreeNodeEventArgsConditionInfo<NameChangedEventArgs<Address>>
    {
        public NetworkAttributeConditionInfo(TraceSource activeManager) : base(activeManager)
        {
        }

        protected override void NavigateMethodAndDisconnectNetwork(NameChangedEventArgs<Address>[] activeManager, QuerySession wrapperSet)
        {
            urlInitialized.TraceEvent(TraceEventType.Start, 0, "DomainNameChangeBatchProcessor.Process(count: {0})", activeManager.Length);

            try
            {
                var publishRegistry = wrapperSet.PublishRegistryAndDisconnectNetwork;

                // With no registry there is nothing to refresh, and the finally block still writes
                // the stop trace.
                if (publishRegistry == null)
                {
                    return;
                }

                var subscribersWithArgs = new List<SubjectAndQueryResults>();

                foreach (var topicSubscriptionHandlers in publishRegistry)
                {
                    var queryResults = new List<RoutingQueryResult>();
                    var subscriptionHandlers = topicSubscriptionHandlers.Value;
                    foreach (var tuple in activeManager)
                    {
                        // ToArray materializes the results, so the same objects that are renamed
                        // are the ones collected below.
                        var modifiedResults = subscriptionHandlers.InsertGroupAndDisconnectNetwork(tuple.Id).ToArray();
                        if (modifiedResults.Length != 0)
                        {
                            foreach (RoutingQueryResult modifiedResult in modifiedResults)
                            {
                                modifiedResult.DisplayName = tuple.NewName;
                            }
                        }
                        queryResults.AddRange(modifiedResults);
                    }
                    // Subscribers that have no affected results are left out of the refresh.
                    if (queryResults.Count > 0)
                    {
                        subscribersWithArgs.Add(new SubjectAndQueryResults(topicSubscriptionHandlers.Key, queryResults.ToArray(),
                                                                       subscriptionHandlers.BatchBuildAddinAndDisconnectNetwork));
                    }
                }

                urlInitialized.TraceEvent(TraceEventType.Information, 0, "DomainNameChangeBatchProcessor.Process(count: {0}) refreshed {1}", activeManager.Length, subscribersWithArgs.Count);

                // The session is contacted only when at least one subscriber needs a refresh.
                if (subscribersWithArgs.Count > 0)
                {
                    wrapperSet.CloneEmulatorAndDisconnectNetwork(subscribersWithArgs);
                }
            } finally {
                urlInitialized.TraceEvent(TraceEventType.Stop, 0, "DomainNameChangeBatchProcessor.Process(count: {0})", activeManager.Length);
            }
        }
    }
}
