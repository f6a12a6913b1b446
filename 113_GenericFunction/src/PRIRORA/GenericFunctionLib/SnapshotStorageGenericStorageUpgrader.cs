/*
 * Keeps one upgrade element per snapshot while that snapshot is being upgraded. UpgradeStarts
 * creates a fresh T, each UpgradeMemento passes its memento to that T, and UpgradeEnds lets the T
 * complete and then drops it.
 */
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
    public class SnapshotStorageGenericStorageUpgrader<T> : ISnapshotStorageGenericStorageUpgrader where T : ISnapshotStorageGenericStorageUpgraderElement, new()
    {
        #region Fields

        private readonly Dictionary<ISnapshot, T> elements = new Dictionary<ISnapshot, T>();

        #endregion

        #region Constructors

        public SnapshotStorageGenericStorageUpgrader()
        {
        }

        public void UpgradeStarts(ISnapshot snapshot)
        {
            // Dictionary.Add throws if this snapshot is already being upgraded, so each Starts
            // must be matched by an Ends.
            elements.Add(snapshot, new T());
        }

        public void UpgradeMemento(ISnapshot snapshot, int automationVersion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
        {
            // Throws KeyNotFoundException unless UpgradeStarts was called first for this snapshot.
            elements[snapshot].UpgradeMemento(automationVersion, memento);
        }

        public void UpgradeEnds(ISnapshot snapshot, int automationVersion, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
        {
            elements[snapshot].UpgradeComplete(automationVersion, snapshot, upgradeDowngradeMetadata);
            elements.Remove(snapshot);
        }

        #endregion
    }
}
