using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Base with no behavior that refuses every route and does nothing when asked to handle one.
  /// </summary>
  internal abstract class ResourceEventArgsRegistryTree : WindowSerializerRegistryTree
  {
    protected ResourceEventArgsRegistryTree() { }

    /// <summary>
    /// Explicit implementation so the refusal is reached only through the interface.
    /// </summary>
    bool WindowSerializerRegistryTree.JoinAspect( Route route ) => false;

    public void UnregisterEditor( Route route, TeltanexFactoryRegistryTree engine ) { }
  }
}
