using PRIRORA.NetworkTypes;

namespace RoutingEngine
{
    /// <summary>
    /// Every implementer also exposes an int Index through ResourceRegistryTree.
    /// </summary>
    public interface ImageTypeRegistryTree : ResourceRegistryTree<int>
    {
        string RouteName { get; }
        RoutingAssignerArgs.RoutingPoint RoutingPoint { get; }
    }
}
