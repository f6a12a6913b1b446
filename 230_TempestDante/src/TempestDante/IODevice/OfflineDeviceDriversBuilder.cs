/*
 * Builds drivers from saved device settings for devices that have not been browsed. The settings'
 * classification name selects a driver type, a hosting index is generated, and DeviceBuilder
 * creates the driver with Offline origin. Pre-integration settings are applied, then
 * DeviceDriverIntegrator integrates the driver, and only then are the full settings applied. A
 * failure at any step returns null.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Builds and integrates device drivers from device settings, for devices that
	/// have not been browsed on the network.
	/// </summary>
	[Export(typeof(IBuildsDeviceDriversFromSettings))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class OfflineDeviceDriversBuilder : ReferenceManagerMemoryResolver, IBuildsDeviceDriversFromSettings
	{
		[ImportingConstructor]
		private OfflineDeviceDriversBuilder(DeviceDriverIntegrator integrator)
		{
			this.integrator = integrator;
		}
		/// <summary>
		/// This origin is passed both to the builder and to integration, where it picks the group
		/// the device is assigned to.
		/// </summary>
		private const DeviceOrigin DriverOrigin = DeviceOrigin.Offline;

		private readonly DeviceDriverIntegrator integrator;
		private static readonly TraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder");

		public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings)
		{
			var instType = GetDeviceDriverType(deviceSettings);
			if (instType == null)
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): No device driver type available for settings {0}.", deviceSettings);
				return null;
			}
			return BuildDeviceDriver(deviceSettings, instType);
		}

		private DanteDeviceDriver BuildDeviceDriver(DeviceSettings deviceSettings, Type driverType)
		{
			ushort deviceId;
			// When no hosting index can be generated, null is returned without a trace.
			if (!ClearDeployment.GenerateHostingIndex(out deviceId))
			{
				return null;
			}

			DanteDeviceDriver deviceDriver;
			using (var deviceBuilder = new DeviceBuilder(ClearDeployment))
			{
				// The as cast yields null if the built device is not a DanteDeviceDriver, and the
				// check below then returns null.
				deviceDriver = deviceBuilder.GetOrBuildDevice(deviceId, ReplacePane, driverType, DriverOrigin) as DanteDeviceDriver;
			}

			if (deviceDriver == null)
			{
				return null;
			}
			deviceDriver.ApplyPreIntegrationSettings(deviceSettings);

			// Pre-integration settings are applied before this call and the full settings after
			// it, so a driver that fails to integrate never has its full settings applied.
			if (!integrator.Integrate(deviceDriver, DriverOrigin))
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): Failed during integration.", deviceDriver);
				return null;
			}

			deviceDriver.ApplySettings(0, deviceSettings);

			return deviceDriver;
		}

		/// <summary>
		/// Converts a <see cref="DeviceSettings.Classification"/> from e.g. device-produced
		/// handshake settings into a device driver type ready for construction.
		/// </summary>
		private Type GetDeviceDriverType(DeviceSettings deviceSettings)
		{
			// Matching is by classification name rather than by object. If no name matches, the
			// default element is returned; for key-value pairs its Value is null, which the caller
			// treats as an unsupported type.
			return ReplacePane.SupportedClassifications.FirstOrDefault(pair => pair.Key.Name == deviceSettings.Classification.Name).Value;
		}
	}
}
