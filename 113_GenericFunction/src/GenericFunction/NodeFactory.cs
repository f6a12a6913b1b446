/*
 * Keeps one TGroupingType per QueueLayout key. RebuildNode creates it, DetachMenu forwards
 * mementos to its LoadMenuItem, and SearchServer calls its RebuildNode with the key and node list
 * and then drops it. Calls for a key must come in that order.
 */
using System.Collections.Generic;

using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
    public class NodeFactory<TGroupingType> : PathLayout where TGroupingType : VectorContext, new()
    {
        private readonly Dictionary<QueueLayout, TGroupingType>
            childHandler = new Dictionary<QueueLayout, TGroupingType>();

        public NodeFactory()
        {
        }

        public void RebuildNode(QueueLayout childHandler)
        {
            // Adding a key that already has an entry throws ArgumentException; DetachMenu or
            // SearchServer on an absent key throws KeyNotFoundException.
            this.childHandler.Add(childHandler, new TGroupingType());
        }

        public void DetachMenu(QueueLayout childHandler, int sessionPosition, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento idInstance)
        {
            this.childHandler[childHandler].LoadMenuItem(sessionPosition, idInstance);
        }

        public void SearchServer(QueueLayout childHandler, int sessionPosition, List<NodeProvider> idInstance)
        {
            this.childHandler[childHandler].RebuildNode(sessionPosition, childHandler, idInstance);
            this.childHandler.Remove(childHandler);
        }
    }
}
