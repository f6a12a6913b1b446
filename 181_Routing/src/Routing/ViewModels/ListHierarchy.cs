/*
 * Describes a chain of lists indexed from 0 to MaxListIndex, each reached through a
 * caller-supplied callback, and creates ListSelectionChange objects that keep a reference back to
 * it so they can look up neighbouring lists.
 */
using System;
using System.Collections.Generic;

namespace Routing.ViewModels
{
	internal sealed class ListHierarchy<T>
	{
		private readonly int maxListIndex;
		private readonly Func<int, IList<T>> getListByIndex;

		public ListHierarchy(int maxListIndex, Func<int, IList<T>> getListByIndex)
		{
			this.maxListIndex = maxListIndex;
			this.getListByIndex = getListByIndex;
		}

		public int MaxListIndex { get { return maxListIndex; } }
		public Func<int, IList<T>> GetListByIndex { get { return getListByIndex; } }

		public ListSelectionChange<T> CreateSelectionChange(int indexOfTargetList, IList<T> current, IList<T> previous)
		{
			// Both bounds are inclusive, so with MaxListIndex 2 an index of 2 is accepted and 3
			// throws.
			if ((indexOfTargetList < 0) || (indexOfTargetList > MaxListIndex))
			{ throw new ArgumentOutOfRangeException("indexOfTargetList"); }

			return new ListSelectionChange<T>(indexOfTargetList, current, previous, this);
		}
	}
}
