/*
 * Describes an ordered set of lists addressed by index 0 through a maximum and fetched on demand
 * through a delegate, and creates change records for one of those lists.
 */
using System;
using System.Collections.Generic;


namespace Routing.ViewModels
{

    internal sealed class IconSiteBuilderType<T>
    {
        private readonly int maxListIndex;

        private readonly Func<int, IList<T>> getListByIndex;


        public IconSiteBuilderType(int maxListIndex, Func<int, IList<T>> getListByIndex)
        {
            this.maxListIndex = maxListIndex;
            this.getListByIndex = getListByIndex;
        }

        public int MaxListIndex { get { return maxListIndex; } }

        public Func<int, IList<T>> GetListByIndex { get { return getListByIndex; } }


        /// <summary>
        /// Rejects indices outside 0..MaxListIndex; the returned record keeps this set to reach the
        /// target list and its neighbours at adjacent indices.
        /// </summary>
        public VectorSettingsBuilderType<T> SearchDevice(int indexOfTargetList, IList<T> addedItems, IList<T> removedItems)
        {
            if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex)
            {
                throw new ArgumentOutOfRangeException("indexOfTargetList");
            }

            return new VectorSettingsBuilderType<T>(indexOfTargetList, addedItems, removedItems, this);
        }
    }
}
