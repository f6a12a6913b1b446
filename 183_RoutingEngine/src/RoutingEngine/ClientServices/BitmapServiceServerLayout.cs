/*
 * Extension methods decide which domains qualify and filter a sequence down to them; LoadPage
 * applies EnablePane to each element, so both use one rule.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    internal static class BitmapServiceServerLayout
    {
        public static bool EnablePane(this Domain domain, DomainsManager domainsManager)
        {
            if (domain == null) return false;

            var address = domain.Address;

            // Because of short-circuiting, GetSubDomains is queried only for IO addresses that are
            // not components.
            return address.IsComponent ||
                   (address.IsIO && domainsManager.GetSubDomains(address).Any());
        }

        public static IEnumerable<Domain> LoadPage(this IEnumerable<Domain> domains, DomainsManager domainsManager)
        {
            return domains == null
                ? Enumerable.Empty<Domain>()
                : domains.Where(domain => domain.EnablePane(domainsManager));
        }
    }
}
