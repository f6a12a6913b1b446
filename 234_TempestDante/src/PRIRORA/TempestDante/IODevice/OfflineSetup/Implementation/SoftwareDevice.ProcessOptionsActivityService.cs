/*
 * Abstract IHandlesAssignmentConflicts base whose two explicitly implemented failure handlers are
 * empty, so route and settings transfer failures passed to it have no effect.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using NetworkTypes.IODevice;
	using PRIRORA.RoutingEngine;

	internal abstract class ProcessOptionsActivityService : IHandlesAssignmentConflicts
	{
		protected ProcessOptionsActivityService()
		{
		}

		void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routeSpecifier, Result result, TempestDante.IODevice.DanteDeviceDriver device)
		{
		}

		void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, TempestDante.IODevice.DanteDeviceDriver device)
		{
		}
	}
}
