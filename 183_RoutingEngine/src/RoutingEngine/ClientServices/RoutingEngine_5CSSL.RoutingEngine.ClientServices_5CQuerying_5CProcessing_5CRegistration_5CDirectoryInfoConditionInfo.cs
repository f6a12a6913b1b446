/*
 * Handles a batch of addresses being withdrawn from a query session. First, against the session's
 * current registry, it gathers for every subject the query results tied to any of the addresses.
 * Then it detaches the registry and, per detached subject, resolves each address through
 * DeleteDomainAndDisconnectNetwork to a domain and reads the results for those domains' addresses.
 * The first set goes to DisposeTextFileAndDisconnectNetwork and the second to
 * CloneEmulatorAndDisconnectNetwork, in that order. The nested helper classes carry the batch and
 * the current registry entry into the LINQ delegates.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib.Diagnostics;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal sealed class DirectoryInfoConditionInfo :
        TreeNodeEventArgsConditionInfo<DirectoryInfoConditionInfo.LineContextConditionInfo>
    {
        public DirectoryInfoConditionInfo(TraceSource activeManager)
            : base(activeManager)
        {
        }

        protected override void NavigateMethodAndDisconnectNetwork(LineContextConditionInfo[] activeManager, QuerySession wrapperSet)
        {
            // Holds the batch so DisconnectNetwork and ReplaceControl can read it when passed as
            // method groups to Select.
            ServerProviderConditionInfo serverProviderConditionInfo = new ServerProviderConditionInfo();
            serverProviderConditionInfo.activeManager = activeManager;
            urlInitialized.TraceEvent(TraceEventType.Start, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", serverProviderConditionInfo.activeManager.Length);
            try
            {
                var registry = wrapperSet.PublishRegistryAndDisconnectNetwork;

                if (registry == null)
                    return;

                // Computed before the detach below so the lookups run against the registry as it
                // was; subjects with no matching results are dropped. Example: two addresses
                // matching results {r1, r2} and {r2} give one entry holding r1 and r2 after
                // Distinct.
                var removals = registry.Select(serverProviderConditionInfo.DisconnectNetwork).Where(t => t.affectedResultsOfSubject.Length > 0).ToArray();

                var detached = wrapperSet.DetachConfigAndDisconnectNetwork();

                // A null detach ends processing without sending anything, including the removals
                // already gathered.
                if (detached == null)
                    return;

                // Unlike the removals, subjects whose lookup finds no results are kept here and
                // sent with an empty array.
                var updates = detached.Select(serverProviderConditionInfo.ReplaceControl).ToArray();

                urlInitialized.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}", serverProviderConditionInfo.activeManager.Length, removals.Length);

                // Removals are sent before the refreshed results.
                if (removals.Length > 0)
                    wrapperSet.DisposeTextFileAndDisconnectNetwork(removals.Select(t => new SubjectAndQueryResults(t.subject, t.affectedResultsOfSubject, t.cacheId)));

                urlInitialized.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}", serverProviderConditionInfo.activeManager.Length, updates.Length);

                if (updates.Length > 0)
                    wrapperSet.CloneEmulatorAndDisconnectNetwork(updates.Select(t => new SubjectAndQueryResults(t.subject, t.refreshedResultsOfSubject, t.cacheId)));

            }
            finally
            {
                urlInitialized.TraceEvent(TraceEventType.Stop, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", serverProviderConditionInfo.activeManager.Length);
            }
        }
        /// <summary>
        /// Wraps one address of the batch; only its Address is read.
        /// </summary>
        public struct LineContextConditionInfo
        {
            private Address activeManager;
            public Address Address { get => activeManager; set => activeManager = value; }
        }
        private sealed class ServerProviderConditionInfo
        {
            public LineContextConditionInfo[] activeManager;

            /// <summary>
            /// Null results are filtered out and duplicates across addresses are collapsed; the
            /// cache id is taken from the same registry value.
            /// </summary>
            internal DeploymentInvokerConditionInfo<Subject, RoutingQueryResult[], ulong> DisconnectNetwork(KeyValuePair<Subject, ProcessManagerConditionInfo> activeManager)
            {
                return new DeploymentInvokerConditionInfo<Subject, RoutingQueryResult[], ulong>(activeManager.Key, this.activeManager.Select(nextAddress => nextAddress.Address).SelectMany(activeManager.Value.InsertGroupAndDisconnectNetwork).WhereNotNull().Distinct().ToArray(), activeManager.Value.BatchBuildAddinAndDisconnectNetwork);
            }
            /// <summary>
            /// Addresses for which the entry returns no domain are skipped, and each distinct
            /// domain contributes the results for its own Address rather than for the batch
            /// address.
            /// </summary>
            internal BookmarkStackConditionInfo<Subject, RoutingQueryResult[], ulong> ReplaceControl(KeyValuePair<Subject, ProcessManagerConditionInfo> activeManager)
            {
                var optionsCollectionConditionInfo = new OptionsCollectionConditionInfo();

                optionsCollectionConditionInfo.activeManager = activeManager;

                return new BookmarkStackConditionInfo<Subject, RoutingQueryResult[], ulong>(optionsCollectionConditionInfo.activeManager.Key,
                                                    this.activeManager.Select(nextAddress => optionsCollectionConditionInfo.DisconnectNetwork(nextAddress))
                                                                      .WhereNotNull().Distinct()
                                                                      .Select(domain => domain.Address)
                                                                      .SelectMany(activeManager.Value.InsertGroupAndDisconnectNetwork)
                                                                      .ToArray(), activeManager.Value.BatchBuildAddinAndDisconnectNetwork);
            }

        }
        /// <summary>
        /// Carries one registry entry so the per-address domain lookup can be passed into Select.
        /// </summary>
        private sealed class OptionsCollectionConditionInfo
        {
            public KeyValuePair<Subject, ProcessManagerConditionInfo> activeManager;

            internal Domain DisconnectNetwork(LineContextConditionInfo activeManager)
            {
                return this.activeManager.Value.DeleteDomainAndDisconnectNetwork(activeManager.Address);
            }
        }
    }
}
