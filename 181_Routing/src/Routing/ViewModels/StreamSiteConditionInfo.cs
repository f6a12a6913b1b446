/*
 * Holds a stack of lists addressed by index from 0 to a maximum, looked up through a supplied
 * function, and creates change records bound to it.
 */
using System;
using System.Collections.Generic;


namespace Routing.ViewModels
{
	internal sealed class StreamSiteConditionInfo<T0>
	{
		public StreamSiteConditionInfo ( int maxListIndex, Func<int, IList<T0>> getListByIndex )
		{
			MaxListIndex = maxListIndex;
			GetListByIndex = getListByIndex;
		}

		public int MaxListIndex { get; }

		public Func<int, IList<T0>> GetListByIndex { get; }

		public ReferenceStackConditionInfo<T0> ReplaceControl ( int indexOfTargetList, IList<T0> added, IList<T0> removed )
		{
			// Rejects indexes outside 0..MaxListIndex, so records only point at existing
			// positions.
			if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex) throw new ArgumentOutOfRangeException(nameof(indexOfTargetList));

			return new ReferenceStackConditionInfo<T0>(indexOfTargetList, added, removed, this);
		}
	}
}
