/*
 * Builds the patch list for export by pairing each domain from
 * PackageSiteSymbolSite.DisconnectBitmap with the first route the route database reports to or
 * from its address. The resulting map goes to the injected translator's ConnectNode, which turns
 * each pair into a patch.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

#pragma warning disable 1591

namespace PatchRouting
{
	internal class ActionTokenSymbolSite
    {
        private readonly DirectoryDictionarySymbolSite translator;

        public const string parentLock = "Patching.csv";

        public ActionTokenSymbolSite(DirectoryDictionarySymbolSite translator)
        {
            this.translator = translator;
        }

        public IEnumerable<DomainEditorSymbolSite> ChangeMemory()
        {
            Dictionary<Domain, Route> routes = PackageSiteSymbolSite.DisconnectBitmap()
                .ToDictionary(d => d, FindRoute);

            return translator.ConnectNode(routes);
        }

        private Route FindRoute(Domain domain)
        {
            List<Route> routes = RouteDatabase.Instance.GetRoutesToOrFrom(domain.Address);

            // A domain with no route maps to null, and ConnectNode then makes a patch for it with
            // no source.
            return routes.FirstOrDefault();
        }
    }
}
