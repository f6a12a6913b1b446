using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using System.Collections.Generic;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Extension methods to format routing data.
    /// </summary>
    internal static class DomainExtensions
    {
        /// <summary>
        /// This method checks given domain and checks its "leafness"
        /// </summary>
        /// <param name="domain">Domain to test.</param>
        /// <param name="domainsManager">Manager used to look up sub domains.</param>
        /// <returns>True if the domain is a leaf.</returns>
        public static bool IsLeaf(this Domain domain, DomainsManager domainsManager)
        {
            // A null domain is treated as not a leaf, so WhereLeaf can pass nulls without failing.
            if (domain == null)
            {
                return false;
            }

            Address address = domain.Address;

            // consider leaf if it is address that represents component or IO that has sub domains.
            return address.IsComponent || (address.IsIO && domainsManager.GetSubDomains(address, RoutingAssignerArgs.IoStyle.Undefined, Signals.NoSignal).Length != 0);
        }

        /// <summary>
        /// This method returns only domains that are leafs.
        /// </summary>
        /// <param name="domains">Domains to filter.</param>
        /// <param name="domainsManager">Manager used to look up sub domains.</param>
        /// <returns>Enumerable containing only domains that are leafs.</returns>
        public static IEnumerable<Domain> WhereLeaf(this IEnumerable<Domain> domains, DomainsManager domainsManager)
        {
            return domains == null ? Enumerable.Empty<Domain>() : domains.Where(domain => domain.IsLeaf(domainsManager));
        }

        /// <summary>
        /// Counts the mapped domains, taking the number of sub domains of a domain
        /// or one if it has none.
        /// </summary>
        /// <param name="domainsManager">Manager used to look up sub domains.</param>
        /// <param name="subjectMapping">Map of subjects to domains.</param>
        /// <returns>Number of domains.</returns>
        public static ushort CountDomains(this DomainsManager domainsManager, SubjectDomainMap subjectMapping)
        {
            if (subjectMapping == null)
            {
                return 0;
            }

            // Each domain adds its sub domain count, or one if it has none: domains with 3 and 0
            // sub domains count 3 + 1 = 4. The int total is cast to ushort, so counts above 65535
            // wrap around.
            return (ushort)subjectMapping.Domains.Aggregate(0, (domainCount, domain) =>
            {
                Domain[] subDomains = domainsManager.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Undefined, Signals.NoSignal);
                return domainCount + (subDomains.Length == 0 ? 1 : subDomains.Length);
            });
        }

    }

}
