/*
 * Links DanteDeviceDriver objects to RoutingDevice objects by name, whichever of the two appears
 * first. When a driver is integrated, or renamed while unlinked, it takes the first routing device
 * whose provisional name equals the driver name. When a routing device is created, every
 * integrated hosted driver with that name receives it. When a routing device is destroyed, every
 * driver holding it is reset to null. Driver events arrive through base-class overrides and
 * routing-device events through handlers subscribed in the constructor. The only state changed is
 * each driver's DanteRoutingDeviceHost.RoutingDevice.
 */
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;


namespace PRIRORA.TempestDante.IODevice {
	/// <summary>
	/// Brings loosely coupled <see cref="RoutingDevice"/> instances together with matching <see cref="DanteDeviceDriver"/>.
	/// </summary>
	/// <remarks>
	/// This type is a <see href="http://msdn.microsoft.com/en-us/library/ff650316.aspx">MEF</see> export for <see cref="DeviceComponentBuilder"/>.
	/// </remarks>
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class RoutingDeviceAssigner: DeviceComponentBuilder {
		static readonly SeverityTraceSource trace =
			new SeverityTraceSource ("TempestDante.IODevice.Routing.RoutingDeviceAssigner", SourceLevels.Information);
		/// <summary>
		/// Routing devices created before these subscriptions are still reached, because driver
		/// integration searches all existing routing devices.
		/// </summary>
		public RoutingDeviceAssigner() {
			Devices.DeviceCreated += HandleRoutingDeviceCreated;
			Devices.DeviceDestroyed += HandleRoutingDeviceDestroyed;
		}
		/// <summary>
		/// Matching is exact string equality on the provisional name. With several matches only the
		/// first from GetAllRoutingDevices is used; with none the driver's routing device is left
		/// unchanged.
		/// </summary>
		void TryAssignExistingRoutingDeviceToNewDeviceDriver(DanteDeviceDriver deviceDriver) {
			PriroraAssert.Assert (deviceDriver != null);

			var routingDevice = RoutingDevice.GetAllRoutingDevices ().FirstOrDefault (device => device.Names.ProvisionalName == deviceDriver.Name);

			if (routingDevice == null) {
				trace.TraceEvent (TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Found no routing device to assign {0} to.", deviceDriver);
				return;
			}

			deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
			trace.TraceEvent (TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Assigned existing Dante routing device [{0}] to new driver [{1}].", routingDevice, deviceDriver);
		}
		/// <summary>
		/// Unlike the driver-side match, one routing device can go to several drivers at once,
		/// namely every integrated driver sharing the name. Drivers not yet integrated are skipped
		/// and left for HandleDeviceIntegrated.
		/// </summary>
		void TryAssignNewRoutingDeviceToExistingDeviceDrivers(RoutingDevice routingDevice) {
			PriroraAssert.Assert (routingDevice != null);

			var routingDeviceName = routingDevice.Names.ProvisionalName;

			DanteDeviceDriver[] deviceDrivers = FindIntegratedDriversByName (routingDeviceName);
			if (deviceDrivers.Length == 0) {
				trace.TraceEvent (TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Found no existing drivers to assign {0} to.", routingDeviceName);
				return;
			}

			foreach (var deviceDriver in deviceDrivers) {
				deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
				trace.TraceEvent (TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Assigned new Dante routing device [{0}] to existing driver [{1}].", routingDevice, deviceDriver);
			}
		}
		/// <summary>
		/// Matches by reference rather than by name, so drivers renamed since assignment are still
		/// cleared.
		/// </summary>
		void DeassignRoutingDeviceFromDeviceDrivers(RoutingDevice routingDevice) {
			PriroraAssert.Assert (routingDevice != null);

			var deviceDrivers = FindDriversAssignedTo (routingDevice);

			foreach (var deviceDriver in deviceDrivers) {
				deviceDriver.DanteRoutingDeviceHost.RoutingDevice = null;
				trace.TraceEvent (TraceEventType.Verbose, 0, "DeassignRoutingDeviceFromDeviceDrivers: Deassigned Dante routing device [{0}] from driver [{1}].", routingDevice, deviceDriver);
			}
		}

		/// <summary>
		/// ToArray materialises the result, so the caller can test Length and then iterate without
		/// querying HostedDevices again.
		/// </summary>
		DanteDeviceDriver[] FindIntegratedDriversByName(string routingDeviceName) {
			PriroraAssert.Assert (!string.IsNullOrEmpty (routingDeviceName), "!string.IsNullOrEmpty(routingDeviceName)");

			DanteDeviceDriver[] deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver> ().Where (driver => driver.Name == routingDeviceName && driver.IsIntegrated).ToArray ();
			PriroraAssert.Assert (deviceDrivers != null, "deviceDrivers != null");

			return deviceDrivers;
		}
		/// <summary>
		/// Returns a lazy query evaluated when the caller enumerates it, so it sees HostedDevices
		/// as they are then. The null assert checks only the query object.
		/// </summary>
		IEnumerable<DanteDeviceDriver> FindDriversAssignedTo(RoutingDevice routingDevice) {
			PriroraAssert.Assert (routingDevice != null, "routingDevice != null");

			var deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver> ().Where (driver => driver.DanteRoutingDeviceHost.RoutingDevice == routingDevice);
			PriroraAssert.Assert (deviceDrivers != null, "deviceDrivers != null");

			return deviceDrivers;
		}

		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver) {
			base.HandleDeviceIntegrated (danteDeviceDriver);
			TryAssignExistingRoutingDeviceToNewDeviceDriver (danteDeviceDriver);
		}

		/// <summary>
		/// Only drivers still without a routing device are retried after a rename. A driver already
		/// linked keeps its routing device even if the new name no longer matches.
		/// </summary>
		protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver) {
			base.HandleDeviceNameChanged (danteDeviceDriver);

			if (danteDeviceDriver?.DanteRoutingDeviceHost != null && danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice == null) {
				TryAssignExistingRoutingDeviceToNewDeviceDriver (danteDeviceDriver);
			}
		}

		/// <summary>
		/// Creation uses the name-based pass, while destruction below uses the reference-based one.
		/// </summary>
		void HandleRoutingDeviceCreated(object sender, RoutingDeviceEventArgs e) =>
			TryAssignNewRoutingDeviceToExistingDeviceDrivers (e.RoutingDevice);

		void HandleRoutingDeviceDestroyed(object sender, RoutingDeviceEventArgs e) =>
			DeassignRoutingDeviceFromDeviceDrivers (e.RoutingDevice);
	}
}
