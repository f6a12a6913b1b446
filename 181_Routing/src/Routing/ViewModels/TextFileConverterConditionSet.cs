/*
 * Records one selection change on one list in a SelectionListSet chain and answers questions about
 * it. It reports whether anything changed, the latest added item, what was added or removed, and
 * the target, parent (index − 1) and child (index + 1) lists. The extension methods apply
 * selection rules for RoutingQueryResultViewModel items. One checks whether the selected parent is
 * a combiner with several child domains; the others deselect the target list's older selections,
 * apart from those at a given address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.Routing.ViewModels;

namespace Routing.ViewModels
{
    internal sealed class SelectionsOperation<T>
        : DisposableObject
    {
        private readonly int indexOfTargetList;
        private SelectionListSet<T>
            listSet;
        private IList<T> added;
        private IList<T> removed;
        internal SelectionsOperation(int indexOfTargetList, IList<T>
            added, IList<T> removed,
            SelectionListSet<T> listSet)
        {
            this.indexOfTargetList = indexOfTargetList;
            this.added = added;
            this.removed = removed;
            this.listSet = listSet;
            // A pure removal counts as no change.
            if (added.Count == 0 && removed.Count > 0)
            {
                RepresentsAnyChange = false;
                return;
            }

            // Equal counts with every added item also in removed count as no change. For example,
            // added [a] with removed [a] gives false, and added [a] with removed [b] gives true.
            // Two empty lists give false, and any other case, such as added [a, b] with removed
            // [], gives true.
            if (added.Count == removed.Count)
            {
                if (added.Count == 0 ||
                    added.All(removed.Contains))
                {
                    RepresentsAnyChange = false;
                    return;
                }
            }

            RepresentsAnyChange = true;
        }
        public bool RepresentsAnyChange
        {
            get
            {
                return representsAnyChange;
            }
            private set
            {
                representsAnyChange = value;
            }
        }
        public T MostRecentSelection
        {
            get
            {
                // Returns the last item in added, or default(T), which is null for reference
                // types, when nothing was added.
                return added.Count > 0
                    ? added[
                        added.Count - 1]
                    : default(T);
            }
        }
        public int IndexOfTargetList
        {
            get
            {
                return indexOfTargetList;
            }
        }
        public IList<T> TargetList
        {
            get
            {
                // Resolved through the set's callback on every read, not cached.
                return listSet.GetListByIndex(indexOfTargetList);
            }
        }
        public bool TargetListIsValid
        {
            get
            {
                IList<T> e = TargetList;
                return e != null && e.Count > 0;
            }
        }
        public bool TargetListHasParent
        {
            get
            {
                // Only index 0 lacks a parent. The matching IndexOfParentList throws there, while
                // ParentList returns null.
                return indexOfTargetList != 0;
            }
        }
        public int IndexOfParentList
        {
            get
            {
                if (!TargetListHasParent) { throw new System.InvalidOperationException(); }
                return IndexOfTargetList - 1;
            }
        }
        public IList<T> ParentList
        {
            get
            {
                return TargetListHasParent
                    ? listSet.GetListByIndex(IndexOfParentList)
                    : null;
            }
        }
        public bool TargetListHasChild
        {
            get
            {
                // Only the index equal to MaxListIndex lacks a child. With MaxListIndex 2, the
                // list at index 2 has no child, IndexOfChildList throws and ChildList returns
                // null.
                return !(indexOfTargetList ==
                    listSet.MaxListIndex);
            }
        }
        public int IndexOfChildList
        {
            get
            {
                if (!TargetListHasChild) { throw new System.InvalidOperationException(); }
                return IndexOfTargetList + 1;
            }
        }
        public IList<T> ChildList
        {
            get
            {
                return TargetListHasChild
                    ? listSet.GetListByIndex(IndexOfChildList)
                    : null;
            }
        }
        public bool WasAdded(T e)
        {
            return added.Contains(e);
        }
        public bool WasRemoved(T e)
        {
            return removed.Contains(e);
        }
        public override string ToString()
        {
            return string.Format("listIndex={0}, added={1}, removed={2})",
                IndexOfTargetList,
                added.AsString(
                    false, true),
                    removed.AsString(
                        false, true));
        }
        /// <summary>
        /// Drops the references to the lists and the set. The base Dispose still runs in finally if
        /// clearing them fails.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    added = null;
                    removed = null;
                    listSet = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
        private bool representsAnyChange;
    }
    internal static class SelectionsOperationExtensions
    {
        /// <summary>
        /// Returns true only when the target has a parent, that parent list holds a selected item,
        /// its most nested wrapped result is arranged as Combiner, and it has more than one child
        /// domain.
        /// </summary>
        public static bool ParentHasMultipleChildDomains(
            this SelectionsOperation<RoutingQueryResultViewModel>
                selectionsOperation)
        {
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
            if (!selectionsOperation.TargetListHasParent)
            {
                return false;
            }

            var parentQuery =
                selectionsOperation.ParentList.FirstOrDefault(
                    rqr => rqr.IsSelected);
            if (parentQuery == null)
            {
                return false;
            }

            if (parentQuery.MostNestedWrappedQueryResult.ArrangementOfNested !=
                PRIRORA.NetworkTypes.IODevice.Arrangement.Combiner)
            {
                return false;
            }

            var children = parentQuery.ChildDomains;
            return children != null &&
                   children.Count > 1;
        }
        public static void DeselectOthersIfManySelected(
            this SelectionsOperation<RoutingQueryResultViewModel>
                selectionsOperation,
            PRIRORA.SolraLor.Address
            address)
        {
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");
            // Acts only when three or more items in the target list are selected.
            if (selectionsOperation.TargetList.Count(r => r.IsSelected) > 2)
            {
                selectionsOperation.DeselectOthers(
                    address);
            }
        }
        public static void DeselectOthers(
            this SelectionsOperation<RoutingQueryResultViewModel>
                selectionsOperation, PRIRORA.SolraLor.Address
                address)
        {
            PriroraAssert.Assert(
                selectionsOperation != null, "selectionsOperation != null");
            // Deselects an item only if it is selected, was not added by this operation, and its
            // most nested address differs from the given one. Items just added and items at that
            // address therefore stay selected.
            foreach (RoutingQueryResultViewModel
                result in selectionsOperation.TargetList
                    .Where(e => e.IsSelected)
                    .Where(
                        e =>
                            !selectionsOperation.WasAdded(e))
                    .Where(
                        e =>
                            !e.MostNestedWrappedQueryResult.Address.Equals(
                            address)))
            {
                result.IsSelected = false;
            }
        }
    }
}
