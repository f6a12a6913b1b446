/*
 * Two-valued enum passed as the direction argument of SolutionOptionsRegistryTree's methods;
 * urlList is implicitly 0, cancelInitialized 1.
 */
namespace PRIRORA.RoutingEngine
{
    public enum PaneSetRegistryTree
    {
        urlList,
        cancelInitialized
    }
}
