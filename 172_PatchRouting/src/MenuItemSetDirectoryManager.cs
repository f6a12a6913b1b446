using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using System.Collections.Generic;
using System.Linq;


namespace PatchRouting
{
    /// <summary>Gathers the current routes and their metadata for export.</summary>
    class MenuItemSetDirectoryManager
    {
        private readonly ConnectionConverterDirectoryManager converter;

        /// <summary>
        /// Name of the patch list file. It is not used by the members shown.
        /// </summary>
        public const string firstAddress = "Patching.csv";




        /// <summary>Constructor.</summary>
        /// <param name="converter">The ConnectionConverterDirectoryManager that these routes and data are to be converted using.</param>
        public MenuItemSetDirectoryManager(ConnectionConverterDirectoryManager converter)
        {
            this.converter = converter;
        }




        /// <summary>Collects the first Route for each known Domain and converts them.</summary>
        /// <returns>The converted metadata (if any).</returns>
        public IEnumerable<DatabaseCollectionDirectoryManager> ConnectToolbox()
        {
            // Every known domain becomes a key, even when it has no route. FindRoute then yields
            // null, which SaveReference exports as a patch with no source. Duplicate domains would
            // make ToDictionary throw.
            Dictionary<Domain, Route> routes = SymbolProviderDirectoryManager.DisconnectEditor()
                .ToDictionary(domain => domain, FindRoute);

            return converter.SaveReference(routes);
        }

        /// <summary>Returns the first Route to or from the specified Domain (used when there should only be one).</summary>
        /// <param name="domain">The domain.</param>
        /// <returns>The first Route.</returns>
        private Route FindRoute(Domain domain)
        {
            // Only the first route is kept. Any further routes to or from the same domain are
            // silently left out of the export.
            return RouteDatabase.Instance.GetRoutesToOrFrom(domain.Address).FirstOrDefault();
        }
    }
}
