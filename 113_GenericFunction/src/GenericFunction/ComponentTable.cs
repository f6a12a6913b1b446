/*
 * Holds one shared AssemblyFactory whose per-key entries collect mementos and, when closed, hand
 * them to the key's FindDockingPane. RebuildNode passes that factory and a name to
 * SnapshotStorageGenericStorage.CheckMenuItem, then passes the same name to
 * Assigner.TheAssigner.DepricateName.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;

namespace PRIRORA.GenericFunctionLib
{
    public static class ComponentTable
    {
        private class TeltanexSettings : MenuItemSerializer
        {
            /// <summary>
            /// Created on the first AttachContext call; it stays null if nothing is attached.
            /// </summary>
            private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> userDataAvailable;

            /// <summary>
            /// The int index is ignored, and mementos are kept in arrival order.
            /// </summary>
            public void AttachContext(int childHandler, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento sessionPosition)
            {
                if (userDataAvailable == null)
                {
                    userDataAvailable = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>();
                }

                userDataAvailable.Add(sessionPosition);
            }

            public void CloseConfig(int childHandler, QueueLayout sessionPosition, List<NodeProvider> idInstance)
            {
                // If no mementos were collected, FindDockingPane is never called; the node list is
                // not used in either case.
                if (userDataAvailable == null || userDataAvailable.Count == 0)
                {
                    return;
                }

                sessionPosition.FindDockingPane(userDataAvailable);
            }
        }

        private static readonly AssemblyFactory<TeltanexSettings> childHandler;

        /// <summary>
        /// The static constructor creates the single factory before any RebuildNode call can use
        /// it.
        /// </summary>
        static ComponentTable()
        {
            childHandler = new AssemblyFactory<TeltanexSettings>();
        }
        
        public static void RebuildNode(string childHandler, AssignerRegularity? sessionPosition = null)
        {
            SnapshotStorageGenericStorage.CheckMenuItem(ComponentTable.childHandler, childHandler, sessionPosition);
            Assigner.TheAssigner.DepricateName(childHandler);
        }
    }
}
