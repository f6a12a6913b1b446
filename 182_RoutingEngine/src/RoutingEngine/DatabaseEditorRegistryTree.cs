/*
 * Pairs a settable TreeNodeLoaderRegistryTree, whose Tx is a ResourceSetRegistryTree, with a
 * read-only Rx of that same type.
 */
namespace PRIRORA.RoutingEngine
{
    public interface DatabaseEditorRegistryTree
    {
        TreeNodeLoaderRegistryTree UpdateOptionsAndTestStream { get; set; }
        ResourceSetRegistryTree Rx { get; }
    }
}
