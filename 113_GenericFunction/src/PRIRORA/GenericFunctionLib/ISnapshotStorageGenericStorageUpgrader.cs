/*
 * Upgrade contracts for snapshot generic-storage mementos. An upgrader gets a start call per
 * snapshot, then one call per memento with the automation version, then an end call that receives
 * the metadata list. The element interface has the memento and completion calls but no start call.
 */
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
    public interface ISnapshotStorageGenericStorageUpgrader
    {
        void UpgradeStarts(ISnapshot snapshot);

        void UpgradeMemento(ISnapshot snapshot, int automationVersion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento);

        void UpgradeEnds(ISnapshot snapshot, int automationVersion, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata);
    }

    public interface ISnapshotStorageGenericStorageUpgraderElement
    {
        void UpgradeMemento(int automationVerion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento);

        void UpgradeComplete(int automationVerion, ISnapshot snapshot, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata);
    }
}
