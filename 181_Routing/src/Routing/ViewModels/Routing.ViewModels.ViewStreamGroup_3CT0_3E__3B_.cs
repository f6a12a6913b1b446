/*
 * Records one edit to a list within a SelectionHierarchy: the index of the list that changed and
 * the items added and removed. The constructor decides once whether the edit counts as a real
 * change. The other members answer questions about the target list and its neighbours at index
 * minus one and plus one. They call the hierarchy's delegate on every access, so they see the
 * lists as they are then. Dispose clears the item lists and the hierarchy, so members that read
 * them cannot be used afterwards.
 */
namespace Routing.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.UtilsLib;

	internal sealed class SelectionChange<T> : DisposableObject
	{
		private readonly int						indexOfTargetList;
		private SelectionHierarchy<T>				hierarchy;
		private IList<T>							added;
		private IList<T>							removed;
		private bool								representsAnyChange;

		internal SelectionChange(
			int							indexOfTargetList,
			IList<T>					added,
			IList<T>					removed,
			SelectionHierarchy<T>		hierarchy)
		{
			this.indexOfTargetList = indexOfTargetList;
			this.added = added;
			this.removed = removed;
			this.hierarchy = hierarchy;

			// no items get added, some items get removed
			if(added.Count == 0 && removed.Count > 0)
			{
				this.RepresentsAnyChange = false;
			}
			else
			{
				// With equal counts, the edit is a change only if some added item is missing from
				// removed. Added {a,b} with removed {b,a} gives false, and both lists empty also
				// gives false.
				if(added.Count == removed.Count)
				{
					this.RepresentsAnyChange = 
						added.Count > 0 &&
						added.All(removed.Contains) == false;
				}
				else
				{
					// Counts differ and at least one item was added, for example added {a} and
					// removed {} gives true.
					this.RepresentsAnyChange = true;
				}
			}
		}

		public bool RepresentsAnyChange
		{
			get { return this.representsAnyChange; }
			private set { this.representsAnyChange = value; }
		}

		public T MostRecentSelection
		{
			get
			{
				// The last added item is treated as the newest selection; default(T) when nothing
				// was added.
				if(this.added.Count <= 0)
					return default(T);

				return this.added[this.added.Count - 1];
			}
		}

		public int IndexOfTargetList
		{
			get { return this.indexOfTargetList; }
		}

		public IList<T> TargetList
		{
			get { return this.hierarchy.GetListByIndex(this.indexOfTargetList); }
		}

		public bool TargetListIsValid
		{
			get
			{
				IList<T> targetList = this.TargetList;
				return targetList != null && targetList.Count > 0;
			}
		}

		public bool TargetListHasParent
		{
			// Index 0 is the top of the chain and has no parent.
			get { return this.indexOfTargetList != 0; }
		}

		public int IndexOfParentList
		{
			get
			{
				// Throws rather than returning -1; ParentList instead returns null for the top
				// list.
				if(this.TargetListHasParent == false)
					throw new InvalidOperationException();

				return (this.IndexOfTargetList - 1);
			}
		}

		public IList<T> ParentList
		{
			get
			{
				if(this.TargetListHasParent == false)
					return null;

				return this.hierarchy.GetListByIndex(this.IndexOfParentList);
			}
		}

		public bool TargetListHasChild
		{
			// The list at MaxListIndex is the bottom of the chain and has no child.
			get { return this.indexOfTargetList != this.hierarchy.MaxListIndex; }
		}

		public int IndexOfChildList
		{
			get
			{
				if(this.TargetListHasChild == false)
					throw new InvalidOperationException();

				return (this.IndexOfTargetList + 1);
			}
		}

		public IList<T> ChildList
		{
			get
			{
				if(this.TargetListHasChild == false)
					return null;

				return this.hierarchy.GetListByIndex(this.IndexOfChildList);
			}
		}

		public bool WasAdded(T item)
		{
			return this.added.Contains(item);
		}

		public bool WasRemoved(T item)
		{
			return this.removed.Contains(item);
		}

		public override string ToString()
		{
			return string.Format(
				"listIndex={0}, added={1}, removed={2})",
				this.IndexOfTargetList,
				this.added.AsString(false),
				this.removed.AsString(false));
		}

		/// <summary>
		/// Clearing the references happens only on managed disposal, and the base disposal runs in
		/// finally regardless.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if(canDisposeManagedResources)
				{
					this.added = null;
					this.removed = null;
					this.hierarchy = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
