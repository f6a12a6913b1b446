using System;

using SolteRen.ConMon;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{

	/// <summary>
	/// Contains dependent properties and behavior common to all generic function controls 
	/// that require access to a connected device status.
	/// </summary>
	abstract class DeviceVersionsStatusFunction : DeviceStatusAssignerFunction
	{
		RoutingDevice routingDevice;

		protected DeviceVersionsStatusFunction(FunctionId functionId, DisplayAs displayAs, ValueEventArgs valueEventArgs = null)
            : base(functionId, displayAs, valueEventArgs) { }

		/// <summary>
		/// Stays false until the routing device has reported its manufacturer version status.
		/// </summary>
		protected override bool CanGenerateOutput
		{
			get
			{
				// Subtype must have status defined in order to generate output
				return base.CanGenerateOutput && FromLatestVersionsStatus(status => status != null);
			}
		}

		/// <summary>
		/// The routing device is re-resolved before the base handling runs, so it already points at
		/// the new driver's device.
		/// </summary>
		protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
		{
			UpdateRoutingDeviceHostSubscription(oldDeviceDriver);

			UpdateRoutingDevice();

			base.HandleDeviceChanged(oldDeviceDriver);
		}

		// Force display refresh when underlying dynamic data changes
		void UpdateRoutingDeviceHostSubscription(DanteDeviceDriver oldDeviceDriver)
		{
			// Unhooking the old driver stops its host from refreshing this control after a switch.
			if (oldDeviceDriver != null)
				oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= HandleRoutingDeviceChanged;

			if (DanteDeviceDriver != null)
				DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += HandleRoutingDeviceChanged;
		} // UpdateRoutingDeviceHostSubscription

		// Update delegates when underlying device object changes
		void UpdateRoutingDevice()
		{
			// Detach from the previous device first, or its status changes would keep triggering
			// refreshes.
			if (routingDevice != null)
			{
				routingDevice.ManufacturerVersionsHandler.StatusChanged -= HandleStatusChanged;
			}

			routingDevice = DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;

			if (routingDevice != null)
			{
				routingDevice.ManufacturerVersionsHandler.StatusChanged += HandleStatusChanged;
			}
		} // UpdateRoutingDevice

		/// <summary>
		/// Returns default(T) when there is no routing device or no status yet, so e never sees
		/// null; for bool that means false.
		/// </summary>
		protected T FromLatestVersionsStatus<T>(Func<DeviceManufacturerVersionsStatus, T> e)
		{
			if (routingDevice == null)
				return default;

			DeviceManufacturerVersionsStatus deviceStatus = routingDevice.ManufacturerVersionsHandler.LatestStatus;

			if (deviceStatus == null)
				return default;

			return e(deviceStatus);
		} // FromLatestVersionsStatus

		void HandleRoutingDeviceChanged(Object sender, EventArgs e)
		{
			// Re-resolve first so the refresh reads the new device's status.
			UpdateRoutingDevice();
			Refresh();
		} // HandleRoutingDeviceChanged

		void HandleStatusChanged(Object sender, EventArgs e)
		{
			Refresh();
		} // HandleStatusChanged

	} // DeviceVersionsStatusFunction

} // TempestDante.IODevice.GenericControl
