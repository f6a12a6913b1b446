/*
 * Exposes a read-only Tx, which DatabaseEditorRegistryTree pairs with its own Rx.
 */
namespace PRIRORA.RoutingEngine
{
    public interface TreeNodeLoaderRegistryTree
    {
        ResourceSetRegistryTree Tx { get; }
    }
}
