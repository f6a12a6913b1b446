/*
 * Extension helpers that decide whether a domain is usable and count the domains in a map. Both
 * ask DomainsManager for sub-domains with IoStyle.None and default signals. A component domain is
 * always enabled, an I/O domain only when it has at least one sub-domain, and any other domain is
 * not.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
namespace PRIRORA.RoutingEngine.ClientServices
{
    static class DomainExtensions
    {
        public static bool IsEnabled(this Domain domain, DomainsManager domainsManager)
        {          
            if (domain == null) 
            {
                return false;
            }

            var domainAddress = domain.Address;

            // Short-circuiting means GetSubDomains is only queried for I/O addresses that are not
            // components.
            return domainAddress.IsComponent || (domainAddress.IsIO && domainsManager.GetSubDomains(domainAddress, IoStyle.None, default(Signals)).Any());
        }

        /// <summary>
        /// Remove I/O domains that are disabled
        /// </summary>
        public static IEnumerable<Domain> WhereEnabled(this IEnumerable<Domain> domains, DomainsManager domainsManager)
        {
            if (domains == null) 
            {
                return Enumerable.Empty<Domain>();
            }
    
            return domains.Where(domain => domain.IsEnabled(domainsManager));
        }

        public static ushort CountDomains(this DomainsManager domainsManager, SubjectDomainMap map)
        {
            if (map == null) 
            {
                return 0;
            }
    
            // Each mapped domain counts as its number of sub-domains, or as 1 when it has none.
            // For example, domains with 3 and 0 sub-domains total 4. The int sum is cast to
            // ushort, so in an unchecked context a total above 65535 wraps.
            return (ushort) map.Domains.Aggregate(0, (value, domain) =>
            {
                var subDomains = domainsManager.GetSubDomains(domain.Address, IoStyle.None, default(Signals));

                return value + (subDomains.Length > 0
                    ? subDomains.Length
                    : 1);
            });
        }
    }
}
