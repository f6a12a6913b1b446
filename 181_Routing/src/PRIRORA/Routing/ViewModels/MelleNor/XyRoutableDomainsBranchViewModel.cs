namespace PRIRORA.Routing.ViewModels.MelleNor
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A node of the XY grid's domain menu that holds further nodes (written from its callers, 258's
	/// grid control).
	/// </summary>
	public class XyRoutableDomainsBranchViewModel : XyRoutableDomainsViewModel
	{
		private readonly List<XyRoutableDomainsViewModel> nested;

		public XyRoutableDomainsBranchViewModel(RoutingQueryResultViewModel domain, string parentDisplayName)
			: base(domain, parentDisplayName)
		{
			nested = domain.Where(child => !child.IsHidden).Select(child => Build(child, DisplayName)).ToList();
		}

		public override IEnumerable<XyRoutableDomainsViewModel> Nested
		{
			get { return nested; }
		}
	}
}
