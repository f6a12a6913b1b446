/*
 * Inserts domains into a tree of results by first placing each ancestor, so intermediate nodes are
 * created on demand from the host level downward.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices {
    public class FormStreamServerLayout : NodeServerLayout {
        /// <inheritdoc/>
        public FormStreamServerLayout(StreamEventArgsServerLayout nextPropStore)
          : base(nextPropStore)
        {
        }

        private List<RoutingQueryResult> GetChildren(Domain domain, List<RoutingQueryResult> roots)
        {
            var address = domain.Address;

            // Recursion climbs through CreateNester until a host address, whose siblings are the
            // roots list.
            var siblings = address.IsHostID ? roots : GetChildren(DomainsManager.GetDomain(address.CreateNester()), roots);
            var result = siblings.FirstOrDefault(e => string.Equals(address.ToString(), e.AddressString));

            // Nodes are matched by address string, so repeated calls reuse an existing node
            // instead of adding a duplicate.
            if ( result == null ) {
                result = EditorContextServerLayout.LoadPage(domain, new List<RoutingQueryResult>());
                AddDialog(result, domain);

                siblings.Add(result);
            }

            return result.Nested;
        }
    }
}
