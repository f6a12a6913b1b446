namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;

    /// <summary>
    /// This class contains subject/domain extensions.
    /// </summary>
    internal static class DomainExtensions
    {
        /// <summary>
        /// Returns a value indicating whether this domain appears to be a source domain.
        /// </summary>
        /// <param name="domain">A domain.</param>
        /// <param name="domainsManager">A domains manager.</param>
        /// <returns>True if this domain appears to be a source domain, or false if otherwise.</returns>
        public static bool IsSourceDomain(this Domain domain, DomainsManager domainsManager)
        {
            // A null domain is never a source domain, so null entries are filtered out rather than
            // throwing.
            if (domain == null)
            {
                return false;
            }

            Address address = domain.Address;

            // A component address always counts as a source. An IO address counts only when the
            // manager reports at least one sub-domain for it.
            return address.IsComponent || (address.IsIO && domainsManager.GetSubDomains(address).Any());
        }

        /// <summary>
        /// Filters a collection of domains down to the source domains.
        /// </summary>
        /// <param name="domains">A collection of domains.</param>
        /// <param name="manager">A domains manager.</param>
        /// <returns>A collection of domains.</returns>
        public static IEnumerable<Domain> WhereSourceDomains(this IEnumerable<Domain> domains, DomainsManager manager)
        {
            // A null sequence becomes an empty one, so callers can chain further queries without a
            // null check.
            if (domains == null)
            {
                return Enumerable.Empty<Domain>();
            }

            // The filter is lazy, so the manager is queried only when the result is enumerated.
            return domains.Where(domain => domain.IsSourceDomain(manager));
        }

        /// <summary>
        /// Computes a sub-domain count over the domains of a subject/domain map.
        /// </summary>
        /// <param name="manager">The domains manager.</param>
        /// <param name="map">The subject/domain map.</param>
        /// <returns>The total number of sub-domains across all domains of the map, a domain with
        /// none counting as 1.</returns>
        public static ushort CountSubDomains(this DomainsManager manager, SubjectDomainMap map)
        {
            // A null map yields 0, while a map with no domains yields the seed 0.
            if (map == null)
            {
                return 0;
            }

            // The cast to ushort is unchecked, so any count above 65535 wraps.
            return (ushort)map.Domains.Aggregate(0, (total, domain) =>
            {
                int length = manager.GetSubDomains(domain.Address).Length;
                // Each step adds this domain's sub-domain count, or 1 when it has none, to the
                // running total. For counts 3 then 2, the result is 5; for 3 then 0, it is 4.
                return total + (length <= 0 ? 1 : length);
            });
        }
    }
}
