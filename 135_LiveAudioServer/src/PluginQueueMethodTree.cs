/*
 * Keeps one Dante bridge device driver per primary Blacklight port in step with that port's
 * configured mode, and does so only when hosted in TALBEREN. Once the port drivers are built, it
 * subscribes to every port's mode-changed event and runs one pass straight away. Each pass walks
 * all ports: bridge-mode ports get a device of the matching classification, queued for building
 * and then put in the DDR group, while ports in other modes have an existing device moved to the
 * default group and purged. The blacklightBridgeDevices array, indexed by IndexInRange, records
 * which devices are held.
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

    /// <summary>
    ///     Facilitates creation of Blacklight Bridge HAL devices
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PluginQueueMethodTree : ServerBootstrapComponent
    {
        #region Precalculated Data

        private readonly IBuildsDeviceDriversFromSettings deviceFactory;

        private readonly BlacklightPortDriversManager blacklightPortDriversManager;

        private readonly Purger devicePurger;

        /// <summary>
        /// Null until the port drivers are built; a null slot means no bridge device is held for
        /// that port.
        /// </summary>
        private DanteDeviceDriver[] blacklightBridgeDevices;

        #endregion

        #region Interface

        [ImportingConstructor]
        private PluginQueueMethodTree(
            IBuildsDeviceDriversFromSettings deviceFactory,
            BlacklightPortDriversManager blacklightPortDriversManager,
            Purger devicePurger)
        {
            // Outside TALBEREN, none of the fields are set and no handler is registered, so this
            // component stays inert.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                // only create devices when this System is being hosted into a
                // talberen env
                return;
            }

            // These are only set inside TALBEREN, which is also the only case where the handler
            // that uses them is registered.
            this.deviceFactory = deviceFactory;
            this.blacklightPortDriversManager = blacklightPortDriversManager;
            this.devicePurger = devicePurger;
            this.blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(
                this.OnPortDriversBuilt);
        }

        /// <summary>
        /// Read from CoreComponentsImporter on each use.
        /// </summary>
        private static DomainsManager DomainsManager
            => CoreComponentsImporter.DomainsManager;

        #endregion

        #region Methods

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // Sized to the number of primary drivers, so each driver's IndexInRange must be below
            // that count.
            this.blacklightBridgeDevices = new DanteDeviceDriver[
                this.blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            foreach (PrimaryBlacklightPortDriver driver in this.blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                this.blacklightBridgeDevices[driver.IndexInRange] = null;
                driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged +=
                    this.OnBlacklightPortModeChanged;
            }

            // update the mode settings for each port
            this.OnBlacklightPortModeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every call rechecks all ports, whichever port raised the event, and a port is only acted
        /// on where its slot and its mode disagree.
        /// </summary>
        private void TransitionAllPortsToConsistentMode()
        {
            foreach (PrimaryBlacklightPortDriver driver in this
                   .blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                BlacklightPortMode blacklightPortMode
                    = driver.ConfiguredBlacklightPortMode.BlacklightPortMode;

                if (blacklightPortMode.IsBridgeMode())
                {
                    DanteDeviceClassification deviceClassificationForMode
                        = GetDeviceClassificationForMode(blacklightPortMode);

                    // A device built for the other bridge mode is purged first; if the purge fails
                    // the slot stays filled, so the check below queues no replacement in this
                    // pass.
                    if (this.blacklightBridgeDevices[driver.IndexInRange] != null
                     && !this.blacklightBridgeDevices[driver.IndexInRange].DanteDeviceClassification
                            .Equals(deviceClassificationForMode))
                    {
                        bool succeed = this.devicePurger.PurgeDevice(
                            this.blacklightBridgeDevices[driver.IndexInRange]);
                        if (succeed)
                        {
                            this.blacklightBridgeDevices[driver.IndexInRange] = null;
                        }
                    }

                    // Building is queued rather than run now. It runs only for ports in bridge
                    // mode whose slot is empty. The queued action then fills the slot.
                    if (this.blacklightBridgeDevices[driver.IndexInRange] == null)
                    {
                        // The lambda captures this iteration's driver and
                        // deviceClassificationForMode and writes the slot when the queue runs it,
                        // later than this pass.
                        DeviceIntegrationQueue.Instance.EnqueueAction(() =>
                        {
                            DanteDeviceDriver bridgeDevice =
                                this.deviceFactory.BuildDeviceDriverFromSettings(
                                    BuildDeviceSettings(
                                        deviceClassificationForMode,
                                        driver.IndexInRange));
                            PriroraAssert.Assert(bridgeDevice != null, "Failed to create bridge driver on TALBEREN");
                            this.blacklightBridgeDevices[driver.IndexInRange]= bridgeDevice;
                            // Each new bridge device joins the DDR grouping once it is built.
                            DomainsManager.AssignToGroup(
                                bridgeDevice.NetHost.Address,
                                new GroupingID("DDR"));
                        });
                    }
                }
                else 
                if (this.blacklightBridgeDevices[driver.IndexInRange] != null)
                {
                    // The device is moved to the default group before the purge is tried, so a
                    // failed purge leaves it built, kept in its slot and in the default group.
                    DomainsManager.AssignToGroup(
                        this.blacklightBridgeDevices[driver.IndexInRange].NetHost.Address,
                        DefaultDeviceGroupingIdsProvider.DefaultGroupingId);
                    // this device is built, remove it because the blacklight port was not set to a bridge mode
                    bool succeed = this.devicePurger.PurgeDevice(
                        this.blacklightBridgeDevices[driver.IndexInRange]);
                    if (succeed)
                    {
                        this.blacklightBridgeDevices[driver.IndexInRange] = null;
                    }
                }
            }
        }

        private void OnBlacklightPortModeChanged(
            object sender,
            EventArgs eventArgs)
        {
            // The event arguments are ignored; OnPortDriversBuilt also calls this with
            // EventArgs.Empty.
            this.TransitionAllPortsToConsistentMode();
        }

        private static DeviceSettings BuildDeviceSettings(
            DanteDeviceClassification deviceClassification,
            int indexInRange)
        {
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");

            // The name is derived from the BlacklightPort regular for indexInRange, and the device
            // is marked as not autodetected.
            return new DeviceSettings
            {
                Classification = deviceClassification,
                Name = TalberenUtils.BridgeDeviceName(
                            AssignerRegularityHelper.ToRegular(
                                AssignerRegularity.BlacklightPort,
                                indexInRange)),
                WasAutodetected = false
            };
        }

        private static DanteDeviceClassification GetDeviceClassificationForMode(
            BlacklightPortMode blacklightPortMode)
        {
            PriroraAssert.Assert(blacklightPortMode.IsBridgeMode());
            // BlacklightBridgeMode maps to the BlacklightIIBridge classification; any other bridge
            // mode, such as XLightBridgeMode, maps to the XLightBridge one.
            return blacklightPortMode == BlacklightPortMode.BlacklightBridgeMode
                       ? (DanteDeviceClassification) global::PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance
                       : global::PRIRORA.XLightBridge.Driver.DeviceClassification.Instance;
        }

        #endregion
    }
}
