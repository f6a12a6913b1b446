/*
 * Describes one change to a stack of lists indexed from 0 to a maximum: the items added to and
 * removed from the target list, plus access through the owning set to the target, parent (index
 * minus one) and child (index plus one) lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace Routing.ViewModels
{
	internal sealed class ReferenceStackConditionInfo<T> : EphemeralObject
	{
		private IList<T> addedItems;
		private IList<T> removedItems;
		private StreamSiteConditionInfo<T> listSet;

		internal ReferenceStackConditionInfo ( int indexOfTargetList, [NotNull] IList<T> added, [NotNull] IList<T> removed, StreamSiteConditionInfo<T> owner )
		{
			IndexOfTargetList	= indexOfTargetList;
			addedItems		= added;
			removedItems		= removed;
			listSet			= owner;

			// A pure removal, or an equal-sized add and remove of the same items, is not a change:
			// added {a} with removed {a} gives false, while added {a,b} with removed {b} gives
			// true.
			if (added.Count == 0 && removed.Count > 0) RepresentsAnyChange = false;
			else if (added.Count == removed.Count && ( added.Count == 0 || added.All(removed.Contains) )) RepresentsAnyChange = false;
			else RepresentsAnyChange = true;
		}

		public bool RepresentsAnyChange { get; private set; }

		/// <summary>
		/// Last added item, or default when nothing was added.
		/// </summary>
		public T MostRecentSelection => addedItems.Count > 0 ? addedItems[addedItems.Count - 1] : default(T);

		public int IndexOfTargetList { get; }

		public IList<T> TargetList => listSet.GetListByIndex(IndexOfTargetList);

		public bool TargetListIsValid => TargetList?.Count > 0;


		public bool TargetListHasParent => IndexOfTargetList != 0;

		/// <summary>
		/// Index 0 has no parent, so asking for its index throws instead of returning -1.
		/// </summary>
		public int IndexOfParentList => TargetListHasParent ? IndexOfTargetList - 1 : throw new InvalidOperationException();

		public IList<T> ParentList => TargetListHasParent ? listSet.GetListByIndex(IndexOfParentList) : null;


		public bool TargetListHasChild => IndexOfTargetList != listSet.MaxListIndex;

		public int IndexOfChildList => TargetListHasChild ? IndexOfTargetList + 1 : throw new InvalidOperationException();

		public IList<T> ChildList => TargetListHasChild ? listSet.GetListByIndex(IndexOfChildList) : null;


		public bool CheckDirectoryAndDisconnectNetwork ( T item ) => addedItems.Contains(item);

		public bool DeleteBookmarkAndDisconnectNetwork ( T item ) => removedItems.Contains(item);

		public override string ToString () => $"listIndex={IndexOfTargetList}, added={addedItems.AsString(false, true, " ")}, removed={removedItems.AsString(false, true, " ")})";

		/// <summary>
		/// Clears the list and owner references when disposing; the finally block makes base
		/// disposal run regardless.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			try
			{
				if (disposing)
				{
					addedItems	= null;
					removedItems	= null;
					listSet		= null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
