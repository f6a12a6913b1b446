using PRIRORA.Severity;
using System.Diagnostics;
using System;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Updates existing <see cref="DanteDeviceDriver">device drivers</see>
    /// based on given <see cref="BrowsedDeviceProperties">device properties</see>,
	/// and provides exposure to the existing device driver(s).
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class BrowsedDeviceDriversUpdater
	{
		private static readonly TraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater", SourceLevels.Warning);

		/// <summary>
		/// Gets (Dependency Property) or sets (Dependency Injection) the
		/// <see cref="DeviceDriverLookup"/>.
		/// </summary>
		[Import]
		private DeviceDriverLookup DeviceDriverLookup
		{
			get { return deviceDriverLookup; }
			set { deviceDriverLookup = value; }
		}

		/// <summary>
		/// Gets (Dependency Property) or sets (Dependency Injection) the
		/// <see cref="DeviceDriverIntegrator"/>.
		/// </summary>
		[Import]
		private DeviceDriverIntegrator DeviceDriverIntegrator
		{
			get { return deviceDriverIntegrator; }
			set { deviceDriverIntegrator = value; }
		}

		/// <summary>
		/// Gets (Dependency Property) or sets (Dependency Injection) the
		/// device-driver destroyer.
		/// </summary>
		[Import]
		private ConfigManagerConditionInfo DeviceDriverDestroyer
		{
			get { return deviceDriverDestroyer; }
			set { deviceDriverDestroyer = value; }
		}


		/// <summary>
		/// Updates exist device drivers that match the device properties and
		/// removes existing device drivers that don't.
		/// </summary>
		/// <param name="properties">The device properties.</param>
		/// <param name="canCreateNewDrivers">
		/// Set to false if an incompatible driver has been browsed and could not be removed.
		/// </param>
		public HashSet<DanteDeviceDriver> UpdateExistingDeviceDrivers(BrowsedDeviceProperties properties, out bool canCreateNewDrivers)
		{
            // Building stays allowed unless an incompatible driver turns out to be browsed and so
            // cannot be removed.
            canCreateNewDrivers = true;
			HashSet<DanteDeviceDriver> incompatibleDrivers;
			HashSet<DanteDeviceDriver> drivers = DeviceDriverLookup.GetDeviceDrivers(properties, out incompatibleDrivers);

            // The lookup may return no incompatible set at all, so null is treated as empty.
            if (incompatibleDrivers != null)
			{
				foreach (DanteDeviceDriver incompatibleDriver in incompatibleDrivers)
                {
                    // A browsed incompatible driver is kept and only blocks building. The loop
                    // carries on so every unbrowsed incompatible driver is still handed to the
                    // destroyer.
                    if (incompatibleDriver.HasBeenBrowsed)
                    {
						Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.", new object[]
						{
							properties,
							incompatibleDriver
						});

                        canCreateNewDrivers = false;
                        continue;
                    }

					Tracer.TraceEvent(TraceEventType.Warning, 0, "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.", new object[]
					{
						properties,
						incompatibleDriver
					});

					DeviceDriverDestroyer.RegisterAddin(incompatibleDriver);
				}
			}

			// Matching drivers are updated even when building is blocked. The same set is returned
			// so the caller can see which driver types already exist.
			UpdateDeviceDrivers(drivers, properties);

			return drivers;
		}

		/// <summary>
		/// Updates device drivers with updated device properties.
		/// Applies browsed properties to new device drivers.
		/// </summary>
		/// <param name="drivers">The driver collection.</param>
		/// <param name="properties">The device properties.</param>
		private void UpdateDeviceDrivers(IEnumerable<DanteDeviceDriver> drivers, BrowsedDeviceProperties properties)
		{
			foreach (DanteDeviceDriver driver in drivers)
			{
				// Compare names before the update, because applying the properties may change the
				// driver's name.
				bool nameChanged = !driver.Name.Equals(properties.Name);

				if (driver.HasBeenBrowsed)
				{
					driver.UpdatePackageAndDisconnectNetwork(properties);
				}
				else
				{
					HandleFirstBrowseOfDevice(driver, properties);
				}

				// The browsed name is taken only if no pending rename of the current name is in
				// progress, so a local rename is not overwritten by stale network data.
				if (nameChanged &&
					!driver.IsApplyingName(driver.Name))
				{
					driver.Name = properties.Name;
				}

				// Once the network reports the name that was being applied, the pending rename is
				// complete and its marker is cleared.
				if (driver.IsApplyingName(properties.Name))
				{
					driver.ClearApplyingName();
				}
			}
		}

		// Applies the browsed properties to the specified driver.
		private void HandleFirstBrowseOfDevice(DanteDeviceDriver driver, BrowsedDeviceProperties properties)
		{
			DeviceDriverIntegrator.IntegrateBrowsedProperties(driver, properties);

			Tracer.TraceEvent(TraceEventType.Information, 0, "HandleFirstBrowseOfDevice({0}, {1}): Applied browsed properties.", new object[]
			{
				driver,
				properties
			});
		}

		private PRIRORA.TempestDante.IODevice.DeviceDriverLookup deviceDriverLookup;
		private DeviceDriverIntegrator deviceDriverIntegrator;
		private ConfigManagerConditionInfo deviceDriverDestroyer;
	}
}
