using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Converts an external notification of a browsed device into call-outs to
	/// construct or update device driver(s) representing the browsed device.
	/// 
	/// Effectively wraps up a call to <see cref="BrowsedDeviceDriversUpdater.UpdateExistingDeviceDrivers"/>,
	/// providing handling for special cases with respect to the presence or absence of
	/// device driver(s) representing the browsed device.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class BrowsedDeviceHandler
	{
		/// <summary>
		/// Populated by the import. Handles live updates of devices.
		/// </summary>
		[Import]
		private BrowsedDeviceDriversUpdater Updater { get; set; }

		/// <summary>
		/// Populated by the import. Handles device driver build for non-existent devices.
		/// </summary>
		[Import]
		private SelectionTreeMemoryResolver Builder { get; set; }

		/// <summary>
		/// Populated by the import. Serializes device driver build activity.
		/// </summary>
		[Import]
		private DialogInvokerMemoryResolver DriverSerialiser { get; set; }

		#region DeviceDetected event handling
		private static readonly TraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler",
																								  SourceLevels.Warning);
		public void UpdateOrBuildDeviceDrivers(Device device)
		{
			BrowsedDeviceProperties browsedProperties;

			Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0})", device);

			// A null result means browsing has not yet supplied every required property; a later
			// modified event retries.
			browsedProperties = BrowsedDeviceProperties.CheckPath(device);

			if (browsedProperties == null)
			{
				Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.", device);
				return;
			}

			// The work runs through the serialiser so that concurrent events for one device don't
			// build duplicate drivers.
			DriverSerialiser.LoadEditor(() => UpdateOrBuildDeviceDrivers(browsedProperties, device));
		}


		private void UpdateOrBuildDeviceDrivers(BrowsedDeviceProperties browsedProperties, Device device)
		{
			bool canBuildNewDrivers;
			var foundDeviceDrivers = Updater.UpdateExistingDeviceDrivers(browsedProperties, out canBuildNewDrivers);

			// Building is blocked only when an incompatible browsed driver remains; the existing
			// drivers were still updated.
			if (!canBuildNewDrivers)
			{
				Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.", device, browsedProperties);
				return;
			}

			var createdDeviceDrivers = BuildMissingDeviceDrivers(browsedProperties, foundDeviceDrivers);

			Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.", device, createdDeviceDrivers.Count, browsedProperties);
		}

		private HashSet<DanteDeviceDriver> BuildMissingDeviceDrivers(BrowsedDeviceProperties browsedProperties, HashSet<DanteDeviceDriver> foundDeviceDrivers)
		{
			// Exclusion is by exact runtime type, so only driver types with no existing instance
			// get built.
			var foundDriverTypes = new HashSet<Type>(foundDeviceDrivers.Select(driver => driver.GetType()));
			// The returned set holds only the newly built drivers.
			return Builder.EditDisk(browsedProperties, driverType => !foundDriverTypes.Contains(driverType));
		}
		#endregion
	}
}
