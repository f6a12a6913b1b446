/*
 * Records one change to a list within an IconSiteBuilderType set: the target index, the added and
 * removed items, and whether they amount to a change. Navigation members reach the target list,
 * its parent at index-1 and its child at index+1 through the set's delegate, fetching them again
 * on every access. Disposal drops the lists and the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;


namespace Routing.ViewModels
{

    internal sealed class VectorSettingsBuilderType<T> : EphemeralObject
    {
        #region Fields

        private readonly int indexOfTargetList;
        private IconSiteBuilderType<T> containerSet;
        private IList<T> addedItems;
        private IList<T> removedItems;
        private bool representsAnyChange;

        #endregion

        /// <summary>
        /// The first list is stored as the added items and the second as the removed items.
        /// </summary>
        internal VectorSettingsBuilderType(int indexOfTargetList, IList<T> snapshotBefore, IList<T> snapshotAfter, IconSiteBuilderType<T> containerSet)
        {
            this.indexOfTargetList = indexOfTargetList;
            this.addedItems = snapshotBefore;
            this.removedItems = snapshotAfter;
            this.containerSet = containerSet;

            // An empty first list with a non-empty second list, e.g. nothing added and two
            // removed, is recorded as no change.
            if (snapshotBefore.Count == 0 && snapshotAfter.Count > 0)
            {
                this.RepresentsAnyChange = false;
                return;
            }
            // Equal counts where every first-list item occurs in the second also count as no
            // change: added {a,b} with removed {b,a} gives false, while added {a} with nothing
            // removed gives true.
            if (snapshotBefore.Count == snapshotAfter.Count && 
                (snapshotBefore.Count == 0 || snapshotBefore.All(snapshotAfter.Contains)))
            {
                this.RepresentsAnyChange = false;
                return;
            }

            this.RepresentsAnyChange = true;
        }

        public bool RepresentsAnyChange
        {
            get { return representsAnyChange; }
            private set
            {
                representsAnyChange = value;
            }
        }

        /// <summary>
        /// The last added item, or default(T) when nothing was added.
        /// </summary>
        public T MostRecentSelection
        {
            get
            {
                if (this.addedItems.Count > 0)
                {
                    return this.addedItems[this.addedItems.Count - 1];
                }
                else
                {
                    return default(T);
                }
            }
        }

        public int IndexOfTargetList { get { return indexOfTargetList; } }

        public IList<T> TargetList { get { return containerSet.GetListByIndex(indexOfTargetList); } }

        public bool TargetListIsValid { get { var list = this.TargetList; return list != null && list.Count > 0; } }

        /// <summary>
        /// Index 0 has no parent and MaxListIndex has no child; at those ends the index accessors
        /// throw InvalidOperationException, while the list accessors return null.
        /// </summary>
        public bool TargetListHasParent { get { return indexOfTargetList != 0; } }

        public int IndexOfParentList { get { if (!this.TargetListHasParent) throw new InvalidOperationException(); return this.IndexOfTargetList - 1; } }

        public IList<T> ParentList { get { if (!this.TargetListHasParent) return null; return containerSet.GetListByIndex(this.IndexOfParentList); } }

        public bool TargetListHasChild { get { return indexOfTargetList != containerSet.MaxListIndex; } }

        public int IndexOfChildList { get { if (!this.TargetListHasChild) throw new InvalidOperationException(); return this.IndexOfTargetList + 1; } }

        public IList<T> ChildList { get { if (!this.TargetListHasChild) return null; return containerSet.GetListByIndex(this.IndexOfChildList); } }


        /// <summary>
        /// Membership tests that use Contains on the added list here and on the removed list below.
        /// </summary>
        public bool ExitToolbarAndClearCommand(T item)
        {
            return addedItems.Contains(item);
        }

        public bool CheckServerAndClearCommand(T item)
        {
            return removedItems.Contains(item);
        }

        public override string ToString()
        {
            return string.Format(
                "listIndex={0}, added={1}, removed={2})",
                IndexOfTargetList,
                addedItems.AsString(false, true, " "),
                removedItems.AsString(false, true, " "));
        }

        #region Dispose implementation

        /// <summary>
        /// After disposal the added and removed lists and the set are null, so the list-based
        /// members throw NullReferenceException; base.Dispose runs in the finally block.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.addedItems = null;
                    this.removedItems = null;
                    this.containerSet = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
