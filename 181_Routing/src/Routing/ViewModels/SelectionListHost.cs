/*
 * Holds the selection lists numbered 0 to a maximum, fetching each one on demand through a
 * delegate. It also creates SelectionsOperation objects that move between those lists.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace Routing.ViewModels
{
	internal sealed class SelectionListHost<T>
	{
		private readonly Int32 maxListIndex;

		private readonly Func<Int32, IList<T>> getListByIndex;

		public SelectionListHost(Int32 maxListIndex, Func<Int32, IList<T>> getListByIndex)
		{
			this.maxListIndex = maxListIndex;
			this.getListByIndex = getListByIndex;
		}

		public Int32 MaxListIndex
		{
			[DebuggerStepThrough]
			get { return maxListIndex; }
		}

		public Func<Int32, IList<T>> GetListByIndex
		{
			[DebuggerStepThrough]
			get { return getListByIndex; }
		}

		/// <summary>
		/// The index is checked against 0..MaxListIndex before the operation is built, so parent
		/// and child indices derived later stay in range. For example, with MaxListIndex 2, index 3
		/// throws.
		/// </summary>
		public SelectionsOperation<T> CreateOperation(Int32 indexOfTargetList, IList<T> targetList,
		                                             IList<T> originalList)
		{
			if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex)
				throw new ArgumentOutOfRangeException("indexOfTargetList");
			return new SelectionsOperation<T>(indexOfTargetList, targetList, originalList, this);
		}
	}
}
