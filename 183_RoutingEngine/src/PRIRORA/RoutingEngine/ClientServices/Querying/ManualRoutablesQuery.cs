using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying;

public class ManualRoutablesQuery : Query
{
	public ManualRoutablesQuery(QuerySubjects subjects, PRIRORA.RoutingEngine.ClientServices.Querying.Router router)
		: base(subjects, router)
	{
	}

	public override IList<RoutingQueryResult> Run()
	{
		List<RoutingQueryResult> list = new List<RoutingQueryResult>();
		// An explicit address scope bypasses all filters and grouping: every address that resolves
		// to a domain is returned as is.
		if (!ReferenceEquals(Filters.AddressingScope, AddressingScope.Any))
		{
			Address[] addresses = Filters.AddressingScope.Addresses;
			for (int i = 0; i < addresses.Length; i++)
			{
				Domain domain = NetManager.Instance.Domains.GetDomain(addresses[i]);
				if (domain != null)
				{
					RoutingQueryResult routingQueryResult = LineLayoutDriveConverter.CheckComponent(domain, new List<RoutingQueryResult>());
					DiskTypeDriveConverter.AddCommand(routingQueryResult, domain, base.Subjects);
					list.Add(routingQueryResult);
				}
			}
		}
		else
		{
			foreach (object item in ReferenceManagerDriveConverter.CheckComponent(base.Router, GroupingMode, Filters))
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
			// A group whose members are all filtered out is dropped instead of being shown empty.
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

	public static RoutingQueryResult BuildQueryResultFromDomainGroup(DomainGroup domainGroup, List<RoutingQueryResult> nestedResults)
	{
		PriroraAssert.Assert(domainGroup != null, "domainGroup != null");
		// Groups have no network address, so a fully masked one is used and the group is always
		// shown online and complete.
		return new RoutingQueryResult
		{
			Address = Address.FullyMasked,
			DisplayName = domainGroup.Name,
			IoStyle = RoutingAssignerArgs.IoStyle.NotDefined,
			IsOnline = true,
			IsCollapsible = !LineLayoutDriveConverter.nameToken,
			IsHidden = false,
			ArrangementOfNested = IODevice.Arrangement.Explicit,
			Nested = nestedResults,
			IsComplete = true,
			IsRestricted = false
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
		// The sample rate is passed as a delegate, so it is only looked up if this filter needs
		// it.
		if (!base.Filters.FilterByAudioSampleRate(() => NetManager.Instance.GetGoverningAudioSampleRate(domain)))
		{
			return null;
		}
		if (!base.Filters.FilterByLayer(domain))
		{
			return null;
		}
		// Redirected aliases are skipped so each domain appears once, under its original address.
		if (!ReferenceEquals(Query.DomainsManager.Redirector.GetOriginalDomain(domain.Address), domain))
		{
			return null;
		}
		if (!base.Filters.FilterByAdditionalQueryFilters(domain))
		{
			return null;
		}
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
		// A non-component with no surviving children is pruned; a component is kept even when it
		// has none.
		if (list.Count == 0)
		{
			if (!domain.Address.IsComponent)
			{
				return null;
			}
		}
		RoutingQueryResult result = LineLayoutDriveConverter.CheckComponent(domain, list);
		DiskTypeDriveConverter.AddCommand(result, domain, base.Subjects);
		return result;
	}
}
