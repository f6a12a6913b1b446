/*
 * Keeps one TGroupingType accumulator per QueueLayout key. RebuildNode creates the accumulator,
 * DetachMenu feeds mementos to its AttachContext, and SearchServer passes the key and node list to
 * its CloseConfig and then discards it. Calls for a key must come in that order.
 */
using System.Collections.Generic;

using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
    public class AssemblyFactory<TGroupingType> : BookmarkStream where TGroupingType : MenuItemSerializer, new()
    {
        private readonly Dictionary<QueueLayout, TGroupingType>
            childHandler = new Dictionary<QueueLayout, TGroupingType>();

        public AssemblyFactory()
        {
        }

        public void RebuildNode(QueueLayout childHandler)
        {
            // Dictionary.Add throws ArgumentException if the key already has an open entry; the
            // other two methods throw KeyNotFoundException for a key that has none.
            this.childHandler.Add(childHandler, new TGroupingType());
        }

        public void DetachMenu(QueueLayout childHandler, int sessionPosition, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento idInstance)
        {
            this.childHandler[childHandler].AttachContext(sessionPosition, idInstance);
        }

        public void SearchServer(QueueLayout childHandler, int sessionPosition, List<NodeProvider> idInstance)
        {
            this.childHandler[childHandler].CloseConfig(sessionPosition, childHandler, idInstance);
            // The entry is removed only after CloseConfig returns, so an exception there leaves it
            // in place.
            this.childHandler.Remove(childHandler);
        }
    }
}
