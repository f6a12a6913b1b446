/*
 * Creates and removes bridge device drivers for primary blacklight ports, but only in the Talberen
 * environment; elsewhere the constructor returns before storing dependencies or subscribing. Once
 * the port drivers are built, it sizes a slot array by port count, subscribes to each port's
 * mode-change event and runs CreateOrDestroyBridges. Every later mode change reruns it over all
 * ports. A port in a bridge mode gets a driver of the type that mode needs, built on the driver
 * operation queue and placed in the DDR group. A port that has left bridge mode has its driver
 * moved back to the default group and purged.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib.Platform.Composition;
using DeviceClassification = PRIRORA.XLightBridge.Driver.DeviceClassification;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Domains;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TalberenBridgeDriversManager : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private TalberenBridgeDriversManager(
            OfflineDeviceDriversBuilder deviceDriversBuilder,
            BlacklightPortDriversManager blacklightPortDriversManager,
            Purger purger)
        {
            if (!TalberenUtils.EnvironmentIsTalberen)
                return;

            _deviceDriversBuilder = deviceDriversBuilder;
            _blacklightPortDriversManager = blacklightPortDriversManager;
            _purger = purger;

            _blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(RegisterForBlacklightPortModeChangeNotifications);
        }

        private readonly OfflineDeviceDriversBuilder _deviceDriversBuilder;
        private readonly BlacklightPortDriversManager _blacklightPortDriversManager;
        private readonly Purger _purger;
        /// <summary>
        /// One slot per primary port, indexed by IndexInRange; null means no bridge driver is held
        /// for that port.
        /// </summary>
        private DanteDeviceDriver[] _bridgeDrivers;

        private static DomainsManager DomainsManager => CoreComponentsImporter.DomainsManager;

        private void RegisterForBlacklightPortModeChangeNotifications(object sender, EventArgs e)
        {
            // Allocated here, not in the constructor, because the port count is known only once
            // the port drivers are built.
            _bridgeDrivers = new DanteDeviceDriver[_blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            foreach (PrimaryBlacklightPortDriver blacklightPortDriver in _blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                _bridgeDrivers[blacklightPortDriver.IndexInRange] = null;

                blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged
                    += ConfiguredBlacklightPortModeChangedHandler;
            }

            // Runs once straight away, so ports already in a bridge mode get their driver without
            // waiting for a change event.
            CreateOrDestroyBridges();
        }

        private void CreateOrDestroyBridges()
        {
            foreach (PrimaryBlacklightPortDriver blacklightPortDriver in _blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                BlacklightPortMode blacklightPortMode = blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode;

                if (blacklightPortMode.IsBridgeMode())
                {
                    DanteDeviceClassification newDeviceType = GetBridgeType(blacklightPortMode);

                    // A driver of a different classification is purged first, and its slot is
                    // cleared only when PurgeDevice reports success.
                    if (_bridgeDrivers[blacklightPortDriver.IndexInRange] != null
                        && !_bridgeDrivers[blacklightPortDriver.IndexInRange].DanteDeviceClassification.Equals(newDeviceType))
                    {
                        if (_purger.PurgeDevice(_bridgeDrivers[blacklightPortDriver.IndexInRange]))
                        {
                            _bridgeDrivers[blacklightPortDriver.IndexInRange] = null;
                        }
                    }

                    // Build runs on the driver queue, so the slot is filled later; the queued build
                    // is skipped when a bridge of the same type already exists.
                    DriverOperationQueue.Instance.EnqueueAction(
                        () =>
                        {
                            // The foreach variable and newDeviceType are fresh for each iteration,
                            // so each queued action works on its own port's slot and type.
                            DanteDeviceDriver existing_device = _bridgeDrivers[blacklightPortDriver.IndexInRange];
                            if (existing_device != null && existing_device.DanteDeviceClassification.Equals(newDeviceType))
                                return;
                            DanteDeviceDriver dante_device = _deviceDriversBuilder.BuildDeviceDriverFromSettings(GetBridgeDeviceSettings(newDeviceType, blacklightPortDriver.IndexInRange));
                            PriroraAssert.Assert(dante_device != null, "Failed to create bridge driver on TALBEREN");
                            _bridgeDrivers[blacklightPortDriver.IndexInRange] = dante_device;
                            DomainsManager.AssignToGroup(
                                dante_device.NetHost.Address,
                                new GroupingID("DDR"));
                        });
                }
                else if(_bridgeDrivers[blacklightPortDriver.IndexInRange] != null)
                {
                    DomainsManager.AssignToGroup(
                        _bridgeDrivers[blacklightPortDriver.IndexInRange].NetHost.Address,
                        DefaultDeviceGroupingIdsProvider.DefaultGroupingId);

                    if (_purger.PurgeDevice(
                        _bridgeDrivers[blacklightPortDriver.IndexInRange]))
                    {
                        _bridgeDrivers[blacklightPortDriver.IndexInRange] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Ignores the event's sender and arguments and re-evaluates every port, not only the one
        /// whose mode changed.
        /// </summary>
        private void ConfiguredBlacklightPortModeChangedHandler(object sender, EventArgs e)
        {
            CreateOrDestroyBridges();
        }

        /// <summary>
        /// The index is turned back into a regular number by ToRegular before naming, so the device
        /// name follows the regular, not the index.
        /// </summary>
        private static DeviceSettings GetBridgeDeviceSettings(DanteDeviceClassification deviceClassification, int blacklightPortNumber)
        {
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");
            return new DeviceSettings
            {
                Classification = deviceClassification,
                Name = TalberenUtils.BridgeDeviceName(AssignerRegularity.MadiMadiPrimary.ToRegular(blacklightPortNumber)),
                WasAutodetected = false
            };
        }

        /// <summary>
        /// E20 maps to the BlacklightIIBridge classification, and any other bridge mode maps to the
        /// XLightBridge classification brought in by alias.
        /// </summary>
        private static DanteDeviceClassification GetBridgeType(BlacklightPortMode blacklightPortMode)
        {
            PriroraAssert.Assert(blacklightPortMode.IsBridgeMode());

            return
                blacklightPortMode != BlacklightPortMode.E20
                    ? (DanteDeviceClassification)DeviceClassification.Instance
                    : PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance;
        }
    }
}
