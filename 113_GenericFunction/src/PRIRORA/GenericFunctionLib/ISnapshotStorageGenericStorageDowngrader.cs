/*
 * Downgrade contracts for snapshot generic-storage mementos. A downgrader gets a start call per
 * snapshot, then one call per memento with the automation version, then an end call that receives
 * the metadata list. The element interface has the memento and completion calls but no start call.
 */
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
    public interface ISnapshotStorageGenericStorageDowngrader
    {
        void DowngradeStarts(ISnapshot snapshot);

        void DowngradeMemento(ISnapshot snapshot, int automationVersion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento);

        void DowngradeEnds(ISnapshot snapshot, int automationVersion, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata);
    }

    public interface ISnapshotStorageGenericStorageDowngraderElement
    {
        void DowngradeMemento(int automationVersion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento);

        void DowngradeComplete(int automationVersion, ISnapshot snapshot, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata);
    }
}
