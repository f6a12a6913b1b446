/*
 * Pairs two addresses and turns them into a route name when the object is converted to a string.
 * The name generator is read from the provider once, in the constructor, so a later change to the
 * provider does not affect an existing instance.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal class StubEventArgsDirectoryManager
    {
        private readonly Address _groupID;
        private readonly Address _source;
        private readonly IGeneratesRouteName _routeNameGenerator;

        public StubEventArgsDirectoryManager(Address groupID, Address source)
        {
            _groupID = groupID;
            _source = source;
            _routeNameGenerator = RouteNameGeneratorProvider.RouteNameGenerator;
        }

        public override string ToString()
        {
            return _routeNameGenerator.GenerateRouteName(_groupID, _source);
        }
    }
}
