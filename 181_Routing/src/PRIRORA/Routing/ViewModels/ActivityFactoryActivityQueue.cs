/*
 * Keeps one selection change on one list of an indexed chain of lists within allowed bounds, and
 * trims or tests selections in routing result lists. ActivityFactoryActivityQueue holds the
 * highest list index and the lookup from index to list, and BuildAssistant wraps an added/removed
 * pair into an OptionsTokenActivityQueue tied to it. The extension methods then read that change,
 * its target list and its parent list to decide on deselection or on a parallel parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;



namespace PRIRORA.Routing.ViewModels
{
	internal sealed class ActivityFactoryActivityQueue<T0>
	{
		private readonly int maxListIndex;
		private readonly Func<int, IList<T0>> getListByIndex;

		public ActivityFactoryActivityQueue(int maxListIndex, Func<int, IList<T0>> getListByIndex)
		{
			 this.maxListIndex = maxListIndex;
			 this.getListByIndex = getListByIndex;
		}

		public int MaxListIndex => maxListIndex;

		public Func<int, IList<T0>> GetListByIndex => getListByIndex;

		/// <summary>
		/// Accepts indexes 0 through MaxListIndex inclusive, so with MaxListIndex 2 an index of -1
		/// or 3 throws. The added and removed lists are stored by reference, not copied.
		/// </summary>
		public OptionsTokenActivityQueue<T0> BuildAssistant(int indexOfTargetList, IList<T0> added, IList<T0> removed)
		{
			if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex)
			{
				throw new ArgumentOutOfRangeException("indexOfTargetList");
			}
			return new OptionsTokenActivityQueue<T0>(indexOfTargetList, added, removed, this);
		}
	}

	internal static class PartitionInfoActivityQueue
	{
		public static bool PublishDeployment(this OptionsTokenActivityQueue<RoutingQueryResultViewModel> selectionsOperation)
		{
			PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
			// List 0 has no parent list, so a change there is never reported.
			if (!selectionsOperation.TargetListHasParent)
			{
				return false;
			}
			var result = selectionsOperation.ParentList.FirstOrDefault(x => x.IsSelected);
			if (result == null)
			{
				return false;
			}
			// The first selected parent item counts only if its most nested wrapped result
			// arranges its children in parallel.
			if (result.MostNestedWrappedQueryResult.ArrangementOfNested != IODevice.Arrangement.Parallel)
			{
				return false;
			}
			return result.ChildDomains != null && result.ChildDomains.Count > 1;
		}

		public static void FindStore(this OptionsTokenActivityQueue<RoutingQueryResultViewModel> selectionsOperation, Address address)
		{
			PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
			// Trimming starts only once more than two items are selected; with two or fewer the
			// selection stays as it is.
			if (selectionsOperation.TargetList.Count(x => x.IsSelected) > 2)
			{
				BuildAssistant(selectionsOperation, address);
			}
		}

		public static void BuildAssistant(this OptionsTokenActivityQueue<RoutingQueryResultViewModel> selectionsOperation, Address address)
		{
			PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

			// Keeps items this change added and items at the given address; e.g. with selected {p
			// added, q, r} and address equal to q's, only r is deselected.
			foreach (var x in selectionsOperation.TargetList.Where(item => item.IsSelected).Where(item => !selectionsOperation.AllocateStoreAndFindStore(item)).Where(item => !item.MostNestedWrappedQueryResult.Address.Equals(address)))
			{
				x.IsSelected = false;
			}
		}
	}
}
