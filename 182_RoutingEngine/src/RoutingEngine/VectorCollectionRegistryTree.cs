/*
 * Two-valued enum with PaneSetRegistryTree's member names, implicitly numbered 0 and 1.
 */
namespace PRIRORA.RoutingEngine
{
    public enum VectorCollectionRegistryTree
    {
        urlList,
        cancelInitialized
    }
}
