/*
 * After the port drivers are built, sizes a slot array by IndexInRange, subscribes to each port's
 * mode-change event and runs a reconciliation pass; every later mode change reruns that pass over
 * all ports. A port in a bridge mode gets a driver whose classification follows the mode, built on
 * the driver operation queue and put in the DDR group. A port leaving bridge mode has its driver
 * moved back to the default group and purged. Off TALBEREN nothing is registered and every field
 * stays null.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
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
using PRIRORA.XLightBridge.Driver;

namespace LiveAudioServer
{
    /// <summary>
    /// On TALBEREN, keeps one bridge Dante device driver per primary blacklight port in step with the
    /// port's configured mode.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class XLightBridgeAndBlacklightIIBridgeAdapter : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private XLightBridgeAndBlacklightIIBridgeAdapter(OfflineDeviceDriversBuilder offlineDeviceDriversBuilder,
            BlacklightPortDriversManager blacklightPortDrivers, Purger purger)
        {
            // This driver shouldn't get created on MOTU™ platforms
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                // Returning here leaves every field null and no handler registered, so none of the
                // other methods run.
                return;
            }

            m_offlineDeviceDriversBuilder = offlineDeviceDriversBuilder;
            m_blacklightPortDrivers = blacklightPortDrivers;
            m_purger = purger;

            m_blacklightPortDrivers.AddPortDriversBuiltHandlerOrCall(BlacklightPortDriversBuiltHandler);
        }

        private static DomainsManager DomainsManager => CoreComponentsImporter.DomainsManager;

        private readonly OfflineDeviceDriversBuilder m_offlineDeviceDriversBuilder;
        private readonly BlacklightPortDriversManager m_blacklightPortDrivers;
        private readonly Purger m_purger;

        /// <summary>
        /// One slot per primary port, indexed by IndexInRange; null means no bridge driver is held
        /// for that port.
        /// </summary>
        private DanteDeviceDriver[] m_bridgeDeviceDrivers;

        private void BlacklightPortDriversBuiltHandler(object sender, EventArgs e)
        {
            // The IndexInRange of every primary driver must lie between 0 and the driver count
            // minus one, or the slot writes throw.
            m_bridgeDeviceDrivers = new DanteDeviceDriver[m_blacklightPortDrivers.AllPrimaryBlacklightPortDrivers.Length];
            foreach (var primaryBlacklightPortDriver in m_blacklightPortDrivers.AllPrimaryBlacklightPortDrivers)
            {
                m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange] = null;
                primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged +=
                    BlacklightPortModeChangedEventHandler;
            }

            // Runs once straight away so that ports already in a bridge mode get drivers without
            // waiting for a change event.
            CheckBridgeDrivers();
        }

        private void CheckBridgeDrivers()
        {
            foreach (var primaryBlacklightPortDriver in m_blacklightPortDrivers.AllPrimaryBlacklightPortDrivers)
            {
                var blacklightPortMode = primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode;
                if (blacklightPortMode.IsBridgeMode())
                {
                    var deviceClassification = MapIODeviceModeToDeviceClassificationFactory(blacklightPortMode);
                    // A held driver of the other classification is purged first. Its slot is
                    // cleared only if PurgeDevice returns true; otherwise the old driver stays
                    // until the queued build below overwrites the slot.
                    if (m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange] != null &&
                        !m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange].DanteDeviceClassification.Equals(deviceClassification))
                    {
                        // Mode changed
                        if (m_purger.PurgeDevice(m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange]))
                        {
                            m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange] = null;
                        }
                    }

                    // A held driver that already has the right classification needs no work.
                    if (m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange] != null &&
                        m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange].DanteDeviceClassification.Equals(deviceClassification))
                    {
                        continue;
                    }

                    // The build runs later on the driver operation queue, so the slot keeps its
                    // current value until the action runs. The lambda captures this iteration's
                    // port driver and classification.
                    DriverOperationQueue.Instance.EnqueueAction(() =>
                    {
                        var newBridgeDriver = m_offlineDeviceDriversBuilder.BuildDeviceDriverFromSettings(
                            GetDeviceSettings(deviceClassification, primaryBlacklightPortDriver.IndexInRange));
                        PriroraAssert.Assert(newBridgeDriver != null, "Failed to create bridge driver on TALBEREN");
                        m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange] =
                            newBridgeDriver;
                        // Bridge drivers go in the DDR group; the non-bridge branch below moves
                        // them back to the default group before purging.
                        DomainsManager.AssignToGroup(newBridgeDriver.NetHost.Address, new GroupingID("DDR"));
                    });
                    continue;
                }

                // For a port not in a bridge mode, any held driver is regrouped to the default
                // grouping and purged, and the slot is cleared only when PurgeDevice returns true.
                if (m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange] != null)
                {
                    DomainsManager.AssignToGroup(
                        m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange].NetHost.Address,
                        DefaultDeviceGroupingIdsProvider.DefaultGroupingId);
                    if (m_purger.PurgeDevice(m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange]))
                    {
                        m_bridgeDeviceDrivers[primaryBlacklightPortDriver.IndexInRange] = null;
                    }
                }
            }
        }

        private void BlacklightPortModeChangedEventHandler(object sender, EventArgs e)
        {
            // A change on any port triggers a full pass over all ports; ports whose driver already
            // matches their mode are skipped inside.
            CheckBridgeDrivers();
        }

        private static DeviceSettings GetDeviceSettings(DanteDeviceClassification deviceClassification, int portNumber)
        {
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");
            // The caller passes IndexInRange as portNumber, and ToRegular converts that index back
            // to the port number used in the device name.
            return new DeviceSettings
            {
                Classification = deviceClassification,
                Name = TalberenUtils.BridgeDeviceName(AssignerRegularityHelper.ToRegular(AssignerRegularity.F8, portNumber)),
                WasAutodetected = false
            };
        }

        private static DanteDeviceClassification MapIODeviceModeToDeviceClassificationFactory(BlacklightPortMode portMode)
        {
            PriroraAssert.Assert(portMode.IsBridgeMode());

            // BridgeVTL maps to the BlacklightIIBridge classification; any other mode that passes
            // the assert maps to the XLightBridge classification.
            switch (portMode)
            {
                case BlacklightPortMode.BridgeVTL:
                    return PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance;
                default:
                    return PRIRORA.XLightBridge.Driver.DeviceClassification.Instance;
            }
        }
    }
}
