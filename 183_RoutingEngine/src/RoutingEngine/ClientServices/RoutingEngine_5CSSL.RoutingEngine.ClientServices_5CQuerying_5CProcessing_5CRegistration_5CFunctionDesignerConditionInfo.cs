/*
 * Handles a batch of newly registered addresses for a query session. Against the current registry,
 * it maps each address to a domain per subject. It keeps the distinct domain addresses that no
 * address in that set nests and records them by subject. After detaching the registry, it joins
 * those records with the detached entries by subject, reads the query results for the kept
 * addresses and hands them to CloneEmulatorAndDisconnectNetwork in one call.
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
    internal sealed class FunctionDesignerConditionInfo :
        TreeNodeEventArgsConditionInfo<FunctionDesignerConditionInfo.ConditionSerializerConditionInfo>
    {

        public FunctionDesignerConditionInfo(TraceSource activeManager)
            : base(activeManager)
        {
        }

        protected override void NavigateMethodAndDisconnectNetwork(ConditionSerializerConditionInfo[] activeManager, QuerySession wrapperSet)
        {
            // The Start trace here and the Stop trace in finally bracket every call, including
            // both early returns.
            urlInitialized.TraceEvent(TraceEventType.Start, 0, "DomainRegistrationsProcessor.Process(count: {0})", activeManager.Length);

            try
            {
                var registry = wrapperSet.PublishRegistryAndDisconnectNetwork;

                if (registry == null)
                    return;

                // Seeded from registry.LoadCondition; each subject found below sets or replaces
                // its own entry.
                var addressBatches = new Dictionary<Subject, Address[]>(registry.LoadCondition);

                foreach (var keyValuePair in registry)
                {
                    var actionOptionsConditionInfo = new ActionOptionsConditionInfo();
                    var processManagerConditionInfo = keyValuePair.Value;
                    
                    // Sorting by QualifiedTo fixes the order of the domains, which Distinct keeps,
                    // so the addresses and later the result arrays follow that order.
                    Domain[] domains = (from info in activeManager
                                       select info.Address
                                       into address
                                       orderby address.QualifiedTo
                                   select processManagerConditionInfo.DeleteDomainAndDisconnectNetwork(address)).ToArray();
                    // Addresses whose lookup gives no domain are dropped, and the domain's own
                    // Address is used, not the batch address.
                    actionOptionsConditionInfo.activeManager = domains.WhereNotNull().Select(domain => domain.Address).Distinct().ToArray();

                    //only add values if there's anything new
                    var filteredAddresses = actionOptionsConditionInfo.activeManager.Where(newAddress => actionOptionsConditionInfo.DisconnectNetwork(newAddress)).ToArray();

                    // Subjects with nothing left keep whatever entry the seed gave them.
                    if (filteredAddresses.Length >0)
                        addressBatches[keyValuePair.Key] = filteredAddresses;
                }

                var detached = wrapperSet.DetachConfigAndDisconnectNetwork();

                if (detached == null)
                    return; 

                // Inner join: only subjects present in both addressBatches and the detached set
                // yield an update. Example: batches for S1 and S2 with detached S2 and S3 give one
                // update, for S2, whose results and cache id come from the detached value.
                var updates = addressBatches.Join(detached, t => t.Key, t => t.Key, (t, t0) => new SubjectAndQueryResults(t.Key, t.Value.SelectMany(t0.Value.InsertGroupAndDisconnectNetwork).ToArray(), t0.Value.BatchBuildAddinAndDisconnectNetwork)).ToArray();

                urlInitialized.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationsProcessor.Process(count: {0}) refreshed {1}", activeManager.Length, updates.Length);

                if (updates.Length > 0)
                    wrapperSet.CloneEmulatorAndDisconnectNetwork(updates);
            }
            finally
            {
                urlInitialized.TraceEvent(TraceEventType.Stop, 0, "DomainRegistrationsProcessor.Process(count: {0})", activeManager.Length);
            }


        }

        /// <summary>
        /// Wraps one registered address; only Address is read.
        /// </summary>
        public struct ConditionSerializerConditionInfo
        {
            private Address activeManager;
            public Address Address { get => activeManager; set => activeManager = value; }
        }
        /// <summary>
        /// Holds the distinct domain addresses of one subject for the nesting filter.
        /// </summary>
        private sealed class ActionOptionsConditionInfo
        {
            public Address[] activeManager;

            internal bool DisconnectNetwork(Address activeManager)
            {
                DialogInfoConditionInfo dialogInfo = new DialogInfoConditionInfo();
                dialogInfo.activeManager = activeManager;
                // Example: with the set {a, b}, b is kept only if neither a.Nests(b) nor
                // b.Nests(b) is true.
                return !this.activeManager.Any(dialogInfo.DisconnectNetwork);
            }

        }
        /// <summary>
        /// Holds the candidate address so each set member can be tested against it.
        /// </summary>
        private sealed class DialogInfoConditionInfo
        {
            public Address activeManager;

            internal bool DisconnectNetwork(Address activeManager)
            {
                return activeManager.Nests(this.activeManager);
            }
        }
    }

}
