using GenericFunction;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace GenericFunction {
    /// <summary>
    /// Same shape as SymbolEditor with different method names.
    /// </summary>
    public interface ReferenceQueue {
        void SearchComponent(int queryID, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento activeFont);

        void UncheckRegistry(int queryID, MenuItemInfo activeFont, List<DomainProvider> sessionCache);
    }
}
