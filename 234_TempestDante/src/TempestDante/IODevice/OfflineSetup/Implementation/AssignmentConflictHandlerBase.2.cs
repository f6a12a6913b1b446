/*
 * Implements the assignment-conflict interface with two explicit members that do nothing, so a
 * route that fails to transfer or settings that fail to apply are ignored unless a subclass
 * reimplements the interface.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class AssignmentConflictHandlerBase : IHandlesAssignmentConflicts
    {
        protected AssignmentConflictHandlerBase() { }

        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier route, Result result, DanteDeviceDriver device)
        {
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver device)
        {
        }
    }
}
