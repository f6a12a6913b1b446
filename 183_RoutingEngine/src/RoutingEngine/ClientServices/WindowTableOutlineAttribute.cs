/*
 * Helpers over routing data. One lazily lists each routed destination reachable from a query's
 * routing addresses, without repeats. The other counts how many domains a subject-domain map
 * covers, and ProcessEditorOutlineAttribute stores that count in the SubjectCollection it builds.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace RoutingEngine.ClientServices
{
    internal static class WindowTableOutlineAttribute
    {
        internal static IEnumerable<Address> SearchActivity(this QuerySubjects querySubjects)
        {
            // The seen set is created anew for each enumeration. Enumerating twice queries the
            // route database again and can yield each address again.
            HashSet<Address> seenAddresses = new HashSet<Address>();

            foreach (Address address in querySubjects.AddressesForRouting)
            {
                foreach (Address dest in RouteDatabase.Instance.GetRoutedAddressesWithinDomain(address))
                {
                    // Addresses shared by several source addresses are yielded only on first
                    // sight, in the order first met.
                    if (seenAddresses.Contains(dest)) { continue; }
                    seenAddresses.Add(dest);
                    yield return dest;
                }
            }
        }

        /// <summary>
        /// Each mapped domain counts as its number of sub-domains, or as 1 if it has none. For
        /// example, a host plus a domain with four sub-domains gives 1 + 4 = 5. A null map counts
        /// as 0.
        /// </summary>
        public static ushort ReplacePage(this DomainsManager domainsManager, SubjectDomainMap map)
        {
            if (map == null) { return 0; }

            ushort domains = 0;
            foreach (Domain domain in map.Domains)
            {
                Domain[] subDomains = domainsManager.GetSubDomains(domain.Address);
                domains += (ushort)(subDomains.Length == 0 ? 1 : subDomains.Length); // GetSubDomains returns an empty array if host is passed
            }
            return domains;
        }
    }
}
