/*
 * Abstract conflict handler whose explicit interface methods do nothing, so route and settings
 * transfer failures are ignored unless a subclass changes that.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class ReferenceSerializerMemoryResolver : IHandlesAssignmentConflicts
    {
        /// <summary>
        /// Protected, so only subclasses can create instances.
        /// </summary>
        protected ReferenceSerializerMemoryResolver()
        {
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routeSpec, Result results, TempestDante.IODevice.DanteDeviceDriver device)
        {
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, TempestDante.IODevice.DanteDeviceDriver device)
        {
        }
    }
}
