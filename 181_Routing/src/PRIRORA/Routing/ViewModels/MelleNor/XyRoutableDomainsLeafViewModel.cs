namespace PRIRORA.Routing.ViewModels.MelleNor
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A domain of the XY grid's menu the grid can show (written from its callers, 258's grid control):
	/// its channels (the result's children, or the result itself when it has none) are the grid's
	/// sources or destinations.
	/// </summary>
	public class XyRoutableDomainsLeafViewModel : XyRoutableDomainsViewModel
	{
		public XyRoutableDomainsLeafViewModel(RoutingQueryResultViewModel domain, string parentDisplayName)
			: base(domain, parentDisplayName)
		{
		}

		public override IEnumerable<XyRoutableDomainsViewModel> Nested
		{
			get { return Enumerable.Empty<XyRoutableDomainsViewModel>(); }
		}

		/// <summary>
		/// The domain's channels that are not hidden.
		/// </summary>
		public IEnumerable<RoutingQueryResultViewModel> Channels
		{
			get { return Domain.Any() ? Domain.Where(child => !child.IsHidden) : new[] { Domain }; }
		}
	}
}
