/*
 * Declares one method taking an index and snapshot memento, and one taking an index, a queue and a
 * node list.
 */
using PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;

namespace PRIRORA.GenericFunctionLib
{
    public interface MenuItemSerializer
    {
        void AttachContext(int index, SnapshotGenericStorageMemento memento);
        void CloseConfig(int index, QueueLayout queue, System.Collections.Generic.List<NodeProvider> nodes);
    }
}
