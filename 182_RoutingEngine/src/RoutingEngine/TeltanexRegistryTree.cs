/*
 * Finds or claims a receiving stream on the host where a connection ends. It first reuses an
 * unused matching receiver, then refuses configuration nodes, then asks a stack node to allocate
 * one. Result records the outcome next to each return value.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using ActivatorHelperRegistryTree = PRIRORA.RoutingEngine.Route.ActivatorHelperRegistryTree;

namespace PRIRORA.RoutingEngine
{
    internal class TeltanexRegistryTree : DomainLayoutRegistryTree
    {
        private EmulatorDesignerRegistryTree designer;

        public TeltanexRegistryTree(TeltanexFactoryRegistryTree context, 
                                ActivatorHelperRegistryTree route, 
                                EmulatorDesignerRegistryTree designer)
            : base(context, route)
        {
            this.designer = designer;
        }

        public ConditionListRegistryTree EnableActivatorAndTestStream(Connection connection)
        {
            var node = EnableMethodAndTestStream(connection.ToTerminal.HostID);
            if (node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The sender's Tx slot becomes the Rx slot that a non-virtual receiver must have, both
            // in SortForm and in the allocation.
            var sender = designer.JoinAspect as TreeNodeLoaderRegistryTree;
            var slot = sender.Tx.SlotNumber;
            var stream = node.SortForm(Path, connection, slot);
            if (stream != null)
            {
                Result = Result.Ok;
                return stream;
            }

            // Reached only when nothing could be reused; such a node gets NoStream and no
            // allocation is attempted.
            var config = node as ConfigHelperRegistryTree;
            if (config != null)
            {
                Result = Result.NoStream;
                return null;
            }

            var stack = node as ToolbarStackRegistryTree;
            if (stack != null)
            {
                stream = stack.ListMemory.LoadControl(
                    DisableStreamAndTestStream, Path, connection, slot);
            }

            // A node that is neither kind leaves stream null, so it ends here with
            // InsufficientResources, not NoStream.
            if (stream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }
            return stream;
        }

        /// <summary>
        /// Drops the designer before the base clears the context and route.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    designer = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
