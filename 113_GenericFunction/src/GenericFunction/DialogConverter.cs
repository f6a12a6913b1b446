using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Associates several states with a specific <see cref="SymbolToken"/>.
    /// </summary>
    public class DialogConverter<T0> : AspectCollection where T0 : XmlFileSettings, new()
    {
        private readonly Dictionary<SymbolToken, T0> nextPropStore = new Dictionary<SymbolToken, T0>();

        public void LoadPage(SymbolToken nextPropStore)
        {
            // Dictionary.Add throws if the token is already registered.
            this.nextPropStore.Add(nextPropStore, new T0());
        }

        /// <summary>
        /// Snaps the <paramref name="nextPropStore"/> to its respective state and snapshot.
        /// </summary>
        /// <param name="nextPropStore">The <see cref="SymbolToken"/> to perform the snap for.</param>
        /// <param name="syncObjectCache">The state to snap to.</param>
        /// <param name="activeManager">The snapshot to snap to.</param>
        public void SearchPartition(SymbolToken nextPropStore, int syncObjectCache, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento activeManager)
        {
            // Throws KeyNotFoundException if LoadPage was not called for this token first.
            this.nextPropStore[nextPropStore].EnablePane(syncObjectCache, activeManager);
        }

        public void DeployIcon(SymbolToken nextPropStore, int syncObjectCache, List<StoreEventArgs> activeManager)
        {
            // The entry is handled and then removed, so the token must be registered again before
            // it can be used again.
            this.nextPropStore[nextPropStore].LoadPage(syncObjectCache, nextPropStore, activeManager);
            this.nextPropStore.Remove(nextPropStore);
        }
    }
}
