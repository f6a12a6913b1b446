/*
 * Describes one selection change on a single list in the chain a SelectionListHost holds. At
 * construction it compares the new selection snapshot with the original to decide whether anything
 * changed. The live target, parent (index minus one) and child (index plus one) lists are fetched
 * from the host by index on each access. Disposing drops the snapshots and the host reference.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;

#endregion

namespace Routing.ViewModels
{
	internal sealed class SelectionsOperation<T> : DisposableObject
	{
		private readonly Int32 indexOfTargetList;
		private SelectionListHost<T> listHost;

		/// <summary>
		/// These are the snapshots passed at creation. IsInTargetSelection, IsInOriginalSelection,
		/// MostRecentSelection and ToString read them, while TargetList asks the host every time.
		/// </summary>
		private IList<T> targetSelection;
		private IList<T> originalSelection;
		private Boolean representsAnyChange;

		internal SelectionsOperation(Int32 indexOfTargetList, IList<T> targetList,
		                              IList<T> originalList, SelectionListHost<T> listHost)
		{
			this.indexOfTargetList = indexOfTargetList;
			targetSelection = targetList;
			originalSelection = originalList;
			this.listHost = listHost;
			// An empty new selection against a non-empty original counts as no change, and so do
			// equal counts where every new item is in the original, in any order. For example,
			// {b,a} against {a,b} gives false, {a} against {a,b} gives true, and two empty lists
			// give false.
			if (targetList.Count == 0 && originalList.Count > 0) RepresentsAnyChange = false;
			else if (targetList.Count == originalList.Count &&
			         (targetList.Count == 0 || targetList.All(originalList.Contains))) RepresentsAnyChange = false;
			else RepresentsAnyChange = true;
		}

		public Boolean RepresentsAnyChange
		{
			[DebuggerStepThrough]
			get { return representsAnyChange; }
			[DebuggerStepThrough]
			private set { representsAnyChange = value; }
		}

		public T MostRecentSelection
		{
			get
			{
				// The last element of the snapshot is treated as the most recent; an empty
				// snapshot yields default(T).
				return targetSelection.Count > 0 ? targetSelection[targetSelection.Count - 1] : default(T);
			}
		}

		public Int32 IndexOfTargetList
		{
			[DebuggerStepThrough]
			get { return indexOfTargetList; }
		}

		public IList<T> TargetList
		{
			[DebuggerStepThrough]
			get { return listHost.GetListByIndex(indexOfTargetList); }
		}

		public Boolean TargetListIsValid
		{
			[DebuggerStepThrough]
			get
			{
				var list = TargetList;
				return list != null && list.Count > 0;
			}
		}

		/// <summary>
		/// Index 0 is the top of the chain and has no parent; in the same way, TargetListHasChild
		/// is false only at MaxListIndex.
		/// </summary>
		public Boolean TargetListHasParent
		{
			[DebuggerStepThrough]
			get { return indexOfTargetList != 0; }
		}

		/// <exception cref="InvalidOperationException">Target list has no parent list.</exception>
		public Int32 IndexOfParentList
		{
			[DebuggerStepThrough]
			get
			{
				if (TargetListHasParent == false) throw new InvalidOperationException();
				return IndexOfTargetList - 1;
			}
		}

		/// <summary>
		///     Gets <see cref="IList{T}" /> instance at <see cref="IndexOfParentList" />.
		/// </summary>
		public IList<T> ParentList
		{
			// Returns null rather than throwing when there is no parent list.
			[DebuggerStepThrough]
			get { return TargetListHasParent == false ? null : listHost.GetListByIndex(IndexOfParentList); }
		}

		public Boolean TargetListHasChild
		{
			[DebuggerStepThrough]
			get { return indexOfTargetList != listHost.MaxListIndex; }
		}

		/// <exception cref="InvalidOperationException">Target list has no child list.</exception>
		public Int32 IndexOfChildList
		{
			[DebuggerStepThrough]
			get
			{
				if (TargetListHasChild == false) throw new InvalidOperationException();
				return IndexOfTargetList + 1;
			}
		}

		/// <summary>
		///     Gets <see cref="IList{T}" /> instance at <see cref="IndexOfChildList" />.
		/// </summary>
		public IList<T> ChildList
		{
			[DebuggerStepThrough]
			get { return TargetListHasChild == false ? null : listHost.GetListByIndex(IndexOfChildList); }
		}

		public Boolean IsInTargetSelection(T item)
		{
			return targetSelection.Contains(item);
		}

		public Boolean IsInOriginalSelection(T item)
		{
			return originalSelection.Contains(item);
		}

		public override String ToString()
		{
			// Prints the target snapshot after "added" and the original snapshot after "removed".
			return string.Format("listIndex={0}, added={1}, removed={2})", IndexOfTargetList,
			                     targetSelection.AsString(false), originalSelection.AsString(false));
		}

		protected override void Dispose(Boolean canDisposeManagedResources)
		{
			try
			{
				// Only managed references are cleared here; after disposal, members that read
				// listHost or the snapshots can no longer be used.
				if (canDisposeManagedResources)
				{
					targetSelection = null;
					originalSelection = null;
					listHost = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
