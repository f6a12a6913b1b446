/*
 * Creates selection operations for a chain of lists numbered from 0 to a maximum index. All
 * operations share one lookup delegate, which each operation uses to reach its target, parent and
 * child lists.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
    internal sealed class SelectionsOperationFactory<T>
    {
        private readonly int maxListIndex;
        private readonly Func<int, IList<T>> getListByIndex;

        public SelectionsOperationFactory(int maxListIndex, Func<int, IList<T>> getListByIndex)
        {
            this.maxListIndex = maxListIndex;
            this.getListByIndex = getListByIndex;
        }

        public int MaxListIndex
        {
            get { return maxListIndex; }
        }

        public Func<int, IList<T>> GetListByIndex
        {
            get { return getListByIndex; }
        }

        public SelectionsOperation<T> Create(int indexOfTargetList, IList<T> added, IList<T> removed)
        {
            // Both ends are valid. With a MaxListIndex of 2, indexes 0, 1 and 2 are accepted, and
            // -1 or 3 throws.
            if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex)
            {
                throw new ArgumentOutOfRangeException("indexOfTargetList");
            }

            return new SelectionsOperation<T>(indexOfTargetList, added, removed, this);
        }
    }
}
