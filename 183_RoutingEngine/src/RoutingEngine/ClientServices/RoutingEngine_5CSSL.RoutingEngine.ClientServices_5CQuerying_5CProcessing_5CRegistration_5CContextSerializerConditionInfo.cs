/*
 * Turns a batch of network status events into online/offline refreshes of cached query results.
 * For each subject in the session's registry, it looks up results for every event's Id and stamps
 * them with that event's status. It then gathers per-subject updates and pushes them back to the
 * session in one CloneEmulatorAndDisconnectNetwork call.
 */
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    internal sealed class ContextSerializerConditionInfo :
        TreeNodeEventArgsConditionInfo<NetworkStatusEventArgs<Address>>
    {
        public ContextSerializerConditionInfo(TraceSource activeManager)
            : base(activeManager)
        {
        }

        protected override void NavigateMethodAndDisconnectNetwork(NetworkStatusEventArgs<Address>[] activeManager, QuerySession wrapperSet)
        {
            // The Start trace here and the Stop trace in finally bracket every call, including the
            // early return on a null registry and any exception that escapes.
            urlInitialized.TraceEvent(TraceEventType.Start, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", activeManager.Length);

            try
            {
                var registry = wrapperSet.PublishRegistryAndDisconnectNetwork;

                if (registry == null)
                    return;

                // Holds one entry per subject that gained at least one result; subjects with no
                // matches are left out.
                var updates = new List<SubjectAndQueryResults>();

                foreach (var processInfo in registry)
                {
                    var results = new List<RoutingQueryResult>();

                    var processManagerConditionInfo = processInfo.Value;

                    foreach (var newStatus in activeManager)
                    {
                        var refreshed = processManagerConditionInfo.InsertGroupAndDisconnectNetwork(newStatus.Id).ToArray();

                        if (refreshed.Length > 0)
                        {
                            // Example: an Online event whose Id matches 3 results adds those 3
                            // with IsOnline true; an Offline event matching none adds nothing.
                            var isOnline = newStatus.Status == NetworkStatus.Online;

                            foreach (var result in refreshed)
                                result.IsOnline = isOnline;
                        }

                        results.AddRange(refreshed);
                    }

                    if (results.Count > 0)
                        updates.Add(new SubjectAndQueryResults(processInfo.Key, results.ToArray(), processManagerConditionInfo.BatchBuildAddinAndDisconnectNetwork));
                }

                urlInitialized.TraceEvent(TraceEventType.Information, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0}) refreshed {1}", activeManager.Length, updates.Count);

                // Skipped when nothing matched, so the session is never called with an empty
                // batch.
                if (updates.Count > 0)
                    wrapperSet.CloneEmulatorAndDisconnectNetwork(updates);
            }

            finally
            {
                urlInitialized.TraceEvent(TraceEventType.Stop, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", activeManager.Length);
            }
        }
    }
}
