using System;
using System.Collections.Generic;

using System.Linq;
using PRIRORA.UtilsLib;


namespace Routing.ViewModels
{
    /// <summary>
    ///     Describes a change of selection in one list
    ///     of a chain of lists
    /// </summary>
    /// <typeparam name="T">
    ///     The type of an element being selected
    /// </typeparam>
    internal sealed class OutlineEditorDriveConverter<T> : PRIRORA.UtilsLib.DisposableObject
    {
        /// <summary>
        ///     Index of the target list
        /// </summary>
        private readonly int mIndexSelection;
        /// <summary>
        ///     Factory that created this operation
        /// </summary>
        private WindowSerializerDriveConverter<T> mRingIdSelection;
        /// <summary>
        ///     Items added in this operation
        /// </summary>
        private IList<T> mAddedAndSelection;
        /// <summary>
        ///     Items removed in this operation
        /// </summary>
        private IList<T> mRemovedAndSelection;
        /// <summary>
        ///     List contains any change
        /// </summary>
        private bool mRepresentsAnyChangeAndSelection;

        /// <summary>
        ///     Creates an instance
        /// </summary>
        /// <param name="indexSelection">
        ///     The index of the target list
        /// </param>
        /// <param name="added">
        ///     Items added
        /// </param>
        /// <param name="removed">
        ///     Items removed
        /// </param>
        /// <param name="ringIdSelection">
        ///     Factory that created this operation
        /// </param>
        internal OutlineEditorDriveConverter(int indexSelection, IList<T> added, IList<T> removed, WindowSerializerDriveConverter<T> ringIdSelection)
        {
            mIndexSelection = indexSelection;
            mAddedAndSelection = added;
            mRemovedAndSelection = removed;
            mRingIdSelection = ringIdSelection;
            // A change that only removes items and adds none still counts as a change, so a pure
            // deselection gets follow-up work.
            if (added.Count == 0 && removed.Count > 0)
            {
                RepresentsAnyChange = true;
                return;
            }
            // The same items added and removed (for example added {A}, removed {A}) cancel out;
            // two empty lists also land here as no change.
            if (added.Count == removed.Count && (added.Count == 0 || added.All(removed.Contains)))
            {
                RepresentsAnyChange = false;
                return;
            }
            RepresentsAnyChange = true;
        }

        /// <summary>
        ///     Returns whether this list represents any change
        /// </summary>
        public bool RepresentsAnyChange
        {
            get { return mRepresentsAnyChangeAndSelection; }
            private set { mRepresentsAnyChangeAndSelection = value; }
        }

        /// <summary>
        ///     Returns the most recent selection in this list
        /// </summary>
        public T MostRecentSelection
        {
            get
            {
                if (mAddedAndSelection.Count > 0)
                {
                    // The last added item is taken as the most recent pick; with nothing added the
                    // result is the default of T, null for reference types.
                    return mAddedAndSelection[mAddedAndSelection.Count - 1];
                }
                return default(T);
            }
        }

        /// <summary>
        ///     The index of the current target list
        /// </summary>
        public int IndexOfTargetList
        {
            get { return mIndexSelection; }
        }

        /// <summary>
        ///     The current target list
        /// </summary>
        public IList<T> TargetList
        {
            // This is not cached, so two reads can return different lists if the lookup function's
            // source changes in between.
            get { return mRingIdSelection.GetListByIndex(mIndexSelection); }
        }

        /// <summary>
        ///     Whether the target list is valid
        /// </summary>
        public bool TargetListIsValid
        {
            get
            {
                IList<T> list = TargetList;
                // A null list and an empty list are both treated as invalid.
                return list != null && list.Count > 0;
            }
        }

        /// <summary>
        ///     Whether target list has a parent
        /// </summary>
        public bool TargetListHasParent
        {
            // Index 0 is the top of the chain, so only it lacks a parent.
            get { return mIndexSelection != 0; }
        }

        /// <summary>
        ///     Gets parent list index
        /// </summary>
        /// <exception cref="InvalidOperationException">
        ///     There is no parent list.
        /// </exception>
        public int IndexOfParentList
        {
            get 
            {
                if (!TargetListHasParent)
                {
                    // Callers should check TargetListHasParent first; ParentList does that and
                    // returns null instead of throwing.
                    throw new InvalidOperationException();
                }
                return IndexOfTargetList - 1; 
            }
        }
        /// <summary>
        ///     Returns parent list
        /// </summary>
        public IList<T> ParentList
        {
            get
            {
                if (!TargetListHasParent)
                {
                    return null;
                }
                return mRingIdSelection.GetListByIndex(IndexOfParentList);
            }
        }

        /// <summary>
        ///     Whether target list has a child
        /// </summary>
        public bool TargetListHasChild
        {
            // Only the list at the maximum index lacks a child; with a maximum of 2, lists 0 and 1
            // have children.
            get { return mIndexSelection != mRingIdSelection.MaxListIndex; }
        }

        /// <summary>
        ///     Gets child list index
        /// </summary>
        /// <exception cref="InvalidOperationException">
        ///     There is no child list.
        /// </exception>
        public int IndexOfChildList
        {
            get
            {
                if (!TargetListHasChild)
                {
                    // Callers should check TargetListHasChild first; ChildList does that and
                    // returns null instead of throwing.
                    throw new InvalidOperationException();
                }
                return IndexOfTargetList + 1;
            }
        }

        /// <summary>
        ///     Returns child list
        /// </summary>
        public IList<T> ChildList
        {
            get
            {
                if (!TargetListHasChild)
                {
                    return null;
                }
                return mRingIdSelection.GetListByIndex(IndexOfChildList);
            }
        }

        /// <summary>
        ///     Returns whether an element was added
        /// </summary>
        /// <param name="item"></param>
        public bool RegisterToolbarAndAddCommand(T item)
        {
            // Membership uses the list's Contains, so equality follows T's Equals.
            return mAddedAndSelection.Contains(item);
        }

        /// <summary>
        ///     Returns whether an element was removed
        /// </summary>
        /// <param name="item"></param>
        public bool BatchBuildControlAndAddCommand(T item)
        {
            return mRemovedAndSelection.Contains(item);
        }

        /// <summary>
        ///     Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        ///     A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return
                string.Format(
                    "listIndex={0}, added={1}, removed={2})",
                    IndexOfTargetList,
                    mAddedAndSelection.AsString(),
                    mRemovedAndSelection.AsString());
        }

        /// <summary>
        ///     Cleanup code that is specific to a resource type
        /// </summary>
        /// <param name="canDisposeManagedResources">
        ///     Dispose method was called from Dispose()
        /// </param>
        protected override void Dispose(bool canDisposeManagedResources) {
            try {
            if (canDisposeManagedResources) {
                // Dropping the references lets the lists and factory be collected; any member that
                // reads them afterwards would fail.
                mAddedAndSelection = null;
                mRemovedAndSelection = null;
                mRingIdSelection = null;
            }
            } finally {
                // The base cleanup runs even if clearing the fields throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
