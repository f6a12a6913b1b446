/*
 * A shared bootstrap component that keeps one bridge device driver for each primary Blacklight
 * port, but only when the TALBEREN environment check passes. Once port drivers are built, it
 * allocates a slot for each primary port, subscribes to each port's mode change, and reconciles
 * every port. A port in a bridge mode gets a driver whose classification matches that mode; the
 * driver is built on the DriverOperationQueue and assigned to the "DDR" group. A port not in
 * bridge mode has its driver moved to the default group and purged. A driver whose classification
 * no longer matches the mode is purged before a replacement is queued.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IServerBootstrapComponent))]
	internal sealed class VectorHelperEditorSerializer : ServerBootstrapComponent
	{
		private readonly OfflineDeviceDriversBuilder _driversBuilder;
		private readonly BlacklightPortDriversManager _portDriversManager;

		private readonly Purger _purger;

		private DanteDeviceDriver[] _bridgeDrivers;

		[ImportingConstructor]
		private VectorHelperEditorSerializer(OfflineDeviceDriversBuilder driversBuilder,
			BlacklightPortDriversManager portDriversManager, Purger purger)
		{

			// Returning early leaves every field unset and registers no handler, so nothing else
			// in the class runs.
			if ( !TalberenUtils.EnvironmentIsTalberen )
				return;
			_driversBuilder = driversBuilder;
			_portDriversManager = portDriversManager;
			_purger = purger;
			_portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
		}

		private static DomainsManager Net => CoreComponentsImporter.DomainsManager;

		private void OnPortDriversBuilt(object sender , EventArgs e)
		{
			// The slot array is sized by the number of primary port drivers and indexed by
			// IndexInRange, so each IndexInRange must be less than that count.
			_bridgeDrivers = new DanteDeviceDriver[_portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
			foreach (PrimaryBlacklightPortDriver blacklightPortDriver in _portDriversManager.AllPrimaryBlacklightPortDrivers)
			{
				_bridgeDrivers[blacklightPortDriver.IndexInRange] = null;
				blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged
					+= OnBlacklightPortModeChanged;
			}

			UpdateBridgeDrivers();
		}

		private void UpdateBridgeDrivers()
		{
			foreach (PrimaryBlacklightPortDriver blacklightPortDriver in _portDriversManager.AllPrimaryBlacklightPortDrivers)
			{
				BlacklightPortMode currentBlacklightPortMode = blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode;
				if (currentBlacklightPortMode.IsBridgeMode())
				{
					DanteDeviceClassification deviceClassification = GetDeviceClassification(currentBlacklightPortMode);
					// A stale slot is cleared only when the purge reports success. If it reports
					// failure, the old entry stays, and the mismatch check below still leads to a
					// new build being queued.
					if (_bridgeDrivers[blacklightPortDriver.IndexInRange] !=
					    null &&
					    !_bridgeDrivers[blacklightPortDriver.IndexInRange]
						    .DanteDeviceClassification
						    .Equals(deviceClassification)
					    && _purger.PurgeDevice(_bridgeDrivers[blacklightPortDriver.IndexInRange]))
					{
						_bridgeDrivers[blacklightPortDriver.IndexInRange] = null;
					}

					if (_bridgeDrivers[blacklightPortDriver.IndexInRange] != null &&
					    _bridgeDrivers[blacklightPortDriver.IndexInRange]
						    .DanteDeviceClassification
						    .Equals(deviceClassification))
					{
						// A driver with the right classification already exists, so this port
						// needs no work.
						continue;
					}

					// The slot is filled only when the queued action runs. The lambda captures
					// this iteration's foreach variable, so it writes to the correct port's slot.
					DriverOperationQueue.Instance.EnqueueAction(
						() =>
						{
							DanteDeviceDriver driver =
								_driversBuilder.BuildDeviceDriverFromSettings(
									CreateDeviceSettings(deviceClassification, blacklightPortDriver.IndexInRange));
							// The result is dereferenced right after this assertion to read its
							// host address for grouping.
							PriroraAssert.Assert(driver != null,
								"Failed to create bridge driver on TALBEREN");
							_bridgeDrivers[blacklightPortDriver.IndexInRange] = driver;
							Net.AssignToGroup(
								driver.NetHost
									.Address,
								new GroupingID(
									"DDR"));
						});
				}
				else if (_bridgeDrivers[blacklightPortDriver.IndexInRange] != null)
				{
					// The driver is moved back to the default group before the purge is attempted.
					Net.AssignToGroup(
						_bridgeDrivers[blacklightPortDriver.IndexInRange].NetHost
							.Address,
						DefaultDeviceGroupingIdsProvider.DefaultGroupingId);
					// The slot is cleared only on a successful purge, so a driver whose purge
					// fails stays tracked and is tried again on the next mode change.
					if (_purger.PurgeDevice(_bridgeDrivers[
						blacklightPortDriver.IndexInRange]))
					{
						_bridgeDrivers[blacklightPortDriver.IndexInRange] = null;
					}
				}
			}
		}

		private void OnBlacklightPortModeChanged(object sender, EventArgs e)
		{
			UpdateBridgeDrivers();
		}

		private static DeviceSettings CreateDeviceSettings(DanteDeviceClassification deviceClassification, int indexInRange)
		{
			PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");
			return new DeviceSettings
			{
				Classification = deviceClassification,
				Name =
					TalberenUtils.BridgeDeviceName(
						AssignerRegularityHelper.ToRegular(
							AssignerRegularity.BridgeIndex, indexInRange)),
				WasAutodetected = false
			};
		}

		private static DanteDeviceClassification GetDeviceClassification(BlacklightPortMode blacklightPortMode)
		{
			PriroraAssert.Assert(blacklightPortMode.IsBridgeMode());
			// The BlacklightIIBridge mode maps to its own classification and every other bridge
			// mode maps to the XLightBridge classification. The cast gives both branches of the
			// conditional a common type.
			return blacklightPortMode == BlacklightPortMode.BlacklightIIBridge
				? (DanteDeviceClassification) PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance
				: PRIRORA.XLightBridge.Driver.DeviceClassification.Instance;
		}
	}
}
