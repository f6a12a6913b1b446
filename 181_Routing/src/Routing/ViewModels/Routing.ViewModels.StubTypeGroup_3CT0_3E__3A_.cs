/*
 * Describes a chain of lists indexed 0 through MaxListIndex, with a delegate that fetches the list
 * at a given index. CreateChange builds SelectionChange objects that keep a reference to this
 * hierarchy so they can find the lists next to their target.
 */
namespace Routing.ViewModels
{
	using System;
	using System.Collections.Generic;

	internal sealed class SelectionHierarchy<T0>
	{
		private readonly int maxListIndex;

		private readonly Func<int,IList<T0>> getListByIndex;

		public SelectionHierarchy(int maxListIndex,Func<int,IList<T0>> getListByIndex)
		{
			this.maxListIndex = maxListIndex;
			this.getListByIndex = getListByIndex;
		}

		public int MaxListIndex
		{
			get { return this.maxListIndex; }
		}

		public Func<int,IList<T0>> GetListByIndex
		{
			get { return this.getListByIndex; }
		}

		public SelectionChange<T0> CreateChange(
			int							indexOfTargetList,
			IList<T0>					added,
			IList<T0>					removed)
		{
			// Valid indexes run from 0 to MaxListIndex inclusive; with MaxListIndex 2, both -1 and
			// 3 throw.
			if(indexOfTargetList < 0 || indexOfTargetList > this.MaxListIndex)
				throw new ArgumentOutOfRangeException("indexOfTargetList");

			return new Routing.ViewModels.SelectionChange<T0>(
				indexOfTargetList,
				added,
				removed,
				this);
		}
	}
}
