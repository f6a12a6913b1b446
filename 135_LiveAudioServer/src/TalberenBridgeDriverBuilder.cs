/*
 * On TALBEREN only, keeps one Dante bridge driver slot for each primary Blacklight port, with each
 * slot indexed by the port's IndexInRange. An update runs once after the port drivers are built
 * and again on each mode change of any port, and it walks every port. A port in bridge mode gets a
 * driver whose classification fits its mode, replacing a driver of the other classification, and
 * that driver is put in the "DDR" group. A port in any other mode has its driver moved back to the
 * default group and purged. A slot is cleared only when PurgeDevice returns true.
 */
using System;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;

namespace LiveAudioServer
{
    /// <summary>
    /// Creates DanteBlacklightBridge driver on TALBEREN
    /// </summary>
    [Export(typeof(PRIRORA.UtilsLib.Composition.IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TalberenBridgeDriverBuilder : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private TalberenBridgeDriverBuilder(IBuildsDeviceDriversFromSettings deviceBuilder, BlacklightPortDriversManager blacklightPortDriversManager, Purger devicePurger)
        {
            // Outside TALBEREN nothing is stored or subscribed, so this component stays inert.
            if (!TalberenUtils.EnvironmentIsTalberen) return;

            this.deviceBuilder = deviceBuilder;
            this.portDriversManager = blacklightPortDriversManager;
            this.devicePurger = devicePurger;
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        /// <summary>
        /// The domains manager is read from the importer each time rather than being stored.
        /// </summary>
        private static DomainsManager DomainManager { get { return CoreComponentsImporter.DomainsManager; } }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // The array has one slot per primary driver, so each IndexInRange must lie between 0
            // and the driver count minus 1 or the indexing throws.
            bridgeDrivers = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];

            foreach (PrimaryBlacklightPortDriver port in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                bridgeDrivers[port.IndexInRange] = null;
                port.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnPortModeChanged;
            }

            // This first pass covers ports that are already in bridge mode before any change event
            // arrives.
            UpdateBridgeDrivers();
        }

        private void UpdateBridgeDrivers()
        {
            foreach (PrimaryBlacklightPortDriver port in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                BlacklightPortMode blacklightPortMode = port.ConfiguredBlacklightPortMode.BlacklightPortMode;

                if (blacklightPortMode.IsBridgeMode())
                {
                    DanteDeviceClassification deviceClassification = GetBridgeClassification(blacklightPortMode);
                    // A mismatch happens when a port moves between bridge modes that map to
                    // different classifications.
                    if (bridgeDrivers[port.IndexInRange] != null &&
                        !bridgeDrivers[port.IndexInRange].DanteDeviceClassification.Equals(deviceClassification))
                    {
                        // If the purge fails, the slot keeps the old driver. The check below then
                        // still sees the wrong classification, so a new driver is built and takes
                        // the slot's place.
                        if (devicePurger.PurgeDevice(bridgeDrivers[port.IndexInRange]))
                        {
                            bridgeDrivers[port.IndexInRange] = null;
                        }
                    }

                    // A driver is built only while the port holds none of the right classification,
                    // since every update reaches every port.
                    if (bridgeDrivers[port.IndexInRange] != null &&
                        bridgeDrivers[port.IndexInRange].DanteDeviceClassification.Equals(deviceClassification))
                    {
                        continue;
                    }

                    // The settings name the device after the port's regular number, built from its
                    // zero-based index.
                    DanteDeviceDriver device = deviceBuilder.BuildDeviceDriverFromSettings(CreateBridgeDeviceSettings(deviceClassification, port.IndexInRange));
                    PriroraAssert.Assert(device != null, "Failed to create bridge driver on TALBEREN");
                    bridgeDrivers[port.IndexInRange] = device;

                    // Bridge drivers are grouped under "DDR" as soon as they are built.
                    DomainManager.AssignToGroup(device.NetHost.Address, new GroupingID("DDR"));
                }
                else if (bridgeDrivers[port.IndexInRange] != null)
                {
                    // The driver is put back in the default group before the purge, so the
                    // grouping changes even if the purge then fails and the slot keeps the driver.
                    DomainManager.AssignToGroup(bridgeDrivers[port.IndexInRange].NetHost.Address, DefaultDeviceGroupingIdsProvider.DefaultGroupingId);

                    if (devicePurger.PurgeDevice(bridgeDrivers[port.IndexInRange]))
                    {
                        bridgeDrivers[port.IndexInRange] = null;
                    }
                }
            }
        }

        private void OnPortModeChanged(object sender, EventArgs e)
        {
            // Any port's change runs the update for all ports; the classification checks keep
            // ports without a needed change as they are.
            UpdateBridgeDrivers();
        }

        private static DeviceSettings CreateBridgeDeviceSettings(DanteDeviceClassification deviceClassification, int portIndex)
        {
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");

            return new DeviceSettings
            {
                Classification = deviceClassification,
                Name = TalberenUtils.BridgeDeviceName(AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, portIndex)),
                WasAutodetected = false
            };
        }

        private static DanteDeviceClassification GetBridgeClassification(BlacklightPortMode mode)
        {
            PriroraAssert.Assert(mode.IsBridgeMode());
            var portMode = mode;
            // Only BlacklightBridge selects the Blacklight II bridge classification; every other
            // bridge mode selects the XLight bridge classification.
            return portMode != BlacklightPortMode.BlacklightBridge ? (DanteDeviceClassification) PRIRORA.XLightBridge.Driver.DeviceClassification.Instance : PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance;
        }

        private readonly IBuildsDeviceDriversFromSettings deviceBuilder;
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly Purger devicePurger;
        /// <summary>
        /// Stays null until OnPortDriversBuilt runs, and outside TALBEREN it is never set.
        /// </summary>
        private DanteDeviceDriver[] bridgeDrivers;
    }
}
