/*
 * Base class for handling assignment conflicts. Both callbacks, one for a route that failed to
 * transfer and one for settings that failed to transfer, are explicit interface implementations
 * with empty bodies, so any failure reported through the interface is ignored unless a subclass
 * re-implements the interface.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Provides no-op implementations of <see cref="IHandlesAssignmentConflicts"/> methods.
    /// </summary>
    internal abstract class AssignmentConflictHandlerBase : IHandlesAssignmentConflicts
    {
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routes, Result result, DanteDeviceDriver device) { }
        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver device) { }
    }
}
