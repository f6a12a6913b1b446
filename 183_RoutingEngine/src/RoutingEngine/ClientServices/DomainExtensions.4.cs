/*
 * Extension helpers that decide which domains can be expanded and count how many domains result
 * from expanding a map by one level. Both rely on DomainsManager.GetSubDomains with Undefined
 * style and signal filters.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace RoutingEngine.ClientServices
{
	internal static class DomainExtensions
	{
		public static bool IsExpandable(this Domain domain, DomainsManager domainsManager)
		{
			if (domain == null)
			{
				return false;
			}
			Address address = domain.Address;
			// A component address is always expandable, and an I/O address only when it has at
			// least one subdomain; any other address, or a null domain, is not expandable.
			return address.IsComponent || (address.IsIO && domainsManager.GetSubDomains(address, NetworkTypes.RoutingAssignerArgs.IoStyle.Undefined, Signals.Undefined).Any());
		}

		public static IEnumerable<Domain> WhereExpandable(this IEnumerable<Domain> domains, DomainsManager domainsManager)
		{
			if (domains == null)
			{
				return Enumerable.Empty<Domain>();
			}
			return domains.Where(xt => xt.IsExpandable(domainsManager));
		}

		public static ushort CountSubDomains(this DomainsManager domainsManager, SubjectDomainMap map)
		{
			if (map == null)
			{
				return 0;
			}
			// Each domain contributes its subdomain count, or 1 if it has none; for example,
			// domains with 3 and 0 subdomains give 4, and the int total is then narrowed to
			// ushort.
			return (ushort)map.Domains.Aggregate(0, (count, domain) =>
			{
				Domain[] subDomains = domainsManager.GetSubDomains(domain.Address, NetworkTypes.RoutingAssignerArgs.IoStyle.Undefined, Signals.Undefined);
				if (subDomains.Length <= 0)
				{
					return count + 1;
				}
				return count + subDomains.Length;
			});
		}
	}
}
