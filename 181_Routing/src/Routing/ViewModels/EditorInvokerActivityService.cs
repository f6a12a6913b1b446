/*
 * Models one selection change within a chain of lists addressed by index 0 to a maximum index,
 * where index minus one is the parent list and index plus one the child. The factory stores the
 * maximum index and an index-to-list delegate, validates the target index, and passes itself to
 * each change so target, parent and child lists are looked up on demand.
 */
namespace Routing.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.UtilsLib;

	internal sealed class ListSelectionChangeFactory<T>
	{
		private readonly int maxListIndex;

		private readonly Func<int, IList<T>> getListByIndex;

		public ListSelectionChangeFactory(int maxListIndex, Func<int, IList<T>> getListByIndex)
		{
			this.maxListIndex = maxListIndex; this.getListByIndex = getListByIndex;
		}

		public int MaxListIndex
		{
			get { return maxListIndex; }
		}

		public Func<int, IList<T>> GetListByIndex
		{
			get { return getListByIndex; }
		}

		public ListSelectionChange<T> Create(int indexOfTargetList, IList<T> added, IList<T> removed)
		{
			// Valid indices run from 0 to MaxListIndex inclusive; with a maximum of 2, both -1 and
			// 3 throw.
			if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex) { throw new ArgumentOutOfRangeException("indexOfTargetList"); }
			return new ListSelectionChange<T>(indexOfTargetList, added, removed, this);
		}
	}

	internal sealed class ListSelectionChange<T> : PRIRORA.UtilsLib.DisposableObject
	{
		private readonly int indexOfTargetList;

		private ListSelectionChangeFactory<T> factory;

		private IList<T> added;

		private IList<T> removed;

		private bool representsAnyChange;

		internal ListSelectionChange(int indexOfTargetList, IList<T> added, IList<T> removed, ListSelectionChangeFactory<T> factory)
		{
			this.indexOfTargetList = indexOfTargetList; this.added = added; this.removed = removed; this.factory = factory;
			// Removing items while adding none, e.g. added [] and removed [a], counts as no
			// change.
			if (added.Count == 0 && removed.Count > 0)
			{
				RepresentsAnyChange = false; return;
			}
			if (added.Count == removed.Count)
			{
				// Equal counts mean no change when both are empty or every added item was also
				// removed, e.g. added [a] with removed [a]; added [a] with removed [b] falls
				// through to true.
				if (added.Count == 0 || added.All(removed.Contains))
				{
					RepresentsAnyChange = false; return;
				}
			}
			RepresentsAnyChange = true;
		}

		public bool RepresentsAnyChange
		{
			get { return representsAnyChange; }
			private set { representsAnyChange = value; }
		}

		public T MostRecentSelection
		{
			// The last added item counts as the most recent; with nothing added this is
			// default(T).
			get { return added.Count > 0 ? added[added.Count - 1] : default(T); }
		}

		public int IndexOfTargetList
		{
			get { return indexOfTargetList; }
		}

		public IList<T> TargetList
		{
			// Not cached: the delegate runs on each read, so this reflects whatever list is at the
			// index at that moment.
			get { return factory.GetListByIndex(indexOfTargetList); }
		}

		public bool TargetListIsValid
		{
			get { var list = TargetList; return list != null && list.Count > 0; }
		}

		public bool TargetListHasParent
		{
			get { return indexOfTargetList != 0; }
		}

		public int IndexOfParentList
		{
			get { if (!TargetListHasParent) { throw new System.InvalidOperationException(); } return IndexOfTargetList - 1; }
		}

		public IList<T> ParentList
		{
			get { return TargetListHasParent ? factory.GetListByIndex(IndexOfParentList) : null; }
		}

		public bool TargetListHasChild
		{
			get { return indexOfTargetList != factory.MaxListIndex; }
		}

		public int IndexOfChildList
		{
			get { if (!TargetListHasChild) { throw new System.InvalidOperationException(); } return IndexOfTargetList + 1; }
		}

		public IList<T> ChildList
		{
			get { return TargetListHasChild ? factory.GetListByIndex(IndexOfChildList) : null; }
		}

		public bool WasAdded(T item)
		{
			return added.Contains(item);
		}

		public bool WasRemoved(T item)
		{
			return removed.Contains(item);
		}

		public override string ToString()
		{
			return string.Format("listIndex={0}, added={1}, removed={2})", IndexOfTargetList, added.AsString(false, true, " "), removed.AsString(false, true, " "));
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					// Only managed references are released, and only for managed disposal; the
					// finally block runs the base Dispose in either case.
					added = null; removed = null; factory = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
