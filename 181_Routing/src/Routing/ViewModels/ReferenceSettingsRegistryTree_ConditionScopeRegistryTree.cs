/*
 * Holds the addresses gathered by DoUnmakeAllRoutesToSelected and, given the service, unmakes them
 * all in one call as an array.
 */
namespace Routing.ViewModels
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor;
    using PRIRORA.Routing.Remote.Routing;

    partial class ReferenceSettingsRegistryTree
    {
        private sealed class UnmakeRoutesOperation
        {
            public List<Address> addresses;

            public void Execute(IManualRoutingService service)
            {
                service.UnmakeRoutes(this.addresses.ToArray());
            }
        }
    }
}
