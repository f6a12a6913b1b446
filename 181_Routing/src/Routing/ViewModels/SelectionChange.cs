namespace Routing.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a change of the selection within one of the nested lists visited
    /// through a <see cref="SelectionTraversalContext{T}"/>: the items added to and the
    /// items removed from the selection of the list with index
    /// <see cref="IndexOfTargetList"/>.
    /// </summary>
    /// <typeparam name="T">
    /// The type of items in the list represented by this type.
    /// </typeparam>
    internal sealed class SelectionChange<T>: DisposableObject
    {
        /// <summary>
        /// Backing field for the <see cref="IndexOfTargetList"/> property.
        /// </summary>
        private readonly int indexOfTargetList;

        /// <summary>
        /// Cleared on Dispose; after that, the list-access members no longer work.
        /// </summary>
        private SelectionTraversalContext<T> context;

        private IList<T> addedSelections;
        private IList<T> removedSelections;

        private bool representsAnyChange;

        internal SelectionChange(int indexOfTargetList, IList<T> addedSelections, IList<T> removedSelections, SelectionTraversalContext<T> context)
        {
            this.indexOfTargetList = indexOfTargetList;
            this.addedSelections = addedSelections;
            this.removedSelections = removedSelections;
            this.context = context;

            // A pure removal with nothing added is treated as no change. For example, 0 added and
            // 2 removed gives false.
            if (addedSelections.Count == 0 && removedSelections.Count > 0)
            {
                RepresentsAnyChange = false;
                return;
            }

            // Equal counts with every added item also among the removed ones means the same items
            // were reselected. For example, added {A,B} and removed {B,A} gives false. With
            // duplicates, counts can match while the sets differ.
            if (addedSelections.Count == removedSelections.Count &&
                (addedSelections.Count == 0 ||
                // Make sure every added item is also one of the removed items.
                addedSelections.All(removedSelections.Contains)))
            {
                // This "selection" doesn't represent a change: same items in selection!
                RepresentsAnyChange = false;
                return;
            }

            // Any other mix counts as a change, including additions with nothing removed.
            RepresentsAnyChange = true;
        }

        /// <summary>
        /// True if the added and removed selections differ; false otherwise.
        /// </summary>
        public bool RepresentsAnyChange {
            get => representsAnyChange;
            private set => representsAnyChange = value;
        }

        /// <summary>
        /// The last item in the added selections, or the default value for type
        /// <typeparamref name="T"/> if there are no added selections.
        /// </summary>
        public T MostRecentSelection
        {
            get {
                if (addedSelections.Count > 0)
                {
                    // The last item added is taken to be the most recent one.
                    return addedSelections[addedSelections.Count - 1];
                }

                return default(T);
            }
        }

        /// <summary>
        /// The <i>index</i> of the list currently being visited. List indices semantically
        /// represent the relative nested depth of each list, where 0 represents the root
        /// list.
        /// </summary>
        public int IndexOfTargetList => indexOfTargetList;

        /// <summary>
        /// The list that's currently being visited.
        /// </summary>
        public IList<T> TargetList => context.GetListByIndex(indexOfTargetList);

        /// <summary>
        /// True if <see cref="TargetList"/> is non-null and it contains at least one item.
        /// </summary>
        public bool TargetListIsValid {
            get {
                var inputs = TargetList;
                // A list that is null or empty counts as invalid; GetListByIndex may return null.
                return inputs != null && inputs.Count > 0;
            }
        }

        /// <summary>
        /// True if <see cref="TargetList"/> has a parent <see cref="IList{T}"/>.
        /// </summary>
        public bool TargetListHasParent => indexOfTargetList != 0;

        /// <summary>
        /// Use this <c>int</c> index to access the parent <see cref="IList{T}"/> of the
        /// list being visited.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The <see cref="TargetList"/> has no associated parent list.
        /// </exception>
        /// <remarks>
        /// List indices semantically represent the relative nested depth of each list.
        /// </remarks>
        public int IndexOfParentList {
            get {
                if (!TargetListHasParent)
                {
                    throw new InvalidOperationException();
                }
                // The parent sits one level up. For example, list 2 has parent 1.
                return IndexOfTargetList - 1;
            }
        }

        /// <summary>
        /// The parent list of the list being visited, or <c>null</c> if there is none.
        /// </summary>
        public IList<T> ParentList {
            get {
                if (!TargetListHasParent) {
                    return null;
                }
                return context.GetListByIndex(IndexOfParentList);
            }
        }

        /// <summary>
        /// True if the <see cref="TargetList"/> has a child <see cref="IList{T}"/>.
        /// </summary>
        public bool TargetListHasChild => indexOfTargetList != context.MaxListIndex;

        /// <summary>
        /// Use this <c>int</c> index to access the child <see cref="IList{T}"/> of the
        /// list being visited.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The <see cref="TargetList"/> has no associated child list.
        /// </exception>
        /// <remarks>
        /// List indices semantically represent the relative nested depth of each list.
        /// </remarks>
        public int IndexOfChildList {
            get {
                if (!TargetListHasChild) {
                    throw new InvalidOperationException();
                }
                // The child sits one level down. For example, list 0 has child 1.
                return IndexOfTargetList + 1;
            }
        }

        /// <summary>
        /// The child list of the list being visited, or <c>null</c> if there is none.
        /// </summary>
        public IList<T> ChildList {
            get {
                if (!TargetListHasChild) {
                    return null;
                }
                return context.GetListByIndex(IndexOfChildList);
            }
        }

        /// <summary>
        /// True if the specified <paramref name="item"/> is in the added selections;
        /// otherwise false.
        /// </summary>
        /// <param name="item">
        /// The item to look for.
        /// </param>
        public bool IsInAddedSelections(T item) => addedSelections.Contains(item);

        /// <summary>
        /// True if the specified <paramref name="item"/> is in the removed selections;
        /// otherwise false.
        /// </summary>
        /// <param name="item">
        /// The item to look for.
        /// </param>
        public bool IsInRemovedSelections(T item) => removedSelections.Contains(item);

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"listIndex={IndexOfTargetList}, added={addedSelections.AsString(false, true, " ")}, removed={removedSelections.AsString(false, true, " ")})";
        }

        /// <summary>
        /// Implementation of the <see cref="DisposableObject"/> pattern.
        /// </summary>
        /// <param name="canDisposeManagedResources">
        /// True if managed resources should be released; false otherwise.
        /// </param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // References are dropped so this change no longer holds the lists or the
                    // context alive.
                    addedSelections = null;
                    removedSelections = null;
                    context = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
