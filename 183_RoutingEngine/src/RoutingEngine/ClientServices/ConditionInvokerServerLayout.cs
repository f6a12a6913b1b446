/*
 * Builds a tree of routing query results from the items returned by
 * AddinEditorServerLayout.QuoteReference for the current routing context, grouping mode and
 * filters. Each item is either a PageHelperServerLayout grouping or a Domain, and the CreateResult
 * overloads turn them into nodes recursively: a page's children come from its DeployIcon items,
 * and a domain's children come from its subdomains. Any overload returns null for an item it
 * rejects.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
    /// <summary>Creates a multilevel hierarchical representation from a flat collection of nav links.</summary>
    public class ConditionInvokerServerLayout : NodeServerLayout {
        /// <inheritdoc/>
        public ConditionInvokerServerLayout(StreamEventArgsServerLayout nextPropStore)
          : base(nextPropStore)
        {
        }

        /// <inheritdoc/>
        public override IEnumerable<RoutingQueryResult> NavigateClient()
        {
            return AddinEditorServerLayout.QuoteReference(RoutingContext, GroupingMode, Filters).Select(CreateResult).LoadPage();
        }

        /// <summary>
        /// Dispatches on runtime type; an item that is neither a page nor a domain yields null.
        /// </summary>
        private RoutingQueryResult CreateResult(object item)
        {
            var page = item as PageHelperServerLayout;
            if ( page != null ) {
                return CreateResult(page);
            }

            var domain = item as Domain;
            return domain != null ? CreateResult(domain) : null;
        }

        private RoutingQueryResult CreateResult(PageHelperServerLayout page)
        {
            if ( page == null ) {
                return null;
            }

            // A page survives only if at least one child remains, so a page whose three domains
            // are all filtered out returns null instead of an empty group.
            var children = page.DeployIcon.Select(CreateResult).LoadPage().ToList();

            if ( children.Count == 0 ) {
                return null;
            }

            return EditorContextServerLayout.LoadPage(page, children);
        }

        private RoutingQueryResult CreateResult(Domain domain)
        {
            // Domains signalled as deleted are dropped before any filter is consulted.
            if ( domain is ICarriesSignals signals && signals.CarriedSignals == Signals.AddressDeleted ) {
                return null;
            }

            var filters = Filters;
            if ( !filters.NavigateConfig(domain) ) {
                return null;
            }

            // A redirected domain is built only at its original domain, so an address reached
            // through a redirect is not drawn twice.
            var topLevelDomain = GenerateComponent.GetOriginalDomain(domain.Address);
            if ( !ReferenceEquals(topLevelDomain, domain) ) {
                // do not draw things more than once
                return null;
            }

            if ( !filters.SaveStore(domain) ) {
                // the filters want it hidden
                return null;
            }

            // find children
            var subdomains = DomainsManager.GetSubDomains(domain.Address, filters.EnableMemory, Signals.Normal);

            var children = subdomains.Select(CreateResult).LoadPage().ToList();
            if ( children.Count == 0 ) {
                // A childless domain is kept only when its address is a component, so empty
                // non-component branches vanish from the tree.
                if ( !domain.Address.IsComponent ) {
                    return null;
                }
            }

            var result = EditorContextServerLayout.LoadPage(domain, children);
            AddDialog(result, domain);
            return result;
        }
    }
}
