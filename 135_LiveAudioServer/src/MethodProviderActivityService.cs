/*
 * Creates and removes a Dante device driver for each primary Blacklight port, following that
 * port's configured mode. The class only does anything if PartitionLayoutActivityService.ClonePane
 * is true when it is constructed. In that case it keeps its dependencies and registers
 * OnPortDriversBuilt with the port drivers manager. When the port drivers are built, it makes one
 * driver slot per port, subscribes to every port's mode change and runs UpdateDrivers.
 * UpdateDrivers runs again on each mode change.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	/// <summary>
	/// Provide the Blacklight II Driver on Talberen.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class MethodProviderActivityService : IServerBootstrapComponent
	{
		private readonly IBuildsDeviceDriversFromSettings driverBuilder;
		private readonly DeviceClassification deviceClassification;
		private readonly BlacklightPortDriversManager portDriversManager;
		private readonly DomainsManager domainsManager;
		private readonly Purger purger;
		private DanteDeviceDriver[] drivers;

		[ImportingConstructor]
		private MethodProviderActivityService(IBuildsDeviceDriversFromSettings driverBuilder,
			DeviceClassification deviceClassification, BlacklightPortDriversManager portDriversManager,
			DomainsManager domainsManager, Purger purger)
		{
			// When the flag is false, every field stays null and no handler is registered, so
			// nothing else in this class ever runs.
			if (!PartitionLayoutActivityService.ClonePane)
			{
				return;
			}

			this.driverBuilder = driverBuilder;
			this.deviceClassification = deviceClassification;
			this.portDriversManager = portDriversManager;
			this.domainsManager = domainsManager;
			this.purger = purger;

			// Registration comes last so that every field the handler uses is already assigned.
			this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
		}

		/// <summary>
		/// The device name comes from LoadActivity, using the port number that maps to this port
		/// index.
		/// </summary>
		private static DeviceSettings CreateDeviceSettings(
			DeviceClassification classification, int portIndex)
		{
			return new DeviceSettings
			{
				Classification = classification,
				Name = PartitionLayoutActivityService.LoadActivity(
					AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort, portIndex)),
				WasAutodetected = false
			};
		}

		private void OnPortDriversBuilt(object sender, EventArgs e)
		{
			// IndexInRange is used as the slot index, so each port driver's IndexInRange must be
			// lower than this length.
			drivers = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];

			foreach (PrimaryBlacklightPortDriver portDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
			{
				drivers[portDriver.IndexInRange] = null;
				portDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged +=
					OnPortModeChanged;
			}

			// The current modes are applied at once, so ports already in Primary mode get drivers
			// without waiting for a change.
			UpdateDrivers();
		}

		/// <summary>
		/// A Primary port that already has a driver, and a non-Primary port with none, are both
		/// left unchanged, so this can safely run after any change. If a purge fails, the driver
		/// stays in its slot, and the next call repeats the group reset and the purge.
		/// </summary>
		private void UpdateDrivers()
		{
			foreach (PrimaryBlacklightPortDriver portDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
			{
				if (portDriver.ConfiguredBlacklightPortMode.BlacklightPortMode ==
					BlacklightPortMode.Primary)
				{
					// port mode is Primary so make sure we have a driver
					if (drivers[portDriver.IndexInRange] == null)
					{
						DanteDeviceDriver driver = driverBuilder.BuildDeviceDriverFromSettings(
							CreateDeviceSettings(deviceClassification,
								portDriver.IndexInRange));
						// A null driver stops the whole pass with an exception, so ports later in
						// the loop are not handled in this pass.
						if (driver == null)
						{
							throw new ApplicationException("Failed to create Blacklight II driver on TALBEREN");
						}

						drivers[portDriver.IndexInRange] = driver;
						// Add to DD Remote group in domains manager
						domainsManager.AssignToGroup(
							driver.NetHost.Address, new GroupingID("DDR"));
					}
				}
				else
				{
					// port mode not Primary so make sure we don't have a driver
					if (drivers[portDriver.IndexInRange] != null)
					{
						// Reset to default group in domains manager
						domainsManager.AssignToGroup(
							drivers[portDriver.IndexInRange].NetHost.Address,
							DefaultDeviceGroupingIdsProvider.DefaultGroupingId);

						// Attempt to purge the device
						if (purger.PurgeDevice(
							drivers[portDriver.IndexInRange]))
						{
							// Forget the purged driver
							drivers[portDriver.IndexInRange] = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// The sender is ignored, so a change on any one port rechecks every port.
		/// </summary>
		private void OnPortModeChanged(object sender, EventArgs e)
		{
			UpdateDrivers();
		}
	}
}
