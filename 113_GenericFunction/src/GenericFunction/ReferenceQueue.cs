/*
 * Two operations keyed by an int: one takes a snapshot memento, and the other takes a MenuItemInfo
 * with a DomainProvider list.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib {
    public interface ReferenceQueue {
        void SearchComponent(int queryID, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento activeFont);

        void UncheckRegistry(int queryID, MenuItemInfo activeFont, List<DomainProvider> sessionCache);
    }
}
