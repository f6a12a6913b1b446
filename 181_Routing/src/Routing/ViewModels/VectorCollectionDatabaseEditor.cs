/*
 * Pairs a stack of lists, numbered 0 through MaxListIndex, with a delegate that looks up a list by
 * its index. EnableQueue checks the index and wraps one change to that list, so each change can
 * reach its neighbour lists through this object.
 */
using System;
using System.Collections.Generic;

namespace Routing.ViewModels
{
    internal sealed class VectorCollectionDatabaseEditor<T0>
    {
        private readonly int maxListIndex;

        /// <summary>
        /// Called on each lookup, so a change always sees the current list rather than a stored
        /// one.
        /// </summary>
        private readonly Func<int, IList<T0>> getListByIndex;

        public VectorCollectionDatabaseEditor(int maxListIndex, Func<int, IList<T0>> getListByIndex)
        {
            this.maxListIndex = maxListIndex;
            this.getListByIndex = getListByIndex;
        }

        public int MaxListIndex => maxListIndex;

        public Func<int, IList<T0>> GetListByIndex => getListByIndex;

        public SelectionLayoutDatabaseEditor<T0> EnableQueue(int indexOfTargetList, IList<T0> added, IList<T0> removed)
        {
            // Valid indexes run from 0 to MaxListIndex inclusive; for example, with MaxListIndex
            // 2, the indexes 0, 1 and 2 pass and 3 throws.
            if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex) {
                throw new ArgumentOutOfRangeException("indexOfTargetList");
            }
            return new SelectionLayoutDatabaseEditor<T0>(indexOfTargetList, added, removed, this);
        }
    }
}
