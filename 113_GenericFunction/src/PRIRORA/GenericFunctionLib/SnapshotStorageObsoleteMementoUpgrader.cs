/*
 * Registers function names as obsolete so that their mementos are removed from snapshots during
 * upgrade, and marks each name as deprecated with the assigner. One shared upgrader creates an
 * ObsoleteMementoRemover for each snapshot. That remover collects every memento passed to it, then
 * removes them all from the snapshot in one call when the upgrade completes.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public static class SnapshotStorageObsoleteMementoUpgrader
    {
        #region Fields

        /// <summary>
        /// The same instance is passed with every registered name.
        /// </summary>
        private static readonly SnapshotStorageGenericStorageUpgrader<ObsoleteMementoRemover> upgrader;

        #endregion

        #region Constructors

        static SnapshotStorageObsoleteMementoUpgrader()
        {
            upgrader = new SnapshotStorageGenericStorageUpgrader<ObsoleteMementoRemover>();
        }

        public static void RegisterObsoleteMemento(string name, AssignerRegularity? regularity = null)
        {
            SnapshotStorageGenericStorage.RegisterUpgrader(upgrader, name, regularity);
            Assigner.TheAssigner.DeprecateFunctionName(name);
        }

        #endregion

        #region Nested types

        private class ObsoleteMementoRemover : ISnapshotStorageGenericStorageUpgraderElement
        {
            #region Fields

            private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> obsoleteMementos;

            #endregion

            #region Constructors

            public ObsoleteMementoRemover()
            {
            }

            public void UpgradeMemento(int automationVerion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
            {
                // The list is created only when the first memento arrives, so a snapshot with no
                // matching mementos leaves it null.
                if (obsoleteMementos == null)
                {
                    obsoleteMementos = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>();
                }
                obsoleteMementos.Add(memento);
            }

            public void UpgradeComplete(int automationVersion, ISnapshot snapshot, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
            {
                // Covers both the null and the empty case, so RemoveList is called only when there
                // is something to remove.
                if (obsoleteMementos == null || obsoleteMementos.Count == 0)
                {
                    return;
                }

                // Removal waits until all mementos for the snapshot have been seen, rather than
                // happening as each one arrives.
                snapshot.RemoveList(obsoleteMementos);
            }

            #endregion
        }

        #endregion
    }
}
