namespace PRIRORA.Routing.ViewModels.MelleNor
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A node of the XY routing grid's source or destination domain menu (written from its callers,
	/// 258's grid control): a branch holds further nodes, a leaf is a domain the grid can show
	/// (<see cref="XyRoutableDomainsLeafViewModel"/>). Nodes are equal when they stand for the same
	/// address, so a menu built from refreshed results still finds the selected domain.
	/// </summary>
	public abstract class XyRoutableDomainsViewModel
	{
		protected XyRoutableDomainsViewModel(RoutingQueryResultViewModel domain, string parentDisplayName)
		{
			Domain = domain;
			DisplayName = domain.MostNestedWrappedQueryResult.DisplayName;
			ExtendedDisplayName = string.IsNullOrEmpty(parentDisplayName) ? DisplayName : parentDisplayName + " " + DisplayName;
		}

		/// <summary>
		/// The query result the node stands for.
		/// </summary>
		public RoutingQueryResultViewModel Domain { get; private set; }

		public string DisplayName { get; private set; }

		/// <summary>
		/// The name with its parent's in front.
		/// </summary>
		public string ExtendedDisplayName { get; private set; }

		/// <summary>
		/// The nodes below this one.
		/// </summary>
		public abstract IEnumerable<XyRoutableDomainsViewModel> Nested { get; }

		/// <summary>
		/// This node and every node below it, parents first.
		/// </summary>
		public List<XyRoutableDomainsViewModel> DeepTraversalToList()
		{
			return new[] { this }.Concat(Nested.SelectMany(nested => nested.DeepTraversalToList())).ToList();
		}

		/// <summary>
		/// A branch for a result whose children have children of their own, a leaf otherwise.
		/// </summary>
		public static XyRoutableDomainsViewModel Build(RoutingQueryResultViewModel domain, string parentDisplayName = null)
		{
			if (domain.Any(child => child.Any()))
			{
				return new XyRoutableDomainsBranchViewModel(domain, parentDisplayName);
			}

			return new XyRoutableDomainsLeafViewModel(domain, parentDisplayName);
		}

		public override bool Equals(object obj)
		{
			var other = obj as XyRoutableDomainsViewModel;
			return other != null && other.GetType() == GetType()
				&& other.Domain.MostNestedWrappedQueryResult.AddressString == Domain.MostNestedWrappedQueryResult.AddressString;
		}

		public override int GetHashCode()
		{
			return (Domain.MostNestedWrappedQueryResult.AddressString ?? string.Empty).GetHashCode();
		}
	}
}
