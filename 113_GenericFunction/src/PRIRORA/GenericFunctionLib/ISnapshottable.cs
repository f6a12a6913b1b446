using System;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Object whose state can be stored in and recalled from snapshots.
    /// </summary>
    public interface ISnapshottable
    {
        /// <summary>
        /// Tells the interface object to replace its memento with itself, storing the new value
        /// </summary>
        void ClearCurrentMemento();

        /// <summary>
        /// Tells the interface object to clear its transient edit memento, discarding any pending edit store values
        /// </summary>
        void ClearEditMemento();

        /// <summary>
        /// Tells the interface object it should inject its stored 'edit' value into itself and then fire that value
        /// </summary>
        void FireEditMemento();

        /// <summary>
        /// Stores an item (recording its controlling memento in the snapshot object if it has not already been cloned
        /// into the given snapshot
        /// </summary>
        void StoreInSnapshot(ISnapshot snapShot, StoreMode storeMode, ISnapshotFilter filter);

        /// <summary>
        /// Prepares firing from the given thread.
        /// </summary>
        void PrepareForFire(int threadId);

        /// <summary>
        /// Restores the stored state from the snapshottable's internal stored memento object
        /// </summary>
        void Fire();

        /// <summary>
        /// Fires part way between values, for percentage fades.
        /// </summary>
        void FirePercentage(double percentage);

        /// <summary>
        /// Fires this snapshottable to a particular CombineSnapShot in which we're crossfading from one to another
        /// </summary>
        /// <param name="crossfadeCollection">List of snaps we forward to</param>
        /// <param name="filterArgs">the filter we're to fire by</param>
        void FireToCrossfade(ISnapshotCrossfadeCollection crossfadeCollection, SnapshotFilterArgs filterArgs);

        /// <summary>
        /// Raised when a user changes the value directly.
        /// </summary>
        event EventHandler UserInput;

        /// <summary>
        /// Stores true if any element of memento changing (or appearing or disappearing) relative to input filtered list of mementos.
        /// </summary>
        void PendingChanges(ref bool changes, ISnapshotFilter filter, PendingChangesMode changesMode);

        /// <summary>
        /// Applies a filter to store, recall or both.
        /// </summary>
        void SetFilter(ISnapshotFilter snapFilt, FilterSetMode setMode, SnapshotFilterArgs filtArgs);
    }
}
