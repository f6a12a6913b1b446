/*
 * Combines three registry contracts, each carrying an integer Index (ImageTypeRegistryTree brings
 * it too), and raises an event whose arguments derive from EventArgs.
 */
namespace PRIRORA.RoutingEngine
{
    public interface AssemblySettingsRegistryTree<TEventArgs> : AspectSettingsRegistryTree, ImageTypeRegistryTree, ResourceRegistryTree<int> where TEventArgs : System.EventArgs
    {
        event System.EventHandler<TEventArgs> syncObjectAvailableAndcancelInitialized;
    }
}
