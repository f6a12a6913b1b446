/*
 * Has the same three members as BookmarkStream: a queue rebuild, a snapshot-memento step and a
 * node-list step, each on a QueueLayout.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;

namespace PRIRORA.GenericFunctionLib
{
    public interface PathLayout
    {
        void RebuildNode(QueueLayout queue);

        void DetachMenu(QueueLayout queue, int index,
                                    SnapshotGenericStorageMemento memento);

        void SearchServer(QueueLayout queue, int index, List<NodeProvider> nodes);
    }
}
