/*
 * Base for assignment-conflict handlers whose two callbacks, for a route or settings that failed
 * to transfer, do nothing. Because they are explicit interface implementations, a subclass cannot
 * override them and keeps the no-op handling unless it re-implements the interface.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	internal abstract class OfflineSetupRouterFailureHandlerBase : IHandlesAssignmentConflicts
	{
		void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routesSpecifier, Result result, DanteDeviceDriver device)
		{
		}

		void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver device)
		{
		}
	}
}
