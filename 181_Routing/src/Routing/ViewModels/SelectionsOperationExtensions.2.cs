/*
 * Extension methods that apply selection rules to an operation over result view models, using the
 * neighbouring lists the operation exposes. One method tests whether the selected parent of the
 * target list has a contiguous arrangement and more than one child domain. The other two limit the
 * selection by clearing older selections that do not match a given address.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.ViewModels;
using System;
using System.Linq;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
    internal static class SelectionsOperationExtensions
    {
        public static bool IsInMultiChildAndGate(this SelectionsOperation<RoutingQueryResultViewModel> selectionsOperation)
        {
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

            // The top list has no parent, so it never qualifies.
            if (!selectionsOperation.TargetListHasParent) return false;

            // Only the first selected parent is examined.
            RoutingQueryResultViewModel selectedParent = selectionsOperation.ParentList.FirstOrDefault(
              m => m.IsSelected);
            if (selectedParent == null) return false;

            if (selectedParent.MostNestedWrappedQueryResult.Arrangement != PRIRORA.NetworkTypes.IODevice.Arrangement.Contiguous)
                return false;

            var childDomains = selectedParent.ChildDomains;
            return childDomains != null && childDomains.Count > 1;
        }

        public static void LimitSelection(this SelectionsOperation<RoutingQueryResultViewModel> selectionsOperation, Address address)
        {
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
            // Up to two selected items are left alone. With three selected, for example one just
            // added, one at the address and one older item, only the older one is deselected.
            if (selectionsOperation.TargetList.Count(m => m.IsSelected) > 2)
            {
                selectionsOperation.DeselectOthers(address);
            }
        }

        public static void DeselectOthers(this SelectionsOperation<RoutingQueryResultViewModel> selectionsOperation, Address address)
        {
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
            // Items added by this operation and items whose result is at the given address stay
            // selected.
            foreach (RoutingQueryResultViewModel selectedResult in selectionsOperation.TargetList.Where(
                m => m.IsSelected).Where(m => !selectionsOperation.WasAdded(m)).Where(
                m => !m.MostNestedWrappedQueryResult.GetAddress().Equals(address)))
            {
                selectedResult.IsSelected = false;
            }
        }
    }
}
