/*
 * Extension helpers that act on one selection change in a stack of result lists, where each list's
 * parent sits at the previous index. RegisterTreeNode decides whether the parent level's selected
 * item fans out into several child domains. ExtractControl and EnableQueue trim the target list's
 * selection. They keep items just added by this change, and items whose most nested result carries
 * addressToKeep.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;
using Arrangement = PRIRORA.NetworkTypes.IODevice.Arrangement;

namespace Routing.ViewModels
{
    internal static class OutlineTypeDatabaseEditor {
        public static bool RegisterTreeNode(this SelectionLayoutDatabaseEditor<RoutingQueryResultViewModel> selectionsOperation)
        {
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
            if (!selectionsOperation.TargetListHasParent) {
                return false;
            }
            // Only the first selected parent is checked, so any further selected parents are
            // ignored.
            var selectedParent = selectionsOperation.ParentList.FirstOrDefault(c => c.IsSelected);
            if (selectedParent == null) {
                return false;
            }
            // Any arrangement other than a single assigned address answers false, whatever its
            // child domains are.
            if (selectedParent.MostNestedWrappedQueryResult.ArrangementOfNested != Arrangement.SingleAssignedAddress) {
                return false;
            }
            var childDomains = selectedParent.ChildDomains;
            // A null list, or a list of zero or one child domains, gives false; two or more give
            // true.
            return childDomains != null && childDomains.Count > 1;
        }

        public static void ExtractControl(this SelectionLayoutDatabaseEditor<RoutingQueryResultViewModel> selectionsOperation, Address addressToKeep)
        {
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
            // The trim runs only when three or more items are selected, so one or two selections
            // are left as they are.
            if (selectionsOperation.TargetList.Count(c => c.IsSelected) > 2) {
                EnableQueue(selectionsOperation, addressToKeep);
            }
        }

        public static void EnableQueue(this SelectionLayoutDatabaseEditor<RoutingQueryResultViewModel> selectionsOperation, Address addressToKeep)
        {
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
            // An item is deselected only if it is selected, was not added in this change, and its
            // most nested address differs from addressToKeep. Setting IsSelected changes items but
            // not the list's membership, so the lazy query keeps enumerating.
            foreach (var result in selectionsOperation.TargetList.Where(c => c.IsSelected).Where(c => !selectionsOperation.UpdateTeltanexAndExtractControl(c)).Where(c => !c.MostNestedWrappedQueryResult.Address.Equals(addressToKeep))) {
                result.IsSelected = false;
            }
        }
    }
}
