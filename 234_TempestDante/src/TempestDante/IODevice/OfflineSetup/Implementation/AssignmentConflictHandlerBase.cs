/*
 * Abstract base that implements IHandlesAssignmentConflicts explicitly with empty bodies, so route
 * and settings transfer failures reported through the interface are accepted and dropped unless a
 * subclass re-implements the interface.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class AssignmentConflictHandlerBase
        : IHandlesAssignmentConflicts
    {
        protected AssignmentConflictHandlerBase()
        {
        }

        /// <summary>
        /// Receives the specifier, the first failing result and the target device, and ignores all
        /// three.
        /// </summary>
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier specifier,
                                                                      Result result,
                                                                      DanteDeviceDriver device)
        {
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings,
                                                                          DanteDeviceDriver device)
        {
        }
    }
}
