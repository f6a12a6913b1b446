/*
 * Helpers that decide which domains can be routed and how many subdomain slots a subject map
 * occupies, both by asking the domains manager for subdomains with arguments 0 and 0.
 */
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices.Subjects;


namespace RoutingEngine.ClientServices
{
    internal static class SubjectDomainExtensions
    {
        public static bool IsRoutable(this Domain domain, DomainsManager domainsManager)
        {
            if (domain == null) return false;
            var address = domain.Address;
            // && binds tighter than ||, so a component address is routable on its own, while an IO
            // address is routable only when it has at least one subdomain.
            return address.IsComponent || address.IsIO && domainsManager.GetSubDomains(address, 0, 0).Length > 0;
        }

        public static System.Collections.Generic.IEnumerable<Domain> WhereRoutable(this System.Collections.Generic.IEnumerable<Domain> @this, DomainsManager domainsManager)
        {
            // A null sequence gives an empty result instead of throwing.
            if (@this == null) return Enumerable.Empty<Domain>();
            return @this.Where(domain => domain.IsRoutable(domainsManager));
        }

        public static ushort CountSubDomains(this DomainsManager domainsManager, SubjectDomainMap subjectDomainMap)
        {
            if (subjectDomainMap == null) return 0;
            // Each domain adds its subdomain count, or 1 when it has none; for example, domains
            // with 3 and 0 subdomains total 4. The int sum is cast to ushort, so it only comes out
            // unchanged while it stays within 65535.
            return (ushort) subjectDomainMap.Domains.Aggregate(
                0,
                (subdomains, domain) => subdomains + (domainsManager.GetSubDomains(domain.Address, 0, 0).Length is var subdomainsCount && subdomainsCount > 0 ? subdomainsCount : 1)
            );
        }
    }
}
