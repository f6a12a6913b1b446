/*
 * Keeps Dante device drivers and routing devices linked by matching a driver's Name against a
 * routing device's provisional name, in both directions. When a driver is integrated, the registry
 * is searched for a device with that provisional name. When a routing device registers, every
 * hosted driver with that name receives it. When one deregisters, every driver still holding it is
 * cleared. The registry events are subscribed in the constructor, so the links follow registry
 * changes from construction on.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Assigner class that assigns routing devices to device drivers.
	/// </summary>
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ActionMemoryResolver : DeviceComponentBuilder
	{
		/// <summary>
		/// Subscribing here means devices registered after construction reach drivers that already
		/// exist, through HandleRoutingDeviceRegistered.
		/// </summary>
		[ImportingConstructor]
		public ActionMemoryResolver(
			RoutingDeviceRegistry routingDeviceRegistry,
			DevicesHost devicesHost)
		{
			_routingDeviceRegistry = routingDeviceRegistry;
			_devicesHost = devicesHost;
			routingDeviceRegistry.RegisteredDevice += HandleRoutingDeviceRegistered;
			routingDeviceRegistry.DeregisteredDevice += HandleRoutingDeviceDeregistered;
		}

		#region Instance members

		private static readonly SeverityTraceSource TraceSource =
			new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner",
									SourceLevels.Information);

		private void AssignRoutingDevice(DanteDeviceDriver driver)
		{
			// If no provisional name matches, the driver keeps whatever RoutingDevice it already
			// had, and the miss is traced only at Verbose level.
			var device = _routingDeviceRegistry.GetDeviceByProvisionalName(driver.Name);
			if (device == null)
			{
				TraceSource.TraceEvent(
					TraceEventType.Verbose, 0,
					"Found no routing device to assign {0} to.", driver);
				return;
			}
			driver.DanteRoutingDeviceHost.RoutingDevice = device;
			TraceSource.TraceEvent(
				TraceEventType.Information, 0,
				"Assigned existing Dante routing device [{0}] to new driver [{1}].", device, driver);
		}


		private void AssignToExistingDrivers(RoutingDevice device)
		{
			var name = device.Names.ProvisionalName;
			// Several drivers may share one name, and each of them is given the same routing
			// device.
			var drivers = FindDriversByName(name);
			if (drivers.Length == 0)
			{
				TraceSource.TraceEvent(
					TraceEventType.Verbose, 0,
					"Found no existing drivers to assign {0} to.", name);
				return;
			}
			foreach (var driver in drivers)
			{
				driver.DanteRoutingDeviceHost.RoutingDevice = device;
				TraceSource.TraceEvent(
					TraceEventType.Information, 0,
					"Assigned new Dante routing device [{0}] to existing driver [{1}].",
					device, driver);
			}
		}


		private void UnassignRoutingDevice(RoutingDevice device)
		{
			// Only drivers still holding this exact device are cleared, so a driver that was
			// already given another device is left alone.
			foreach (var driver in FindDriversWithRoutingDevice(device))
			{
				driver.DanteRoutingDeviceHost.RoutingDevice = null;
			}
		}


		private DanteDeviceDriver[] FindDriversByName(string deviceName)
		{
			// ToArray takes one snapshot, so the emptiness check and the assignment loop see the
			// same drivers.
			return _devicesHost.HostedDevices.OfType<DanteDeviceDriver>()
				.Where(driver => driver.Name == deviceName)
				.ToArray();
		}


		private IEnumerable<DanteDeviceDriver> FindDriversWithRoutingDevice(RoutingDevice device)
		{
			// This is returned lazily, so the filter runs while UnassignRoutingDevice iterates it.
			return
				_devicesHost.HostedDevices.OfType<DanteDeviceDriver>()
						.Where(driver => driver.DanteRoutingDeviceHost.RoutingDevice == device);
		}
		#endregion


		#region Event handler members
		protected override void HandleDeviceIntegrated(
			DanteDeviceDriver danteDeviceDriver)
		{
			// Base integration runs first, so the routing device is attached only after the base
			// class has handled the driver.
			base.HandleDeviceIntegrated(danteDeviceDriver);
			AssignRoutingDevice(danteDeviceDriver);
		}


		private void HandleRoutingDeviceRegistered(object sender, RoutingDeviceEventArgs e)
		{
			AssignToExistingDrivers(e.RoutingDevice);
		}


		private void HandleRoutingDeviceDeregistered(object sender, RoutingDeviceEventArgs e)
		{
			UnassignRoutingDevice(e.RoutingDevice);
		}
		#endregion


		#region Assigner fields
		private readonly RoutingDeviceRegistry _routingDeviceRegistry;
		private readonly DevicesHost _devicesHost;
		#endregion
	}
}
