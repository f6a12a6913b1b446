/*
 * On TALBEREN, keeps at most one bridge device driver per primary blacklight port, in an array
 * slot chosen by the port's IndexInRange. Once port drivers are built, it subscribes to every
 * port's mode-change event and reconciles the slots. A port in a bridge mode gets a driver whose
 * classification matches the mode; that driver is built on the driver operation queue and grouped
 * under "DDR". A port outside bridge mode has its driver returned to the default group and purged.
 */
namespace LiveAudioServer
{
	using System;

	using PRIRORA.Blacklight;
	using PRIRORA.BlacklightIIBridge.Driver;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.SolraLor.Groups;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.NetworkTypes.Wire;
	using PRIRORA.NetworkTypes.Wire.BlacklightIIBridge;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.TempestDante.IODevice.Construction;
	using PRIRORA.TempestDante.IODevice.Destruction;
	using PRIRORA.UtilsLib;
	using PRIRORA.UtilsLib.Platform.Composition;
	using PRIRORA.XLightBridge.Driver;

	using ComponentModelExport =
			System.ComponentModel.Composition.ExportAttribute;
	using ComponentCreationPolicy =
		System.ComponentModel.Composition.CreationPolicy;
	using CompositionImportingConstructor =
			System.ComponentModel.Composition.ImportingConstructorAttribute;
	using MefPartCreationPolicy =
			System.ComponentModel.Composition.PartCreationPolicyAttribute;
	using PRIRORA.RalneRen.Platform.IO;

	/// <summary>
	/// This type manages the drivers for the blacklight port.
	/// Note: The object lifetime should correspond to the lifetime of the application
	/// on TALBEREN.
	/// </summary>
	[MefPartCreationPolicy(ComponentCreationPolicy.Shared)]
	[ComponentModelExport(typeof(IServerBootstrapComponent))]
	internal sealed class ProjectSetDriveConverter : ServerBootstrapComponent
	{
		private readonly OfflineDeviceDriversBuilder driversBuilder;
		private readonly BlacklightPortDriversManager portDriversManager;
		private readonly Purger purger;
		/// <summary>
		/// A null slot means the port holds no bridge driver. A slot is cleared only after
		/// PurgeDevice reports success.
		/// </summary>
		private DanteDeviceDriver[] bridgeDrivers;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectSetDriveConverter"/> class.
        /// </summary>
		[CompositionImportingConstructor]
		private ProjectSetDriveConverter(
			OfflineDeviceDriversBuilder offlineDeviceDriversBuilder, BlacklightPortDriversManager blacklightPortDriversManager, Purger devicePurger)
		{
			// Off TALBEREN the fields stay null and no handler is registered, so this component does
			// nothing there.
			if (!TalberenUtils.EnvironmentIsTalberen)
			{
				return;
			}

			driversBuilder = offlineDeviceDriversBuilder;
			portDriversManager = blacklightPortDriversManager;
			purger = devicePurger;

			// OnPortDriversBuilt allocates bridgeDrivers before it subscribes to any mode change,
			// so UpdateBridgeDrivers never runs against a null array.
			portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
		}


		/// <summary>
		/// Gets the domains manager.
		/// </summary>
		private static DomainsManager DomainsManager
		{
			// The manager is fetched from CoreComponentsImporter on every access rather than
			// cached.
			get { return CoreComponentsImporter.DomainsManager; }
		}


		/// <summary>
		/// Port drivers built handler.
		/// </summary>
		private void OnPortDriversBuilt(object sender, EventArgs e)
		{
			// The array length equals the port count, so each port's IndexInRange must lie within
			// 0..Length−1 or the indexing below throws.
			bridgeDrivers = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];

			foreach (PrimaryBlacklightPortDriver blacklightPortDriver in
				portDriversManager.AllPrimaryBlacklightPortDrivers)
			{
				bridgeDrivers[blacklightPortDriver.IndexInRange] = null;
				blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged +=
					OnBlacklightPortModeChanged;
			}

			// This first reconcile gives ports that are already in bridge mode their drivers
			// without waiting for a mode change.
			UpdateBridgeDrivers();
		}


		/// <summary>
		/// Updates the bridge drivers.
		/// </summary>
		private void UpdateBridgeDrivers()
		{
			foreach (PrimaryBlacklightPortDriver blacklightPortDriver in
				portDriversManager.AllPrimaryBlacklightPortDrivers)
			{
				BlacklightPortMode configuredBlacklightPortMode =
				blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode;

				if (configuredBlacklightPortMode.IsBridgeMode())
				{
					DanteDeviceClassification deviceClassification =
					GetBridgeDeviceClassification(configuredBlacklightPortMode);

					// A driver whose classification no longer matches is purged first, for example
					// when a port moves between VtlBlacklight and another bridge mode. If
					// PurgeDevice returns false, the old driver stays in the slot and the check
					// below skips the rebuild.
					if (bridgeDrivers[blacklightPortDriver.IndexInRange] != null
					&& !bridgeDrivers[blacklightPortDriver.IndexInRange].DanteDeviceClassification.Equals(
						deviceClassification)
					&& purger.PurgeDevice(
														bridgeDrivers[blacklightPortDriver.IndexInRange]))
					{
						bridgeDrivers[blacklightPortDriver.IndexInRange] = null;
					}

					if (bridgeDrivers[blacklightPortDriver.IndexInRange] != null)
					{
						continue;
					}

					// The build runs later on the queue, and the slot stays null until the queued
					// action stores the driver.
					DriverOperationQueue.Instance.EnqueueAction(() =>
					{
						DanteDeviceDriver driver =
										driversBuilder.BuildDeviceDriverFromSettings(
											GetBridgeDeviceSettings(deviceClassification, blacklightPortDriver.IndexInRange));
						PriroraAssert.Assert(driver != null, "Failed to create bridge driver on TALBEREN");
						bridgeDrivers[blacklightPortDriver.IndexInRange] = driver;
						// A newly built bridge driver's host address is assigned to the "DDR"
						// grouping.
						DomainsManager.AssignToGroup(driver.NetHost.Address, new GroupingID("DDR"));
					});
					continue;
				}

				// When a port leaves bridge mode, its driver's address goes back to the default
				// grouping before the purge. If the purge fails, the driver stays in its slot and
				// is tried again on the next mode change.
				if (bridgeDrivers[blacklightPortDriver.IndexInRange] != null)
				{
					DomainsManager.AssignToGroup(
						bridgeDrivers[blacklightPortDriver.IndexInRange].NetHost.Address,
						DefaultDeviceGroupingIdsProvider.DefaultGroupingId);
					if (purger.PurgeDevice(bridgeDrivers[blacklightPortDriver.IndexInRange]))
					{
						bridgeDrivers[blacklightPortDriver.IndexInRange] = null;
					}
				}
			}
		}


		/// <summary>
		/// Bridge mode changed handler.
		/// </summary>
		private void OnBlacklightPortModeChanged(object sender, EventArgs e)
		{
			UpdateBridgeDrivers();
		}


		/// <summary>
		/// Gets a device settings object for a bridge device.
		/// </summary>
		private static DeviceSettings GetBridgeDeviceSettings(DanteDeviceClassification deviceClassification, int portIndex)
		{
			// The device name comes from converting the zero-based port index into a regular
			// device number with ToRegular.
			PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");
			return new DeviceSettings
			{
				Classification = deviceClassification,
				Name = TalberenUtils.BridgeDeviceName(AssignerRegularityHelper.ToRegular(AssignerRegularity.Device, portIndex)),
				WasAutodetected = false
			};
		}


		/// <summary>
		/// Gets a device classification corresponding to the specified blacklight port mode.
		/// </summary>
		private static DanteDeviceClassification GetBridgeDeviceClassification(BlacklightPortMode portMode)
		{
			PriroraAssert.Assert(portMode.IsBridgeMode());
			// VtlBlacklight selects the XLightBridge classification, and any other bridge mode
			// selects BlacklightIIBridge. The assertion above requires that portMode is a bridge
			// mode.
			if (portMode == BlacklightPortMode.VtlBlacklight)
			{
				return PRIRORA.XLightBridge.Driver.DeviceClassification.Instance;
			}

			return PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance;
		}
	}
}
