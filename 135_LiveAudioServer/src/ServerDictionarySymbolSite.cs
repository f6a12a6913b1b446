/*
 * Collects memento additions and removals for one snapshot during an upgrade and applies them in
 * one step. ConnectNode and ChangeCommand append to separate pending lists. UncheckAssembly
 * flushes additions first, then removals, and resets both lists, so a second call does nothing
 * until more are queued. The path-formatter metadata set through DisposeFunction supplies the
 * regularity and its index for IncreaseSolution and ToString, so it must be assigned before either
 * is called.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    // ReSharper disable once InconsistentNaming
    internal sealed class ServerDictionarySymbolSite
    {
        /// <summary>
        /// Starts as null despite the non-nullable type. Until DisposeFunction is set,
        /// IncreaseSolution and ToString dereference null and throw.
        /// </summary>
        private PathFormatterUpgradeDowngradeMetadata pathMetadata = null!;
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>? addedMementos;
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>? removedMementos;
        private readonly ISnapshot snapshot;
        private int automationVersion;

        public ServerDictionarySymbolSite(ISnapshot snapshot)
        {
            PriroraAssert.Assert(snapshot != null, "snapshot != null");
            this.snapshot = snapshot;
        }

        public ISnapshot Snapshot => snapshot;

        public int AutomationVersion
        {
            get => automationVersion;
            set => automationVersion = value;
        }

        public PathFormatterUpgradeDowngradeMetadata DisposeFunction
        {
            get => pathMetadata;
            set
            {
                PriroraAssert.Assert(value != null);
                pathMetadata = value;
            }
        }

        public void ConnectNode(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementosToAdd)
        {
            PriroraAssert.Assert(mementosToAdd != null && PriroraAssert.ForAll(mementosToAdd, m => m != null), "mementosToAdd != null && PriroraAssert.ForAll(mementosToAdd, m => m != null)");
            // The first batch is copied into a new list and later batches are appended. Duplicates
            // across calls are kept, and the caller's collection is not held.
            if (addedMementos == null)
                addedMementos = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>(mementosToAdd);
            else
                addedMementos.AddRange(mementosToAdd);
        }

        public void ChangeCommand(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementosToRemove)
        {
            // Same pattern as ConnectNode, but kept in a separate list so removals are never mixed
            // with additions.
            PriroraAssert.Assert(mementosToRemove != null && PriroraAssert.ForAll(mementosToRemove, m => m != null), "mementosToRemove != null && PriroraAssert.ForAll(mementosToRemove, m => m != null)");
            if (removedMementos == null)
                removedMementos = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>(mementosToRemove);
            else
                removedMementos.AddRange(mementosToRemove);
        }

        public void UncheckAssembly()
        {
            // AddList is called before RemoveList. Setting each list to null after use means a
            // repeated call cannot apply the same batch twice.
            if (addedMementos != null)
            {
                Snapshot.AddList(addedMementos);
                addedMementos = null;
            }

            if (removedMementos != null)
            {
                Snapshot.RemoveList(removedMementos);
                removedMementos = null;
            }
        }

        /// <summary>
        /// Only the index and section come from the caller. For example, metadata with Regular 3
        /// and a call with index 5 give a site with Regular 3 and Index 5 under the metadata's
        /// regularity.
        /// </summary>
        public RegistryServiceSymbolSite IncreaseSolution(int index, AutoSection autoSection)
        {
            return new RegistryServiceSymbolSite
            {
                Regularity = DisposeFunction.Regularity,
                Regular = DisposeFunction.Regular,
                Index = index,
                AutoSection = autoSection
            };
        }

        public override string ToString()
        {
            // For example, regularity R with Regular 2 and automation version 4 formats as "R.2
            // [auto version 4]".
            return $"{DisposeFunction.Regularity}.{DisposeFunction.Regular} [auto version {AutomationVersion}]";
        }
    }
}
