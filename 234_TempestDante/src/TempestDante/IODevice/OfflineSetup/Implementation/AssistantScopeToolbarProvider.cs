/*
 * Gives an abstract base for the assignment-conflict handler that receives and ignores failures to
 * transfer a route or device settings; both callbacks are explicit interface members with empty
 * bodies.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using PRIRORA.RoutingEngine;

    using PRIRORA.NetworkTypes.IODevice;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    internal abstract class AssistantScopeToolbarProvider : IHandlesAssignmentConflicts
    {
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(
                AddressedRoutesSpecifier specifier,
                Result result,
                DanteDeviceDriver device)
        {
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(
                DeviceSettings settings,
                DanteDeviceDriver device)
        {
        }
    }
}
