/*
 * Base for snapshot upgrade elements that collect mementos during an upgrade and, once the upgrade
 * completes, hand them to a set of handlers. UpgradeMemento only buffers each memento in arrival
 * order. UpgradeComplete filters on the metadata, builds a ServerDictionarySymbolSite for the
 * snapshot, and passes it to each entry of IncreaseSolution together with a
 * ToolboxConverterSymbolSite over the buffer. Subclasses supply which regularities qualify and
 * which handlers run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    internal abstract class FormListSymbolSite :
        ISnapshotStorageGenericStorageUpgraderElement
    {
        /// <summary>
        /// Created on the first memento. It stays null if none arrived, and UpgradeComplete then
        /// substitutes an empty sequence.
        /// </summary>
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>? upgradedMementos;

        protected abstract IEnumerable<AssignerRegularity> UncheckAssembly { get; }

        protected abstract IEnumerable<ConditionContextSymbolSite> IncreaseSolution { get; }

        #region Implementation of ISnapshotStorageGenericStorageUpgraderElement

        void ISnapshotStorageGenericStorageUpgraderElement.UpgradeMemento(
            int version,
            SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
        {
            if (upgradedMementos == null)
                upgradedMementos = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>();
            upgradedMementos.Add(memento);
        }

        void ISnapshotStorageGenericStorageUpgraderElement.UpgradeComplete(
            int version,
            ISnapshot snapshot, List<UpgradeDowngradeMetadata>? metadataList)
        {
            // Each of these checks returns silently: when there is no metadata list, no
            // path-formatter metadata, a regularity outside UncheckAssembly, or partial-snapshot
            // metadata whose AutoSections lack Network. When there is no partial-snapshot metadata
            // at all, the upgrade proceeds.
            if (metadataList == null) return;
            if (metadataList.Find(m => m is PathFormatterUpgradeDowngradeMetadata) is not PathFormatterUpgradeDowngradeMetadata pathMetadata) return;
            if (!UncheckAssembly.Contains(pathMetadata.Regularity)) return;
            if (metadataList.Find(m => m is PartialSnapshotUpgradeDowngradeMetadata) is PartialSnapshotUpgradeDowngradeMetadata metadata &&
                !metadata.AutoSections.Contains(AutoSection.Network))
                return;

            var site = new ServerDictionarySymbolSite(snapshot)
            {
                AutomationVersion = version,
                DisposeFunction = pathMetadata
            };

            foreach (var eventSite in IncreaseSolution)
            {
                // A fresh wrapper is built per handler over the same buffer, which is never
                // cleared here, so every handler sees the same mementos.
                eventSite.UnregisterXmlFile(site, new ToolboxConverterSymbolSite(upgradedMementos ?? Enumerable.Empty<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>()));
            }
        }

        #endregion
    }
}
