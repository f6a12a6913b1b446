/*
 * Base for types that never inhibit unmaking an existing route and do nothing when inhibition is
 * reported.
 */
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
  internal abstract class ResourceEventArgsRegistryTree : IInhibitsUnrouting
  {
    protected ResourceEventArgsRegistryTree() { }

    bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute( Route route ) => false;

    public void HandleInhibitedUnmakingExistingRoute( Route route ) { }
  }
}
