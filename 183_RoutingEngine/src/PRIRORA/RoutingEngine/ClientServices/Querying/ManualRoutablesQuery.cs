/*
 * Runs a query for manually routable domains and returns them as a tree of results. An explicit
 * address scope returns one flat result per address that resolves to a domain. Otherwise the
 * router supplies domains or named groups under the current grouping mode and filters. Each
 * candidate then passes through the filters in BuildDomainResult, which recurses into sub-domains.
 * Groups become unaddressed parent nodes, and branches left empty by the filters disappear.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying;

public class ManualRoutablesQuery : Query
{
	public ManualRoutablesQuery(QuerySubjects subjects, IRoutingContext router)
		: base(subjects, router)
	{
	}

	public override IList<RoutingQueryResult> Run()
	{
		List<RoutingQueryResult> list = new List<RoutingQueryResult>();
		// An explicit address scope bypasses all filters and grouping: every address that resolves
		// to a domain is returned as is. A scope of no addresses (Any, also as a client sends it)
		// or none set leaves the query unscoped.
		if (Filters.AddressingScope != null && Filters.AddressingScope.Addresses != null)
		{
			Address[] addresses = Filters.AddressingScope.Addresses;
			for (int i = 0; i < addresses.Length; i++)
			{
				Domain domain = NetManager.Instance.Domains.GetDomain(addresses[i]);
				if (domain != null)
				{
					RoutingQueryResult routingQueryResult = QueryResultBuilder.BuildDomainResult(domain, new List<RoutingQueryResult>());
					QueryResultBuilder.ApplySubjectRouting(routingQueryResult, domain, base.Subjects);
					list.Add(routingQueryResult);
				}
			}
		}
		else
		{
			foreach (object item in base.Router.GetDomainsOrGroups(GroupingMode, Filters))
			{
				RoutingQueryResult routingQueryResult2 = BuildResult(item);
				if (routingQueryResult2 != null)
				{
					list.Add(routingQueryResult2);
				}
			}
		}
		return list;
	}

	private RoutingQueryResult BuildResult(object item)
	{
		PriroraAssert.Assert(item != null);
		if (item is DomainGroup domainGroup)
		{
			// Group members go through the same filters, WhereNotNull drops the rejected ones, and
			// a group with no survivors is left out entirely.
			List<RoutingQueryResult> list = Enumerable.Select(domainGroup.Domains, BuildDomainResult).WhereNotNull().ToList();
			if (list.Count == 0)
			{
				return null;
			}
			return BuildQueryResultFromDomainGroup(domainGroup, list);
		}
		if (item is Domain domain)
		{
			return BuildDomainResult(domain);
		}
		return null;
	}

	/// <summary>
	/// A group has no single address, so its node carries the fully masked address and no IO style,
	/// and it can be collapsed only when the session flag is not set.
	/// </summary>
	public static RoutingQueryResult BuildQueryResultFromDomainGroup(DomainGroup domainGroup, List<RoutingQueryResult> nestedResults)
	{
		PriroraAssert.Assert(domainGroup != null, "domainGroup != null");
		return new RoutingQueryResult
		{
			AddressString = Address.FullyMasked.ToString(),
			DisplayName = domainGroup.Name,
			IoStyle = IoStyle.None,
			IsOnline = true,
			IsCollapsible = !QuerySessionFlag.IsSet,
			IsHidden = false,
			Arrangement = NetworkTypes.IODevice.Arrangement.Unspecified,
			Nested = nestedResults
		};
	}

	private RoutingQueryResult BuildDomainResult(Domain domain)
	{
		if (!base.Filters.FilterByAddress(domain))
		{
			return null;
		}
		if (!base.Filters.FilterBySignalCompatibility(domain as ICarriesSignals))
		{
			return null;
		}
		// The sample rate is passed as a callback over this one domain, so computing it is left to
		// the filter.
		if (!base.Filters.IsSampleRateCompatible(() => NetManager.Instance.GetCommonAudioSampleRate(new[] { domain })))
		{
			return null;
		}
		if (!base.Filters.FilterByLayer(domain))
		{
			return null;
		}
		// A domain whose redirector original is a different object is rejected, so redirected
		// copies never appear beside their originals.
		if (!ReferenceEquals(Query.DomainsManager.Redirector.GetOriginalDomain(domain.Address), domain))
		{
			return null;
		}
		if (!base.Filters.FilterByTags(domain))
		{
			return null;
		}
		// Sub-domains are fetched with the filter's IO style and then filtered recursively by this
		// same method.
		Domain[] subDomains = Query.DomainsManager.GetSubDomains(domain.Address, base.Filters.IOStyle);
		List<RoutingQueryResult> list = new List<RoutingQueryResult>();
		foreach (Domain item in subDomains)
		{
			RoutingQueryResult routingQueryResult = BuildDomainResult(item);
			if (routingQueryResult != null)
			{
				list.Add(routingQueryResult);
			}
		}
		// When no child survives, a component is kept as a leaf, while any other domain returns
		// null, so containers emptied by the filters vanish.
		if (list.Count == 0)
		{
			if (!domain.Address.IsComponent)
			{
				return null;
			}
		}
		RoutingQueryResult result = QueryResultBuilder.BuildDomainResult(domain, list);
		QueryResultBuilder.ApplySubjectRouting(result, domain, base.Subjects);
		return result;
	}
}
