/*
 * Declares the same three MenuItemInfo operations as ContextStream, with identical parameter
 * lists, under a separate interface type.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib {
    public interface MethodSerializer {
        void AttachFile(MenuItemInfo queryID);

        void ReduceSelection(MenuItemInfo queryID, int activeFont, PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage.SnapshotGenericStorageMemento sessionCache);

        void PublishClient(MenuItemInfo queryID, int activeFont, List<DomainProvider> sessionCache);
    }
}
