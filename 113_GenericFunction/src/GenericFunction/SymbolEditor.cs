/*
 * Same shape as ReferenceQueue: an int with a snapshot memento, or an int with a MenuItemInfo and
 * a DomainProvider list.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib {
    public interface SymbolEditor {
        void DeployCommand(int queryID, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento activeFont);

        void AttachFile(int queryID, MenuItemInfo activeFont, List<DomainProvider> sessionCache);
    }
}
