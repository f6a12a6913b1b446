/*
 * JoinAspect answers yes or no for a route, and UnregisterEditor acts on a route using a
 * TeltanexFactoryRegistryTree context.
 */
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    public interface WindowSerializerRegistryTree
    {
        bool JoinAspect(Route route);
        void UnregisterEditor(Route route, TeltanexFactoryRegistryTree context);
    }
}
