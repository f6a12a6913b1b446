/*
 * Sends the addresses, replace flag and operation id to MakeRoutes, then raises the owner's
 * completion event with the same id and the returned success value. If MakeRoutes throws, no
 * completion event is raised.
 */
namespace Routing.ViewModels
{
    using PRIRORA.SolraLor;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Routing;

    partial class ReferenceSettingsRegistryTree
    {
        private sealed class MakeRoutesOperation
        {
            public MakeRoutesSettings settings;

            public Address[] addresses;

            public void Execute(IManualRoutingService proxy)
            {
                bool success = proxy.MakeRoutes(
                     this.addresses,
                     this.settings.replace,
                     this.settings.operationId);

                this.settings.owner.OnOperationCompleted(new DriveLoaderRegistryTree(
                    new OperationResult
                    {
                        OperationId = this.settings.operationId,
                        RoutingSuccess = success,
                    }));
            }
        }
    }
}
