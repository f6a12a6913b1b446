using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Converts information collected from a first browse of a Dante device into a
	/// previously-built and integrated (see <see cref="DeviceDriverIntegrator"/>) device driver.
	/// 
	/// This covers a relatively unlikely corner-case where a device driver is built, but
	/// not immediately integrated; integration only occurs when already-built drivers
	/// are reused to handle device-found events.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class BrowsedDeviceDriversUpdater
	{
		/// <summary>
		/// Populated by the import. Provides device driver look-up.
		/// </summary>
		[Import]
		private DeviceDriverLookup DeviceDriverLookup { get; set; }

		/// <summary>
		/// Populated by the import. Provides device driver integrator.
		/// </summary>
		[Import]
		private DeviceDriverIntegrator DeviceDriverIntegrator { get; set; }

		/// <summary>
		/// Populated by the import. Provides device driver destroyer.
		/// </summary>
		[Import]
		private PageContextMemoryResolver DeviceDriverDestroyer { get; set; }

		#region Implementation
		private static readonly TraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater",
																								  SourceLevels.Warning);

		public HashSet<DanteDeviceDriver> UpdateExistingDeviceDrivers(BrowsedDeviceProperties browsedProperties, out bool canBuildNewDrivers)
		{
			// New drivers are allowed unless an incompatible driver has already been browsed.
			canBuildNewDrivers = true;

			HashSet<DanteDeviceDriver> incompatibleDrivers;
			var resolvedDrivers = DeviceDriverLookup.GetDeviceDrivers(browsedProperties, out incompatibleDrivers);

			if (incompatibleDrivers != null)
			{
				foreach (var incompatibleDriver in incompatibleDrivers)
				{
					// A browsed incompatible driver is kept, and new builds are blocked so two
					// drivers don't represent the same device.
					if (incompatibleDriver.HasBeenBrowsed)
					{
						Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.", browsedProperties, incompatibleDriver);
						canBuildNewDrivers = false;
					}
					else
					{
						Tracer.TraceEvent(TraceEventType.Warning, 0, "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.", browsedProperties, incompatibleDriver);
						// An unbrowsed incompatible driver is deleted, which makes room for a
						// compatible one to be built.
						DeviceDriverDestroyer.DeleteImage(incompatibleDriver);
					}
				}
			}

			ApplyBrowsedProperties(resolvedDrivers, browsedProperties);

			return resolvedDrivers;
		}

		private void ApplyBrowsedProperties(IEnumerable<DanteDeviceDriver> deviceDrivers, BrowsedDeviceProperties browsedProperties)
		{
			foreach (var context in deviceDrivers)
			{
				// Special handling of the device name.
				var applyingName = !context.Name.Equals(browsedProperties.Name);

				if (context.HasBeenBrowsed)
				{
					context.ListSymbolAndJoinDirectory(browsedProperties);
				}
				else
				{
					HandleFirstBrowseOfDevice(context, browsedProperties);
				}

				// If applying a name, mark that we are doing so.
				if (applyingName && !context.IsApplyingName(context.Name))
				{
					context.Name = browsedProperties.Name;
				}

				// After browse, mark that we are done applying a name.
				if (context.IsApplyingName(browsedProperties.Name))
				{
					context.ClearApplyingName();
				}
			}
		}

		private void HandleFirstBrowseOfDevice(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedProperties)
		{
			DeviceDriverIntegrator.IntegrateBrowsedProperties(deviceDriver, browsedProperties);
			Tracer.TraceEvent(TraceEventType.Information, 0, "HandleFirstBrowseOfDevice({0}, {1}): Applied browsed properties.", deviceDriver, browsedProperties);
		}
		#endregion
	}
}
