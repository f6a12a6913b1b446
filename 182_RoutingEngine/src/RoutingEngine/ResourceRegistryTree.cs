/*
 * Exposes an Index of type TIndex; the out modifier makes the interface covariant, so a
 * ResourceRegistryTree<string> converts to ResourceRegistryTree<object>.
 */
namespace PRIRORA.RoutingEngine
{
    public interface ResourceRegistryTree<out TIndex>
    {
        TIndex Index { get; }
    }
}
