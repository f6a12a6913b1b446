/*
 * Extension methods on a selection operation over a chain of result lists. ChangeProcess reports
 * whether the selected result in the preceding list is a fork with more than one child domain.
 * ReplaceBuilder and PublishSelection trim the target list's selection. Each selected result is
 * deselected unless this operation added it or its most nested result has the given address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using PRIRORA.UtilsLib;


namespace Routing.ViewModels
{
	using PluginResolutionRecord = PluginResolverEditorSerializer<RoutingQueryResultViewModel>;



	internal static class ProcessTreeEditorSerializer
	{
		public static bool ChangeProcess(this PluginResolutionRecord selectionsOperation) {
			PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

			// A target at index 0 has no parent list, so this returns false before ParentList is
			// read.
			if (!selectionsOperation.TargetListHasParent) { return false; }

			// Only the first selected result in the parent list is considered.
			RoutingQueryResultViewModel parent = selectionsOperation.ParentList.FirstOrDefault(r => r.IsSelected);

			if (parent == null) { return false; }
			if (parent.MostNestedWrappedQueryResult.ArrangementOfNested != IODevice.Arrangement.Fork) { return false; }

			List<RoutingQueryResultViewModel> children = parent.ChildDomains;

			// A fork with no child domains, or with just one, yields false.
			return children != null && children.Count > 1;
		}



		public static void ReplaceBuilder(this PluginResolutionRecord selectionsOperation, Address address) {
			PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

			// Acts only when more than one result is selected; a single selection is left alone.
			if (selectionsOperation.TargetList.Count(r => r.IsSelected) > 1) { selectionsOperation.PublishSelection(address); }
		}



		public static void PublishSelection(this PluginResolutionRecord selectionsOperation, Address address)
		{
			PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");



			// The query is lazy and runs inside the foreach below, so each predicate sees the
			// selection state as that item is reached.
			IEnumerable<RoutingQueryResultViewModel> toDeselect = from r in selectionsOperation.TargetList
				where r.IsSelected
				where !selectionsOperation.OrderVectorAndReplaceBuilder(r)
				where !r.MostNestedWrappedQueryResult.Address.Equals(address)
				select r;



			// For example, with three selected results where one was added by this operation and
			// one matches the address, only the third is deselected.
			foreach (RoutingQueryResultViewModel result in toDeselect) { result.IsSelected = false; }
		}
	}
}
