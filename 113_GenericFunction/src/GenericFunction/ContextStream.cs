/*
 * Declares three operations on a MenuItemInfo. Two of them also take an int plus either a snapshot
 * memento or a DomainProvider list, and MethodSerializer declares identical signatures.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib {
    public interface ContextStream {
        void AttachFile(MenuItemInfo queryID);

        void ReduceSelection(MenuItemInfo queryID, int activeFont, PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage.SnapshotGenericStorageMemento sessionCache);

        void PublishClient(MenuItemInfo queryID, int activeFont, List<DomainProvider> sessionCache);
    }
}
