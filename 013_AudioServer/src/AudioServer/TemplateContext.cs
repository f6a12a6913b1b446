using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// Upgrades the "LayerBankSetting" mementos of an older snapshot. The layer bank setting is kept
    /// per bay; the console-wide mementos (the regularity the upgrader is registered for) have no
    /// function now, so they are collected and removed from the snapshot once its upgrade ends.
    /// </summary>
    internal class TemplateContext : ISnapshotStorageGenericStorageUpgraderElement
    {
        private List<ISnapshotMemento> consoleWideMementos;

        public void UpgradeMemento(int automationVerion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
        {
            if (consoleWideMementos == null)
            {
                consoleWideMementos = new List<ISnapshotMemento>();
            }

            consoleWideMementos.Add(memento);
        }

        public void UpgradeComplete(int automationVerion, ISnapshot snapshot, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
        {
            if (consoleWideMementos != null)
            {
                snapshot.RemoveList(consoleWideMementos);
                consoleWideMementos = null;
            }
        }
    }
}
