namespace Routing.ViewModels
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Context for visiting a sequence of nested lists, each of which is reached by its
    /// index; creates the <see cref="SelectionChange{T}"/> of a single list.
    /// </summary>
    /// <typeparam name="T">
    /// The type of items within each list being visited.
    /// </typeparam>
    internal sealed class SelectionTraversalContext<T>
    {
        /// <summary>
        /// Backing field for <see cref="MaxListIndex"/>.
        /// </summary>
        private readonly int maxListIndex;

        /// <summary>
        /// Backing field for <see cref="GetListByIndex"/>.
        /// </summary>
        private readonly Func<int,IList<T>> getListByIndex;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="maxListIndex">
        /// The value of this instance's <see cref="MaxListIndex"/> property.
        /// </param>
        /// <param name="getListByIndex">
        /// The value of this instance's <see cref="GetListByIndex"/> property.
        /// </param>
        public SelectionTraversalContext(int maxListIndex, Func<int,IList<T>> getListByIndex)
        {
            this.maxListIndex = maxListIndex;
            this.getListByIndex = getListByIndex;
        }

        /// <summary>
        /// The maximum valid list index. A value of 0 indicates only the root list is being
        /// visited; a value greater than 0 indicates at least one "child" of the root list
        /// is being visited.
        /// </summary>
        public int MaxListIndex => maxListIndex;

        /// <summary>
        /// A function that returns the list with the specified index.
        /// </summary>
        public Func<int,IList<T>> GetListByIndex => getListByIndex;

        /// <summary>
        /// Creates the change for one list; the index must lie within 0..MaxListIndex. With
        /// MaxListIndex 2, the values 0, 1 and 2 are accepted and 3 throws.
        /// </summary>
        public SelectionChange<T> CreateSelectionChange(int indexOfTargetList, IList<T> addedSelections, IList<T> removedSelections)
        {
            // Pre-condition
            if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex)
            {
                throw new ArgumentOutOfRangeException(nameof(indexOfTargetList));
            }

            // The change keeps this context so it can later reach the parent and child lists.
            return new SelectionChange<T>(indexOfTargetList, addedSelections, removedSelections, this);
        }
    }
}
