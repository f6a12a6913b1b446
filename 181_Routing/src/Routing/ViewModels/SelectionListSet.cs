/*
 * Defines a fixed chain of lists addressed by index from 0 to maxListIndex inclusive, with a
 * callback that resolves an index to its list. CreateOperation checks the index and builds a
 * SelectionsOperation that keeps a reference back to this set, so it can reach the target list and
 * its neighbours.
 */
namespace Routing.ViewModels
{
    internal sealed class SelectionListSet<T>
    {
        private readonly int maxListIndex;
        private readonly System.Func<int, System.Collections.Generic.IList<T>>
            getListByIndex;
        /// <summary>
        /// The lists are not stored here. Each lookup calls getListByIndex, so the operation sees
        /// whatever list the callback returns at that moment.
        /// </summary>
        public SelectionListSet(
            int maxListIndex,
            System.Func<int, System.Collections.Generic.IList<T>> getListByIndex)
        {
            this.maxListIndex = maxListIndex;
            this.getListByIndex = getListByIndex;
        }
        public int MaxListIndex
        {
            get
            {
                return maxListIndex;
            }
        }
        public System.Func<int, System.Collections.Generic.IList<T>> GetListByIndex
        {
            get
            {
                return getListByIndex;
            }
        }
        public SelectionsOperation<T>
            CreateOperation(
            int indexOfTargetList,
            System.Collections.Generic.IList<T> added,
            System.Collections.Generic.IList<T> removed)
        {
            // The upper bound is inclusive: with maxListIndex 2, the indexes 0, 1 and 2 pass and 3
            // throws.
            if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex)
            {
                throw
                    new System.ArgumentOutOfRangeException("indexOfTargetList");
            }

            return
                new SelectionsOperation<T>(
                    indexOfTargetList, added, removed, this);
        }
    }
}
