/*
 * Keeps one bridge device driver per primary Blacklight port, matching each port's configured
 * mode. Once the port drivers manager hands over its port drivers, the class subscribes to each
 * port's mode changes and rescans every port on each change. A port in a bridge mode gets a driver
 * built from settings on the driver operation queue, placed in the group "DDR". A port that leaves
 * bridge mode has its driver moved back to the default group and purged. The bridgeDrivers array,
 * indexed by each port's IndexInRange, is the state shared between the scan and the queued builds.
 */
namespace LiveAudioServer
{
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
    using PRIRORA.XLightBridge.Driver;

    /// <summary>
    /// Shared creation policy gives one instance per composition container, exported as a server
    /// bootstrap component.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class BlacklightBridgeDriverInitialiser : ServerBootstrapComponent
    {
        private readonly OfflineDeviceDriversBuilder deviceDriversBuilder;
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly Purger purger;

        /// <summary>
        /// One slot per primary port, indexed by IndexInRange; null means no bridge driver is held
        /// for that port. It stays null until OnPortDriversBuilt runs.
        /// </summary>
        private DanteDeviceDriver[] bridgeDrivers;

        [ImportingConstructor]
        private BlacklightBridgeDriverInitialiser(
            OfflineDeviceDriversBuilder deviceDriversBuilder,
            BlacklightPortDriversManager portDriversManager,
            Purger purger)
        {
            // Off TALBEREN the fields stay null and no handler is registered, so none of the update
            // methods ever run.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }

            this.deviceDriversBuilder = deviceDriversBuilder;
            this.portDriversManager = portDriversManager;
            this.purger = purger;
            // OnPortDriversBuilt reads AllPrimaryBlacklightPortDrivers, so all later work,
            // including the mode-change subscriptions, hangs off this registration.
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        private static DomainsManager DomainsManager =>
            CoreComponentsImporter.DomainsManager;

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // Sized to the port count, so each port's IndexInRange must fall in 0 to Length-1
            // because it is used directly as the slot.
            bridgeDrivers = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            foreach (PrimaryBlacklightPortDriver portDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                bridgeDrivers[portDriver.IndexInRange] = null;
                // Any one port's mode change rescans all ports, not only the one that changed.
                portDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
            }

            // The first pass builds drivers for ports that are already in a bridge mode.
            UpdateBridgeDrivers();
        }

        private void UpdateBridgeDrivers()
        {
            PrimaryBlacklightPortDriver[] allPrimaryBlacklightPortDrivers = portDriversManager.AllPrimaryBlacklightPortDrivers;
            for (int index = 0;
                index < allPrimaryBlacklightPortDrivers.Length;
                index++)
            {
                PrimaryBlacklightPortDriver portDriver = allPrimaryBlacklightPortDrivers[index];
                BlacklightPortMode portMode = portDriver.ConfiguredBlacklightPortMode.BlacklightPortMode;
                if (portMode.IsBridgeMode())
                {
                    DanteDeviceClassification deviceClassification = GetBridgeClassification(portMode);
                    // A held driver of the wrong classification, as after switching between the
                    // two bridge modes, is purged first; the slot is cleared only when PurgeDevice
                    // returns true.
                    if (bridgeDrivers[portDriver.IndexInRange] != null
                        && !bridgeDrivers[portDriver.IndexInRange].DanteDeviceClassification.Equals(deviceClassification)
                        && purger.PurgeDevice(bridgeDrivers[portDriver.IndexInRange]))
                    {
                        bridgeDrivers[portDriver.IndexInRange] = null;
                    }

                    // A driver already of the wanted classification is kept as it is.
                    if (bridgeDrivers[portDriver.IndexInRange] != null
                        && bridgeDrivers[portDriver.IndexInRange].DanteDeviceClassification.Equals(deviceClassification))
                    {
                        continue;
                    }

                    // The build runs later on the driver operation queue, and the slot is filled
                    // inside the action, not here. portDriver and deviceClassification are
                    // declared inside the loop body, so each queued lambda captures its own port's
                    // values.
                    DriverOperationQueue.Instance.EnqueueAction(
                        () =>
                        {
                            DanteDeviceDriver deviceDriver =
                                deviceDriversBuilder.BuildDeviceDriverFromSettings(
                                    CreateBridgeDeviceSettings(
                                        deviceClassification,
                                        portDriver.IndexInRange));
                            PriroraAssert.Assert(deviceDriver != null, "Failed to create bridge driver on TALBEREN");
                            bridgeDrivers[portDriver.IndexInRange] = deviceDriver;
                            DomainsManager.AssignToGroup(
                                deviceDriver.NetHost.Address,
                                new GroupingID("DDR"));
                        });
                }
                else if (bridgeDrivers[portDriver.IndexInRange] != null)
                {
                    // Moving the host back to the default group comes before the purge, so it
                    // happens even when PurgeDevice returns false and the slot keeps the driver.
                    DomainsManager.AssignToGroup(
                        bridgeDrivers[portDriver.IndexInRange].NetHost.Address,
                        DefaultDeviceGroupingIdsProvider.DefaultGroupingId);
                    if (purger.PurgeDevice(bridgeDrivers[portDriver.IndexInRange]))
                    {
                        bridgeDrivers[portDriver.IndexInRange] = null;
                    }
                }
            }
        }

        private void OnBlacklightPortModeChanged(
            object sender,
            EventArgs e)
        {
            UpdateBridgeDrivers();
        }

        /// <summary>
        /// portIndex is a zero-based range index; ToRegular turns it back into the port's regular
        /// number before it is used in the device name.
        /// </summary>
        private static DeviceSettings CreateBridgeDeviceSettings(DanteDeviceClassification deviceClassification, int portIndex)
        {
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");
            return new DeviceSettings
                   {
                       Classification = deviceClassification,
                       Name = TalberenUtils.BridgeDeviceName(AssignerRegularityHelper.ToRegular(BlacklightPortDriver.BlacklightPortRegularity, portIndex)),
                       WasAutodetected = false
                   };
        }

        private static DanteDeviceClassification GetBridgeClassification(BlacklightPortMode portMode)
        {
            PriroraAssert.Assert(portMode.IsBridgeMode());
            // BlacklightIIBridge selects its own classification and any other bridge mode gets the
            // XLightBridge one. The cast gives both branches the common DanteDeviceClassification
            // type.
            return portMode == BlacklightPortMode.BlacklightIIBridge
                       ? PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance
                       : (DanteDeviceClassification) PRIRORA.XLightBridge.Driver.DeviceClassification.Instance;
        }
    }
}
