/*
 * Selection rules for a change to routing result view models, reading lists through the change.
 */
namespace Routing.ViewModels
{
	using PRIRORA.SolraLor;
	using System.Linq;
	using PRIRORA.Routing.ViewModels;

	internal static class ListSelectionChangeExtensions
	{
		public static bool ParentSelectionHasMultipleChildDomains(this ListSelectionChange<RoutingQueryResultViewModel> change)
		{
			// True only when a parent list exists, its first selected item has Flat arrangement,
			// and that item has more than one child domain.
			if (!change.TargetListHasParent) { return false; } var selectedParent = change.ParentList.FirstOrDefault(
				x => x.IsSelected); if (selectedParent == null) { return false; } if (selectedParent.MostNestedWrappedQueryResult.Arrangement
					   != PRIRORA.NetworkTypes.IODevice.Arrangement.Flat) { return false; } var childDomains = selectedParent.ChildDomains; return childDomains != null && childDomains.Count > 1;
		}

		public static void DeselectOthersIfMoreThanTwoSelected(this ListSelectionChange<RoutingQueryResultViewModel> change, Address address)
		{
			if (change.TargetList.Count(x => x.IsSelected) > 2) { DeselectOthers(change, address); }
		}

		public static void DeselectOthers(this ListSelectionChange<RoutingQueryResultViewModel> change, Address address)
		{
			// Keeps items this change added and the item at the given address; e.g. with three
			// selected, one just added and one matching, the third is deselected.
			foreach (var result in change.TargetList.Where(x => x.IsSelected).Where(x => !change.WasAdded(x)).Where(x => !x.MostNestedWrappedQueryResult.Address.Equals(address))) { result.IsSelected = false; }
		}
	}
}
