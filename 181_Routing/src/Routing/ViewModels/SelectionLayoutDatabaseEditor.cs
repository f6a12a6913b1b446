/*
 * Describes one selection change on one list of a numbered list stack. It holds the list index,
 * the added and removed items, and the owning collection, which resolves indexes to lists on each
 * access. The constructor decides once whether the change counts as a real change. Parent and
 * child lists are the neighbours at index minus one and plus one, bounded by 0 and the
 * collection's MaxListIndex. Dispose drops every reference, so no member that reads the lists or
 * the collection may be used after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
    internal sealed class SelectionLayoutDatabaseEditor<T> : DisposableObject {
        private readonly int indexOfTargetList;

        private VectorCollectionDatabaseEditor<T> selectionsOperation;

        private IList<T> added;

        private IList<T> removed;

        private bool representsAnyChange;

        /// <summary>
        /// The lists are stored by reference, not copied, so later edits to them show through the
        /// members below.
        /// </summary>
        internal SelectionLayoutDatabaseEditor(int listIndex, IList<T> addedItems, IList<T> removedItems, VectorCollectionDatabaseEditor<T> operation)
        {
            indexOfTargetList = listIndex;
            added = addedItems;
            removed = removedItems;
            selectionsOperation = operation;
            // A change that only removes items does not count as a change, for example added=[]
            // and removed=[a].
            if (addedItems.Count == 0 && removedItems.Count > 0) {
                RepresentsAnyChange = false;
                return;
            }
            // Equal counts with every added item also removed count as no change, for example
            // added=[a,b] and removed=[b,a], or both empty. Contains ignores multiplicity, so
            // added=[a,a] with removed=[a,b] also passes.
            if (addedItems.Count == removedItems.Count && (addedItems.Count == 0 || addedItems.All(new Func<T, bool>(removedItems.Contains)))) {
                RepresentsAnyChange = false;
                return;
            }
            RepresentsAnyChange = true;
        }

        public bool RepresentsAnyChange {
            get {
                return representsAnyChange;
            }
            private set {
                representsAnyChange = value;
            }
        }

        /// <summary>
        /// The last added item, or default(T) (null for reference types) when nothing was added.
        /// </summary>
        public T MostRecentSelection => added.Count > 0 ? added[added.Count - 1] : default (T);

        public int IndexOfTargetList => indexOfTargetList;

        public IList<T> TargetList => selectionsOperation.GetListByIndex(indexOfTargetList);

        public bool TargetListIsValid {
            get {
                var targetList = TargetList;
                return targetList != null && targetList.Count > 0;
            }
        }

        /// <summary>
        /// Index 0 is the root list and has no parent.
        /// </summary>
        public bool TargetListHasParent => indexOfTargetList != 0;

        public int IndexOfParentList {
            get {
                if (!TargetListHasParent) {
                    throw new InvalidOperationException();
                }
                // For example, a target index of 3 has its parent at 2.
                return IndexOfTargetList - 1;
            }
        }

        public IList<T> ParentList => TargetListHasParent ? selectionsOperation.GetListByIndex(IndexOfParentList) : null;

        /// <summary>
        /// The list at MaxListIndex is the deepest and has no child.
        /// </summary>
        public bool TargetListHasChild => indexOfTargetList != selectionsOperation.MaxListIndex;

        public int IndexOfChildList {
            get {
                if (!TargetListHasChild) {
                    throw new InvalidOperationException();
                }
                return IndexOfTargetList + 1;
            }
        }

        public IList<T> ChildList => TargetListHasChild ? selectionsOperation.GetListByIndex(IndexOfChildList) : null;

        /// <summary>
        /// True when the item is among this change's added items.
        /// </summary>
        public bool UpdateTeltanexAndExtractControl(T item)
        {
            return added.Contains(item);
        }

        /// <summary>
        /// True when the item is among this change's removed items.
        /// </summary>
        public bool ClearConditionAndExtractControl(T item)
        {
            return removed.Contains(item);
        }

        public override string ToString()
        {
            return string.Format("listIndex={0}, added={1}, removed={2})", IndexOfTargetList, added.AsString(false, true, " "), removed.AsString(false, true, " "));
        }

        /// <summary>
        /// Clearing the references runs only for managed disposal. The finally block makes sure the
        /// base disposal runs even if clearing throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try {
                if (canDisposeManagedResources) {
                    added = null;
                    removed = null;
                    selectionsOperation = null;
                }
            }
            finally {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
