/*
 * Extension helpers that decide whether a domain is usable and count the domains in a subject map,
 * both by asking the domains manager for sub-domains.
 */
using PRIRORA.SolraLor;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace RoutingEngine.ClientServices
{
    internal static class DomainExtensions
    {
        public static bool IsUsable(this Domain domain, DomainsManager domainsManager)
        {
            if (domain == null) return false;
            var address = domain.Address;
            // A component address is usable on its own, but an IO address is usable only when it
            // has at least one sub-domain.
            return address.IsComponent || (address.IsIO && domainsManager.GetSubDomains(address).Any());
        }

        public static IEnumerable<Domain> WhereUsable(this IEnumerable<Domain> domains, DomainsManager domainsManager)
        {
            if (domains == null) return Enumerable.Empty<Domain>();
            return domains.Where(domain => domain.IsUsable(domainsManager));
        }

        public static ushort CountSubDomains(this DomainsManager domainsManager, SubjectDomainMap map)
        {
            if (map == null) return 0;

            return (ushort)map.Domains.Aggregate(0,
                    delegate(int count, Domain domain)
                    {
                        Domain[] subDomains = domainsManager.GetSubDomains(domain.Address);
                        // A domain without sub-domains counts as one, otherwise each of its
                        // sub-domains counts. For example, domains with 0 and 3 sub-domains give 1
                        // + 3 = 4, and the int total is narrowed to ushort.
                        if (subDomains.Length <= 0) return count + 1;
                        return count + subDomains.Length;
                    });
        }
    }
}
