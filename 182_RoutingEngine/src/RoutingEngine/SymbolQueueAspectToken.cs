/*
 * Builds a tree of routing-domain entries keyed by address string. It walks a domain's address up
 * to its host level and creates any missing entries on the way back down.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    public class SymbolQueueAspectToken : QueueDictionaryAspectToken
    {
        public SymbolQueueAspectToken(System.Collections.Generic.IEnumerable<Domain> queryID) : base(queryID)
        {
        }

        private System.Collections.Generic.List<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain> AttachPage(Domain queryID, System.Collections.Generic.List<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain> activeFont)
        {
            var activeElement = queryID.Address;
            // At a host address the recursion stops and the given list is searched; otherwise the
            // search uses the parent's nested list, which is found or created first.
            var resultContext = activeElement.IsHostID ? activeFont : this.AttachPage(SaveDialog.Domains.GetDomain(activeElement.CreateNester()), activeFont);
            var assetManager = activeElement.ToString();
            var workflowToken = resultContext.FirstOrDefault(activeManager => String.Equals(assetManager, activeManager.AddressString));
            if (workflowToken == null)
            {
                // A missing entry starts with an empty nested list, is flagged as routed and is
                // added, so a repeat call finds it.
                workflowToken = NavigateSolution(queryID, new System.Collections.Generic.List<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain>());
                workflowToken.AnyIsRouted = true;
                resultContext.Add(workflowToken);
            }
            // Returns the child list, where the caller one level down searches and adds.
            return workflowToken.Nested;
        }
    }
}
