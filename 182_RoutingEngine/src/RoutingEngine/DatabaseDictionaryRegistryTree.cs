/*
 * Produces a ToolbarRegistryTree from a next-hop address and a local address.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    public interface DatabaseDictionaryRegistryTree
    {
        ToolbarRegistryTree TestStream(Address nextHop, Address localAddress);
    }
}
