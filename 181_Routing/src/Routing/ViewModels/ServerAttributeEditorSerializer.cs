/*
 * Describes a selection change in a chain of lists indexed from 0 up to a maximum. The factory
 * holds that maximum and a callback that fetches a list by index. Its PublishSelection checks the
 * index and builds a record of the items added and removed. On construction the record decides
 * whether the change counts. Its target, parent and child lists are fetched through the owner's
 * callback on each read, so they reflect whatever the callback currently returns.
 */
namespace Routing.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.UtilsLib;


	/// <summary>
	/// Creates PluginResolverEditorSerializer-s for a chain of lists addressed by index.
	/// </summary>
	internal sealed class ServerAttributeEditorSerializer<T0>
	{
		private readonly int maxListIndex;

		private readonly Func<int, IList<T0>> getListByIndex;


		public ServerAttributeEditorSerializer(int maxListIndex, Func<int, IList<T0>> getListByIndex) {
			this.maxListIndex = maxListIndex;
			this.getListByIndex = getListByIndex;
		}


		public int MaxListIndex { get { return maxListIndex; } }



		public Func<int, IList<T0>> GetListByIndex { get { return getListByIndex; } }


		public PluginResolverEditorSerializer<T0> PublishSelection(int indexOfTargetList, IList<T0> added, IList<T0> removed) {
			// The valid range is 0 to MaxListIndex inclusive. For example, with MaxListIndex 2, an
			// index of -1 or 3 throws.
			if (indexOfTargetList < 0 || indexOfTargetList > MaxListIndex) { throw new ArgumentOutOfRangeException("indexOfTargetList"); }

			return new PluginResolverEditorSerializer<T0>(indexOfTargetList, added, removed, this);
		}
	}



	/// <summary>
	/// Used to represent a selection operation status. 
	/// </summary>
	internal sealed class PluginResolverEditorSerializer<T0> : DisposableObject
	{
		private readonly int indexOfTargetList;

		/// <summary>
		/// Set to null on dispose, so the list properties that go through it can only be used
		/// before disposal.
		/// </summary>
		private ServerAttributeEditorSerializer<T0> owner;

		private IList<T0> added;

		private IList<T0> removed;

		private bool representsAnyChange;


		internal PluginResolverEditorSerializer(int indexOfTargetList, IList<T0> added, IList<T0> removed, ServerAttributeEditorSerializer<T0> owner) {
			this.indexOfTargetList = indexOfTargetList;
			this.added = added;
			this.removed = removed;
			this.owner = owner;

			// A pure removal, where nothing was added and something was removed, is counted as no
			// change.
			if (added.Count == 0 && removed.Count > 0) {
				RepresentsAnyChange = false;

				return;
			}

			// Equal counts count as no change when both lists are empty or every added item is
			// also in removed. For example, added {a,b} with removed {b,a} gives false, while
			// added {a,c} with removed {a,b} gives true.
			if (added.Count == removed.Count) {
				if (added.Count == 0 || added.All(removed.Contains)) {
					RepresentsAnyChange = false;

					return;
				}
			}

			RepresentsAnyChange = true;
		}



		public bool RepresentsAnyChange { get { return representsAnyChange; } private set { representsAnyChange = value; } }



		/// <summary>
		/// This is the last added item, or default(T0) when nothing was added.
		/// </summary>
		public T0 MostRecentSelection { get { return added.Count > 0 ? added[added.Count - 1] : default(T0); } }


		public int IndexOfTargetList { get { return indexOfTargetList; } }

		public IList<T0> TargetList { get { return owner.GetListByIndex(indexOfTargetList); } }

		public bool TargetListIsValid {
			get {
				IList<T0> targetList = TargetList;

				return targetList != null && targetList.Count > 0;
			}
		}

		/// <summary>
		/// Index 0 is the head of the chain and has no parent.
		/// </summary>
		public bool TargetListHasParent { get { return indexOfTargetList != 0; } }



		public int IndexOfParentList {
			get {
				if (!TargetListHasParent) { throw new InvalidOperationException(); }

				return IndexOfTargetList - 1;
			}
		}

		/// <summary>
		/// Returns null rather than throwing when there is no parent list.
		/// </summary>
		public IList<T0> ParentList { get { return TargetListHasParent ? owner.GetListByIndex(IndexOfParentList) : null; } }



		/// <summary>
		/// The list at MaxListIndex is the tail of the chain and has no child.
		/// </summary>
		public bool TargetListHasChild { get { return !(indexOfTargetList == owner.MaxListIndex); } }

		public int IndexOfChildList {
			get {
				if (!TargetListHasChild) { throw new InvalidOperationException(); }

				return IndexOfTargetList + 1;
			}
		}

		public IList<T0> ChildList { get { return TargetListHasChild ? owner.GetListByIndex(IndexOfChildList) : null; } }


		#region Methods

		/// <summary>
		/// True when this operation added the item. PublishSelection in ProcessTreeEditorSerializer
		/// relies on this to keep newly added results selected.
		/// </summary>
		public bool OrderVectorAndReplaceBuilder(T0 item) {
			return added.Contains(item);
		}


		/// <summary>
		/// True when this operation removed the item.
		/// </summary>
		public bool DisconnectOutlineAndReplaceBuilder(T0 item) {
			return removed.Contains(item);
		}


		public override string ToString() {
			return string.Format("listIndex={0}, added={1}, removed={2})", IndexOfTargetList, added.AsString(), removed.AsString());
		}


		/// <summary>
		/// Releases all references
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources) {
			// The finally block ensures base disposal runs even if clearing the references throws.
			try {
				if (canDisposeManagedResources) {
					added = null;
					removed = null;
					owner = null;
				}
			} finally {
				base.Dispose(canDisposeManagedResources);
			}
		}

		#endregion
	}
}
