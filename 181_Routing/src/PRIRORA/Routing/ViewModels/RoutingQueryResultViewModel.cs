using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UIFramework;

namespace PRIRORA.Routing.ViewModels
{
	/// <summary>
	/// A node of a query's results tree. A chain of nested results that collapse into one another
	/// (<see cref="RoutingQueryResult.Collapse" />) is one node, ordered from the least nested to the
	/// most nested; the node's children are built from the most nested result's children and it
	/// enumerates them.
	/// </summary>
	public class RoutingQueryResultViewModel : ViewModel, IEnumerable<RoutingQueryResultViewModel>
	{
		private readonly RoutingQueryResult[] queryResults;

		private readonly bool parentIsHidden;

		private bool isSelected;

		/// <summary>
		/// Builds the node and its whole subtree; with collapse off each result is a node of its own.
		/// </summary>
		public RoutingQueryResultViewModel(RoutingQueryResult queryResult, bool collapse = true)
			: this(queryResult, collapse, false)
		{
		}

		private RoutingQueryResultViewModel(RoutingQueryResult queryResult, bool collapse, bool parentIsHidden)
		{
			this.parentIsHidden = parentIsHidden;
			queryResults = collapse ? RoutingQueryResult.Collapse(queryResult).ToArray() : new[] { queryResult };

			// A most nested result without a list of children leaves the node without child domains.
			var nested = MostNestedWrappedQueryResult.Nested;
			ChildDomains = nested != null ? nested.Select(child => new RoutingQueryResultViewModel(child, collapse, IsHidden)).ToList() : null;
		}

		public RoutingQueryResult MostNestedWrappedQueryResult
		{
			get { return queryResults[queryResults.Length - 1]; }
		}

		/// <summary>
		/// The first result of the chain the node stands for (written from its caller, the XY
		/// grid's LabelHelpers, as the part's other copies of the node hold it).
		/// </summary>
		public RoutingQueryResult LeastNestedWrappedQueryResult
		{
			get { return queryResults[0]; }
		}

		/// <summary>
		/// The first result's label, else its display name.
		/// </summary>
		public string Label
		{
			get { return LeastNestedWrappedQueryResult.Label ?? LeastNestedWrappedQueryResult.DisplayName; }
		}

		public List<RoutingQueryResultViewModel> ChildDomains { get; private set; }

		/// <summary>
		/// Hidden when the parent node is hidden or any of the wrapped results is.
		/// </summary>
		public bool IsHidden
		{
			get { return parentIsHidden || queryResults.Any(queryResult => queryResult.IsHidden); }
		}

		/// <summary>
		/// True when any of the wrapped results is routed to anything (written for 258's XY grid,
		/// which lights a destination's row header by it).
		/// </summary>
		public bool AnyIsRouted
		{
			get { return queryResults.Any(queryResult => queryResult.AnyIsRouted); }
		}

		/// <summary>
		/// True when the query's subject cannot be routed to the node (the XY grid's restricted
		/// destination: NetworkTypes' result carries no other restriction).
		/// </summary>
		public bool IsRestricted
		{
			get { return !MostNestedWrappedQueryResult.SubjectIsRoutable; }
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				if (isSelected == value) return;
				isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		/// <summary>
		/// True when one of the wrapped results has the address of the given result.
		/// </summary>
		/// <summary>
		/// The chain of results the node stands for, from the first to the most nested.
		/// </summary>
		public IEnumerable<RoutingQueryResult> WrappedQueryResults
		{
			get { return queryResults; }
		}

		internal bool Wraps(RoutingQueryResult queryResult)
		{
			return queryResults.Any(wrapped => wrapped.AddressString == queryResult.AddressString);
		}

		public IEnumerator<RoutingQueryResultViewModel> GetEnumerator()
		{
			var childDomains = ChildDomains;
			return childDomains != null ? childDomains.GetEnumerator() : Enumerable.Empty<RoutingQueryResultViewModel>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			return queryResults[0].ToString();
		}
	}
}
