using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Routing.ViewModels;

namespace Routing.ViewModels
{
	/// <summary>
	/// Provides a set of static methods for querying <see cref="ListSelectionChange{T}"/> objects.
	/// </summary>
	internal static class ListSelectionChangeExtensions
	{
		/// <summary>
		/// Determine if the <see cref="ListSelectionChange{T}.TargetList"/> of <paramref name="change"/>
		/// is a child of a selected batch group with more than one child domain.
		/// </summary>
		/// <param name="change"><see cref="ListSelectionChange{T}"/> of the list to test.</param>
		public static bool TargetListIsChildOfBatchGroup(this ListSelectionChange<RoutingQueryResultViewModel> change)
		{
			// The first list has no parent, so it can never sit under a batch group.
			if (!change.TargetListHasParent)
			{
				return false;
			}

			// Only the first selected parent counts; with no selected parent the answer is false.
			var parent = change.ParentList.FirstOrDefault(_ => _.IsSelected);
			if (parent == null)
			{
				return false;
			}

			// A batch group with zero or one child domain, or a null child domain list, does not
			// count.
			return (parent.MostNestedWrappedQueryResult.Arrangement == Arrangement.BatchGroup) &&
				((parent.ChildDomains != null) && (parent.ChildDomains.Count > 1));
		}
		
		/// <summary>
		/// Resolve ambiguity when more than two results are selected in the target list.
		/// </summary>
		/// <param name="change">The selection change of the target list.</param>
		/// <param name="address">The <see cref="Address"/> whose results stay selected.</param>
		public static void Disambiguate(this ListSelectionChange<RoutingQueryResultViewModel> change, Address address)
		{
			// Up to two selected results are left alone; only a third selection triggers clearing.
			if (change.TargetList.Count(_ => _.IsSelected) > 2)
			{
				RemoveAmbiguousSelections(change, address);
			}
		}

		/// <summary>
		/// Deselect results that were not just added and whose address differs from <paramref name="address"/>.
		/// </summary>
		/// <param name="change">The selection change of the target list.</param>
		/// <param name="address">The <see cref="Address"/> whose results stay selected.</param>
		public static void RemoveAmbiguousSelections(this ListSelectionChange<RoutingQueryResultViewModel> change, Address address)
		{
			// Results added by this change always stay selected, as do results whose innermost
			// address equals address.
			var ambiguousSelections =
				change.TargetList
				.Where(_ => _.IsSelected)
				.Where(_ => !change.IsAdded(_))
				.Where(_ => !_.MostNestedWrappedQueryResult.Address.Equals(address));

			// Setting IsSelected during enumeration is fine here because the filter reads state
			// per item and nothing is removed from TargetList.
			foreach (var _ in ambiguousSelections)
			{
				_.IsSelected = false;
			}
		}
	}
}
