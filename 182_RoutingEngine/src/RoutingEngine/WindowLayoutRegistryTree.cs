/*
 * Finds or claims the transmitting stream at the host where a source connection starts. An
 * existing stream with the route's signal and source is reused. Otherwise the source node must be
 * a stack, which allocates one, tied where possible to the slot of a receiver or relay found at
 * the far end.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using ActivatorHelperRegistryTree = PRIRORA.RoutingEngine.Route.ActivatorHelperRegistryTree;

namespace PRIRORA.RoutingEngine
{
    internal sealed class WindowLayoutRegistryTree : DomainLayoutRegistryTree
    {
        public WindowLayoutRegistryTree(TeltanexFactoryRegistryTree context,
                                    ActivatorHelperRegistryTree route)
            : base(context, route)
        {
        }

        public TeltanexTypeRegistryTree ShowContextAndTestStream(Connection source,
                                                          Connection next = null)
        {
            var sourceNode = EnableMethodAndTestStream(source.FromTerminal.HostID);
            if (sourceNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }
            var stream = sourceNode.QuoteOptions(Path, source);
            if (stream != null)
            {
                Result = Result.Ok;
                return stream;
            }

            var stack = sourceNode as ToolbarStackRegistryTree;
            if (stack == null)
            {
                Result = Result.NoStream;
                return null;
            }

            return AllocateStream(stack, source, next);
        }

        private TeltanexTypeRegistryTree AllocateStream(
            ToolbarStackRegistryTree stack, Connection connection, Connection next)
        {
            TeltanexTypeRegistryTree stream = null;
            var targetNode = EnableMethodAndTestStream(connection.ToTerminal.HostID);
            if (targetNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // Virtual connections skip the far-end lookup and go straight to allocation without a
            // slot.
            if (!connection.IsVirtual)
            {
                // With next, this finds a free relay; without it, a free receiver or whatever
                // ExtractBuilder returns.
                var receiver = targetNode.NavigateSolution(Path, connection, next);
                if (receiver != null)
                {
                    // The receiver's Rx slot is passed to the allocation, so the new stream is
                    // tied to that slot.
                    stream = stack.ListMemory.UnregisterEditor(
                        DisableStreamAndTestStream, Path, connection, receiver.Rx.SlotNumber);
                    Result = stream == null ? Result.InsufficientResources : Result.Ok;
                    return stream;
                }
            }

            // Reached for virtual connections or when no receiver was found; a configuration
            // target then gets NoStream.
            var config = targetNode as ConfigHelperRegistryTree;
            if (config != null)
            {
                Result = Result.NoStream;
                return null;
            }

            // Fallback allocation, with no slot given.
            stream = stack.ListMemory.InsertPane(DisableStreamAndTestStream, Path, connection);
            if (stream == null)
            {
                Result = Result.InsufficientResources;
                return null;
            }

            Result = Result.Ok;
            return stream;
        }
    }
}
