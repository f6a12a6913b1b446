/*
 * Keeps one downgrade element per snapshot while that snapshot is being downgraded.
 * DowngradeStarts creates a fresh T, each DowngradeMemento passes its memento to that T, and
 * DowngradeEnds lets the T finish and then drops it.
 */
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
    public class SnapshotStorageGenericStorageDowngrader<T> : ISnapshotStorageGenericStorageDowngrader where T : ISnapshotStorageGenericStorageDowngraderElement, new()
    {
        #region Fields

        private readonly Dictionary<ISnapshot, T> elements = new Dictionary<ISnapshot, T>();

        #endregion

        #region Constructors

        public SnapshotStorageGenericStorageDowngrader()
        {
        }

        public void DowngradeStarts(ISnapshot snapshot)
        {
            // Dictionary.Add throws if this snapshot is already being downgraded, so each Starts
            // must be matched by an Ends.
            elements.Add(snapshot, new T());
        }

        public void DowngradeMemento(ISnapshot snapshot, int automationVersion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
        {
            // The indexer throws KeyNotFoundException if DowngradeStarts was not called first for
            // this snapshot.
            elements[snapshot].DowngradeMemento(automationVersion, memento);
        }

        public void DowngradeEnds(ISnapshot snapshot, int automationVersion, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
        {
            elements[snapshot].DowngradeComplete(automationVersion, snapshot, upgradeDowngradeMetadata);
            elements.Remove(snapshot);
        }

        #endregion

    }

}
