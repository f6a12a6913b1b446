/*
 * Two extension helpers. OrderResource lazily lists the routed addresses inside the domain of each
 * address marked for routing, with duplicates removed. AddCommand counts entries for a
 * SubjectDomainMap: each domain adds its number of subdomains, or one if it has none.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    internal static class QueueEditorDriveConverter
    {
        internal static IEnumerable<Address> OrderResource(this QuerySubjects subjects)
        {
            // The set lives across the outer loop, so an address reached from two domains is
            // yielded only once. Because this is an iterator, the database is queried only while
            // the result is enumerated, and each new enumeration starts with an empty set.
            HashSet<Address> filtered = new HashSet<Address>();
            foreach (Address address in subjects.AddressesForRouting)
            {
                foreach (Address assdIadr in RouteDatabase.Instance.GetRoutedAddressesWithinDomain(address))
                {
                    if (filtered.Contains(assdIadr))
                    {
                        continue;
                    }
                    filtered.Add(assdIadr);
                    yield return assdIadr;
                }
            }
        }
        public static ushort AddCommand(this DomainsManager domainsManager, SubjectDomainMap map)
        {
            if (map == null)
            {
                // A null map, such as a mapper returns when no subject converts, counts as zero.
                return 0;
            }
            ushort result = 0;
            foreach (Domain domain in map.Domains)
            {
                Domain[] subdomains = domainsManager.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.None, Signals.None);
                // For example, one domain with 3 subdomains and one with none give 3 + 1 = 4.
                result += (ushort)(subdomains.Length != 0 ? subdomains.Length : 1);
            }
            return result;
        }
    }
}
