using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Updates the device drivers when a device is browsed.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class MenuItemHelperConditionSet
	{
		#region Constructors
		public MenuItemHelperConditionSet()
		{
		}
		#endregion

		#region Private Static Fields

		private static readonly TraceSource Tracer =
			new SeverityTraceSource(
				"TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater", SourceLevels.Warning);

		#endregion

		#region Private Fields

		[Import]
		private DriveAttributeConditionSet DeviceDriverIntegrator { get; set; }

		[Import]
		private ComponentHelperConditionSet DeviceDriverDestroyer { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the drivers matching the browsed properties, after removing incompatible drivers
		/// that can safely go. The out flag turns false if any incompatible driver was already
		/// browsed, because that driver cannot be deleted.
		/// </summary>
		public HashSet<DanteDeviceDriver> AttachDialog(BrowsedDeviceProperties browsedDeviceProperties, out bool canCreateNewDeviceDrivers)
		{
			HashSet<DanteDeviceDriver> existingDeviceDrivers;

			var returnValue = DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDeviceProperties, out existingDeviceDrivers);

			canCreateNewDeviceDrivers = true;
			if (existingDeviceDrivers != null)
			{
				foreach (var resolvedDeviceDriver in existingDeviceDrivers)
				{
					// A browsed driver is kept, and creation is blocked instead. Other
					// incompatible drivers in the set are still deleted.
					if (resolvedDeviceDriver.HasBeenBrowsed)
					{
						Tracer.TraceEvent(TraceEventType.Error, 0, 
							"UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.", browsedDeviceProperties, resolvedDeviceDriver);
						canCreateNewDeviceDrivers = false;
					}
					else
					{
						Tracer.TraceEvent(TraceEventType.Warning, 0, 
							"UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.", browsedDeviceProperties, resolvedDeviceDriver);

						DeviceDriverDestroyer.DeleteStore(resolvedDeviceDriver);
					}
				}
			}

			// The matching drivers are updated whether or not creation was blocked.
			UpdateDeviceDrivers(returnValue, browsedDeviceProperties);

			return returnValue;
		}

		private void UpdateDeviceDrivers(IEnumerable<DanteDeviceDriver> deviceDrivers, BrowsedDeviceProperties browsedDeviceProperties)
		{
			foreach (var deviceDriver in deviceDrivers)
			{
				// This is true when the driver's current name differs from the browsed name.
				var deviceOriginatingEvent = !deviceDriver.Name.Equals(browsedDeviceProperties.Name);

				// If we've browsed the device before then check whether the browsed properties
				// are compatible.  If so, then update the device driver and our forced properties.
				if (deviceDriver.HasBeenBrowsed)
				{
					deviceDriver.TestDirectoryAndPublishAssistant(browsedDeviceProperties);
				}
				else
				{
					// Otherwise, this is the first time we've browsed any device with matching Dante properties,
					// so use the browsed properties to initialise the device drivers.
					HandleFirstBrowseOfDevice(deviceDriver, browsedDeviceProperties);
				}

				// Don't apply the browsed name unless the user has specified that no name
				// should be inferred or, if a name has been inferred, this browse provides
				// the inferred name.
				if (deviceOriginatingEvent && !deviceDriver.IsApplyingName(deviceDriver.Name))
				{
					deviceDriver.Name = browsedDeviceProperties.Name;
				}

				// Once a browse supplies the name the driver was waiting to apply, the pending
				// name is cleared so later browses are not held back.
				if (deviceDriver.IsApplyingName(browsedDeviceProperties.Name))
				{
					deviceDriver.ClearApplyingName();
				}
			}
		}

		private void HandleFirstBrowseOfDevice(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
		{
			DeviceDriverIntegrator.AttachDialog(deviceDriver, browsedDeviceProperties);

			Tracer.TraceEvent(TraceEventType.Information, 0, 
				"HandleFirstBrowseOfDevice({0}, {1}): Applied browsed properties.", deviceDriver, browsedDeviceProperties);
		}


		#endregion
	}
}
