/*
 * Extends ProcessDesignerRegistryTree and ImageTypeRegistryTree with an integer Index and a
 * SourceSummer property; the constraints require TSource to implement
 * AssemblySettingsRegistryTree<TEventArgs>, and TEventArgs to be an EventArgs that also implements
 * ISpecifiesInputActionData.
 */
using PRIRORA.NetworkTypes.InputActionLib;

namespace PRIRORA.RoutingEngine
{
    public interface FunctionInvokerRegistryTree<TSource, TEventArgs> : ProcessDesignerRegistryTree, ImageTypeRegistryTree, ResourceRegistryTree<int> where TSource : AssemblySettingsRegistryTree<TEventArgs> where TEventArgs : System.EventArgs, ISpecifiesInputActionData
    {
        ProjectTypeRegistryTree<TSource, TEventArgs> SourceSummer { get; }
    }
}
