/*
 * Declares two lookups that each return an array for a range given as a first index and count.
 */
namespace DspIO
{
	public interface DockingPaneScopeRegistryTree
    {
        DialogFactoryRegistryTree[] DetachBookmark(int first, int count);

        AspectProviderRegistryTree[] JoinAspect(int first, int count);
	}
}
