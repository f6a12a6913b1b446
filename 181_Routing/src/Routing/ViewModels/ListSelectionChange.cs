/*
 * Describes one selection change in a list belonging to a ListHierarchy, holding the current and
 * previous selections and the index of the target list. The target, parent and child lists are not
 * stored; each read of TargetList, ParentList or ChildList fetches them through the hierarchy's
 * GetListByIndex callback, so they reflect the lists at read time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
	internal sealed class ListSelectionChange<T> : DisposableObject
	{
		private readonly int targetListIndex;
		private ListHierarchy<T> hierarchy;
		private IList<T> added;
		private IList<T> removed;
		private bool representsAnyChange;

		internal ListSelectionChange(
			int currentLastIndex,
			IList<T> current,
			IList<T> previous,
			ListHierarchy<T> list)
		{
			targetListIndex = currentLastIndex;
			added = current;
			removed = previous;
			hierarchy = list;

			// Clearing a selection counts as no change: an empty current selection with a
			// non-empty previous one gives false.
			if ((current.Count == 0) && (previous.Count > 0))
			{
				RepresentsAnyChange = false;
				return;
			}

			// Equal counts with every current item found in previous count as unchanged regardless
			// of order, e.g. [a,b] against [b,a] gives false, while [a] against [] falls through
			// to true.
			if (current.Count == previous.Count)
			{
				if ((current.Count == 0) || current.All(previous.Contains))
				{
					RepresentsAnyChange = false;
					return;
				}
			}

			RepresentsAnyChange = true;
		}

		public bool RepresentsAnyChange
		{
			get { return representsAnyChange; }
			private set { representsAnyChange = value; }
		}

		public T MostRecentSelection { get { return (added.Count > 0) ? added[added.Count - 1] : default(T); } }
		public int IndexOfTargetList { get { return targetListIndex; } }
		public IList<T> TargetList
		{ get { return hierarchy.GetListByIndex(targetListIndex); } }
		public bool TargetListIsValid
		{
			get
			{
				var targetList = TargetList;
				return (targetList != null) && (targetList.Count > 0);
			}
		}

		/// <summary>
		/// Index 0 has no parent and MaxListIndex has no child; at those ends the index properties
		/// throw, while ParentList and ChildList return null.
		/// </summary>
		public bool TargetListHasParent { get { return targetListIndex != 0; } }

		public int IndexOfParentList
		{
			get
			{
				if (!TargetListHasParent)
				{ throw new InvalidOperationException(); }

				return IndexOfTargetList - 1;
			}
		}

		public IList<T> ParentList
		{ get { return TargetListHasParent ? hierarchy.GetListByIndex(IndexOfParentList) : null; } }

		public bool TargetListHasChild { get { return targetListIndex != hierarchy.MaxListIndex; } }

		public int IndexOfChildList
		{
			get
			{
				if (!TargetListHasChild)
				{ throw new InvalidOperationException(); }

				return IndexOfTargetList + 1;
			}
		}

		public IList<T> ChildList
		{ get { return TargetListHasChild ? hierarchy.GetListByIndex(IndexOfChildList) : null; } }

		/// <summary>
		/// Membership is checked against the whole current and previous selections passed in, not
		/// against their difference.
		/// </summary>
		public bool IsAdded(T x) { return added.Contains(x); }
		public bool IsRemoved(T x) { return removed.Contains(x); }

		public override string ToString()
		{
			return string.Format(
				"listIndex={0}, added={1}, removed={2})",
				IndexOfTargetList,
				added.AsString(false, true, " "),
				removed.AsString(false, true, " "));
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					added = null;
					removed = null;
					hierarchy = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
