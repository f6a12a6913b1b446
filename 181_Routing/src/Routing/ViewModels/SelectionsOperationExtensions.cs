/*
 * Applies routing-specific selection rules to a SelectionsOperation over
 * RoutingQueryResultViewModel lists, by inspecting the parent list's selection and trimming
 * selections in the live target list.
 */
#region

using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;

#endregion

namespace Routing.ViewModels
{
	internal static class SelectionsOperationExtensions
	{
		public static Boolean ParentSelectionHasMultipleChildDomains(this SelectionsOperation<RoutingQueryResultViewModel> selectionsOperation)
		{
			PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
			// The result is true only if a parent exists, its first selected item is arranged as
			// SubChannels, and that item has more than one child domain; failing any step gives
			// false.
			if (selectionsOperation.TargetListHasParent == false) return false;
			var selectedParent = selectionsOperation.ParentList.FirstOrDefault(item => item.IsSelected);
			if (selectedParent == null) return false;
			if (selectedParent.MostNestedWrappedQueryResult.ArrangementOfNested != IODevice.Arrangement.SubChannels) return false;
			var childDomains = selectedParent.ChildDomains;
			return childDomains != null && childDomains.Count > 1;
		}

		public static void DeselectOthersIfTooManySelected(
			this SelectionsOperation<RoutingQueryResultViewModel> selectionsOperation, Address address)
		{
			PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
			// Three or more selected items trigger DeselectOthers; with exactly two, nothing
			// changes.
			if (selectionsOperation.TargetList.Count(item => item.IsSelected) > 2) DeselectOthers(selectionsOperation,
			                                                                                         address);
		}

		public static void DeselectOthers(this SelectionsOperation<RoutingQueryResultViewModel> selectionsOperation,
		                                 Address address)
		{
			PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
			// An item stays selected if it is in the operation's target snapshot or its most
			// nested result has the given address; every other selected item in the live target
			// list is deselected.
			foreach (var item in
				selectionsOperation.TargetList.Where(
					candidate => candidate.IsSelected)
					.Where(
						candidate =>
						      selectionsOperation.IsInTargetSelection(candidate) == false)
					.Where(candidate => candidate.MostNestedWrappedQueryResult.Address.Equals(address) == false))
				item.IsSelected = false;
		}
	}
}
