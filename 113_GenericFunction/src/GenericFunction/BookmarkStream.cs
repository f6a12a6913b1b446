/*
 * Declares three operations over a QueueLayout: a rebuild, a step taking an index and snapshot
 * memento, and one taking an index and node list.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;

namespace PRIRORA.GenericFunctionLib
{
    public interface BookmarkStream
    {
        void RebuildNode(QueueLayout queue);

        void DetachMenu(QueueLayout queue, int index,
                                    SnapshotGenericStorageMemento memento);

        void SearchServer(QueueLayout queue, int index, List<NodeProvider> nodes);
    }
}
