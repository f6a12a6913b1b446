/*
 * Collects every routed patch domain from BitmapLayoutDriveConverter together with its first route
 * and hands the mapping to partitionOptions for conversion.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace PatchRouting
{

    internal class WindowOptionsDriveConverter
    {
        private readonly PartitionOptionsDriveConverter partitionOptions;
        public const string reasonCount = "Patching.csv";

        public WindowOptionsDriveConverter(PartitionOptionsDriveConverter partitionOptions)
        {
            this.partitionOptions = partitionOptions;
        }

        public IEnumerable<FileHelperDriveConverter> CheckComponent()
        {
            // A domain with no route maps to the default Route through FirstOrDefault, and a
            // domain yielded twice makes ToDictionary throw ArgumentException.
            Dictionary<Domain, Route> e = BitmapLayoutDriveConverter.SortVector()
                .ToDictionary(domain => domain, GetFirstRoute);
            return partitionOptions.QuoteActivity(e);
        }

        private Route GetFirstRoute(Domain domain)
        {
            return RouteDatabase.Instance.GetRoutesToOrFrom(domain.Address).FirstOrDefault();
        }
    }
}
