/*
 * Extension helpers that decide which domains routing can use and count how many routing targets a
 * subject map spans. A domain counts as routable when its address is a component, or when it is an
 * IO address that the DomainsManager reports as having at least one sub-domain. WhereRoutable
 * applies that test to a sequence, and CountSubDomains walks the domains of a SubjectDomainMap,
 * asking the same manager for each domain's sub-domains.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Properties;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Utils;

namespace PRIRORA.RoutingEngine.ClientServices
{
    internal static class DomainExtensions
    {
        /// <summary>
        /// Returns false for a null domain instead of throwing, so WhereRoutable can pass elements
        /// straight through.
        /// </summary>
        public static bool IsRoutable(this Domain domain, DomainsManager domainsManager)
        {
            if (domain == null)
            {
                return false;
            }
            Address address = domain.Address;
            // Because && binds tighter than ||, a component address returns true without querying
            // the manager, and only IO addresses trigger the sub-domain lookup.
            return address.IsComponent ||
                   address.IsIO && domainsManager.GetSubDomains(address).Any();
        }

        public static IEnumerable<Domain> WhereRoutable(this IEnumerable<Domain> domains,
                                                            DomainsManager domainsManager)
        {
            // A null sequence yields an empty sequence. The filter is deferred, so the manager is
            // consulted only when the result is enumerated.
            return domains == null
                       ? Enumerable.Empty<Domain>()
                       : domains.Where(v => v.IsRoutable(domainsManager));
        }

        /// <summary>
        /// The running total is accumulated: each step adds the current domain's sub-domain
        /// count, or 1 when it has none. For counts 3 then 2 the result is 5, for 3 then 0 it is 4.
        /// The cast to ushort truncates counts above 65535.
        /// </summary>
        public static ushort CountSubDomains(this DomainsManager domainsManager, SubjectDomainMap map)
        {
            return
                (ushort)
                (map == null
                     ? 0
                     : map.Domains.Aggregate(0, (v, w) =>
                                                              {
                                                                  var subDomains =
                                                                      domainsManager.GetSubDomains(w.Address);
                                                                  if (subDomains.Length > 0)
                                                                  {
                                                                      return v + subDomains.Length;
                                                                  }
                                                                  return v + 1;
                                                              }));
        }
    }
}
