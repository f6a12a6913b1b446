/*
 * Abstract base that implements IHandlesAssignmentConflicts explicitly with empty bodies. A route
 * or settings transfer failure reported through the interface therefore has no effect unless a
 * subclass re-implements the interface.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	internal abstract class BookmarkManagerBuilderType : IHandlesAssignmentConflicts
	{
		protected BookmarkManagerBuilderType()
		{
		}

		void PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier specifier, Result result, DanteDeviceDriver device)
		{
		}

		void PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver device)
		{
		}
	}
}
