/*
 * Selection helpers for changes to lists of routing query result view models. One helper tests
 * whether the selected entry in the parent list is a listener with more than one child domain. The
 * others clear the selection of target-list items that this change did not add and whose most
 * nested result has a different address.
 */
namespace Routing.ViewModels
{
	using System.Linq;
	using PRIRORA.SolraLor;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Routing.ViewModels;

	internal static class SelectionChangeExtensions
	{
		public static bool SelectedParentHasSeveralChildDomains(this SelectionChange<RoutingQueryResultViewModel> change)
		{
			// A top-level target has no parent list, and returning here avoids reading the null
			// ParentList.
			if(change.TargetListHasParent == false)
				return false;

			// Only the first selected item in the parent list is considered.
			RoutingQueryResultViewModel selectedParent = change.ParentList.FirstOrDefault(
				item=>item.IsSelected);

			if(selectedParent == null)
				return false;

			if(selectedParent.MostNestedWrappedQueryResult.Arrangement != IODevice.Arrangement.Listener)
				return false;

			return selectedParent.ChildDomains != null && selectedParent.ChildDomains.Count > 1;
		}

		public static void DeselectOthersIfSeveralSelected(
			this SelectionChange<RoutingQueryResultViewModel>			change,
			Address														address)
		{
			// Acts only when more than one item is selected; with a single selection nothing is
			// deselected.
			if(change.TargetList.Count(item=>item.IsSelected) > 1)
			{
				change.DeselectOthers(address);
			}
		}

		public static void DeselectOthers(
			this SelectionChange<RoutingQueryResultViewModel>			change,
			Address														address)
		{
			// Items added by this change, and items whose most nested result matches the given
			// address, stay selected; every other selected item is deselected.
			foreach(RoutingQueryResultViewModel item in
				from candidate in change.TargetList
				where candidate.IsSelected
				where !change.WasAdded(candidate)
				where !candidate.MostNestedWrappedQueryResult.Address.Equals(address)
				select candidate)
			{
				item.IsSelected = false;
			}
		}
	}
}
