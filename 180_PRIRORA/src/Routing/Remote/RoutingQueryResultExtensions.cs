using System.Collections.Generic;
using System.Linq;

using SolraLorAddress = PRIRORA.SolraLor.Address;
using SolraLorDomain = PRIRORA.SolraLor.Domains.Domain;
using SolraLorDomainsManager = PRIRORA.SolraLor.Domains.DomainsManager;

using RoutingQueryResult = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingQueryResult;

namespace PRIRORA.Routing.Remote
{
    /// <summary>
    /// Unparseable strings become SolraLorAddress.FullyMasked, which every helper here treats as "no
    /// address".
    /// </summary>
    public static class RoutingQueryResultExtensions
    {
        public static SolraLorAddress ToAddress(this string value)
        {
            return SolraLorAddress.TryParse(value, out SolraLorAddress address)
                ? address
                : SolraLorAddress.FullyMasked;
        }

        public static SolraLorAddress GetAddress(this RoutingQueryResult rout)
        {
            return rout.AddressString.ToAddress();
        }

        /// <summary>
        /// Returns null without consulting the manager when the address string does not parse or
        /// parses to a fully masked address.
        /// </summary>
        public static SolraLorDomain GetDomain(this RoutingQueryResult rout, SolraLorDomainsManager manager)
        {
            var targetAddr = rout.GetAddress();

            if (targetAddr.IsFullyMasked)
            {
            	return null;
            }

            return manager.GetDomain(targetAddr);
        }

        /// <summary>
        /// Follows a result down while it nests exactly one result, and gives the last one: the
        /// same result for one that nests none or several.
        /// </summary>
        public static RoutingQueryResult GetMostNestedFromLinearTree(this RoutingQueryResult result)
        {
            if (result == null)
            {
                return null;
            }

            while (result.Nested != null && result.Nested.Count == 1)
            {
                result = result.Nested[0];
            }

            return result;
        }

        /// <summary>
        /// Lazy: results are parsed on enumeration, and those without a usable address are dropped.
        /// </summary>
        public static IEnumerable<SolraLorAddress> GetAddresses(this IEnumerable<RoutingQueryResult> routingQueryResults)
        {
            return routingQueryResults
                .Select(r => r.GetAddress())
                .Where(a => !a.IsFullyMasked);
        }
    }
}
