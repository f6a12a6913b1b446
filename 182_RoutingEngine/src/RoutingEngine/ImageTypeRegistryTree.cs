/*
 * Adds a route name and a routing point to the integer Index inherited from ResourceRegistryTree.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.RoutingEngine
{
    public interface ImageTypeRegistryTree : ResourceRegistryTree<int>
    {
        string RouteName { get; }
        NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingPoint { get; }
    }
}
