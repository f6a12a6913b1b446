/*
 * Applies a batch of network status changes to the query results of a session. For every subject
 * in UnregisterPartitionAndJoinDirectory, the results matching each event's Id are looked up,
 * their IsOnline flag is set from the event's status, and the touched results are collected.
 * Subjects with any results are reported together through SplitConditionAndJoinDirectory, between
 * Start and Stop trace events.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.QueryProviders;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;


namespace PRIRORA.RoutingEngine.ClientServices
{

    internal sealed class StoreCollectionMemoryResolver : ToolboxCollectionMemoryResolver<NetworkStatusEventArgs<Address>>
    {
        public StoreCollectionMemoryResolver(TraceSource traceSource)
            : base(traceSource)
        {
        }

        protected override void UnregisterMenuItemAndJoinDirectory(NetworkStatusEventArgs<Address>[] batch, QuerySession session)
        {
            dataInstance.TraceEvent(TraceEventType.Start, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", batch.Length);

            try
            {
                var tRegistrations = session.UnregisterPartitionAndJoinDirectory;

                if (tRegistrations == null)
                    return;

                var tRefreshed = new System.Collections.Generic.List<PRIRORA.Routing.Remote.Querying.SubjectAndQueryResults>();

                // The projection is lazy and is enumerated once by the loop below.
                var tResultsCollection =
                    tRegistrations
                        .Select(tRegistration => new {
                            SubjectId = tRegistration.Key,
                            Results = tRegistration.Value
                        });

                foreach (var tResults in tResultsCollection)
                {
                    var tAffectedResults = new System.Collections.Generic.List<PRIRORA.Routing.Remote.Querying.RoutingQueryResult>();
                    var tSubjectQueryResults = tResults.Results;

                    // Events are applied in batch order, so if two events name the same Id and the
                    // lookup returns the same objects, the later event's status is the one left on
                    // them.
                    foreach (var tAddress in batch)
                    {
                        var tNetworkResults = tSubjectQueryResults.PrintConditionAndJoinDirectory(tAddress.Id).ToArray();

                        if (tNetworkResults.Length != 0)
                        {
                            // Any status other than NetworkStatus.Online sets IsOnline to false;
                            // the flag is written on the returned result objects in place.
                            var tIsOnline = tAddress.Status == NetworkStatus.Online;

                            foreach (var tNetworkResult in tNetworkResults)
                                tNetworkResult.IsOnline = tIsOnline;
                        }

                        tAffectedResults.AddRange(tNetworkResults);
                    }

                    // A subject is reported only when at least one event matched; its cache value
                    // comes from CopyComponentAndJoinDirectory of the same registration.
                    if (tAffectedResults.Count > 0)
                    {
                        tRefreshed.Add(new Routing.Remote.Querying.SubjectAndQueryResults(
                                                      tResults.SubjectId, tAffectedResults.ToArray(), tSubjectQueryResults.CopyComponentAndJoinDirectory));
                    }
                }

                dataInstance.TraceEvent(TraceEventType.Information, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0}) refreshed {1}", batch.Length, tRefreshed.Count);

                if (tRefreshed.Count > 0)
                    session.SplitConditionAndJoinDirectory(tRefreshed);
            }
            finally
            {
                dataInstance.TraceEvent(TraceEventType.Stop, 0, "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", batch.Length);
            }
        }
    }
}
