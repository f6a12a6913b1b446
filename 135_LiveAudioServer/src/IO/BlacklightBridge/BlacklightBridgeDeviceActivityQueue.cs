namespace LiveAudioServer.IO.BlacklightBridge
{
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.Bridge.Config;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib.Platform.Composition;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;

    /// <summary>
    /// This class monitors the blacklight ports specified in the current audio server configuration
    /// to see if the blacklight port is configured for blacklight bridge mode, if a blacklight port
    /// is detected to be bridge mode then the activity queue will create a blacklight bridge device
    /// to represent the specific blacklight port.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BlacklightBridgeDeviceActivityQueue : DiskTypeActivityQueue
    {
        /// <summary>
        /// Holds the blacklight port drivers manager that is used to detect when the blacklight ports appear.
        /// </summary>
        private readonly BlacklightPortDriversManager blacklightPortDriversManager;

        /// <summary>
        /// Holds the dante device drivers driven by this queue, these dante device drivers get driven for the assigned blacklight port.
        /// </summary>
        private DanteDeviceDriver[] danteDeviceDriversByPortIndex;

        /// <summary>
        /// Initializes the instance of a <see cref="BlacklightBridgeDeviceActivityQueue" /> class.
        /// </summary>
        /// <param name="blacklightPortDriversManager">Parameter holds the blacklight port driver manager used to detect blacklight ports</param>
        /// <param name="deviceDetector">Parameter holds the configured blacklight ii bridge device detector</param>
        [ImportingConstructor]
        private BlacklightBridgeDeviceActivityQueue(BlacklightPortDriversManager blacklightPortDriversManager, ConfiguredBridgeDeviceDetector deviceDetector)
            : base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector> { deviceDetector })
        {
            // Port mode subscriptions wait until the port drivers exist, since the driver array is
            // sized from them.
            this.blacklightPortDriversManager = blacklightPortDriversManager;
            this.blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPrimaryBlacklightPortDriversCreated);
        }

        /// <summary>
        /// Gets the configured blacklight port mode for the assigned blacklight port number.
        /// </summary>
        /// <param name="assignedBlacklightPortNumber">Parameter holds the index of the blacklight port in question</param>
        /// <returns>Returns the configured blacklight port mode for the assigned blacklight port number.</returns>
        private BlacklightPortMode GetBlacklightPortMode(int assignedBlacklightPortNumber)
        {
            // No manager, or an index past the known ports, is reported as None, so callers treat
            // such ports as not bridge.
            if (this.blacklightPortDriversManager == null)
            {
                return BlacklightPortMode.None;
            }

            if (this.blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers.Length <= assignedBlacklightPortNumber)
            {
                return BlacklightPortMode.None;
            }

            return this.blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers[assignedBlacklightPortNumber].ConfiguredBlacklightPortMode.BlacklightPortMode;
        }

        /// <summary>
        /// Event handler attached to the main dsp blacklight port drivers event handlers.
        /// </summary>
        private void OnPrimaryBlacklightPortDriversCreated(object sender, EventArgs e)
        {
            // One slot per primary port, indexed by IndexInRange, and every slot starts empty
            // until a device is configured for it.
            this.danteDeviceDriversByPortIndex = new DanteDeviceDriver[this.blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers.Length];

            // Prevent any new driver enumerations from being processed until we have an updated device driver
            lock (this.danteDeviceDriversByPortIndex)
            {
                foreach (PrimaryBlacklightPortDriver port in this.blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
                {
                    // The lock is on the new array, and handlers that take the old array's lock
                    // are not held off by it.
                    this.danteDeviceDriversByPortIndex[port.IndexInRange] = null;

                    port.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += this.OnBlacklightPortModeChanged;
                }
            }
        }

        /// <summary>
        /// Returns <c>true</c> if another blacklight port shares the given dante device driver while being configured for a different mode.
        /// </summary>
        /// <param name="assignedBlacklightPortNumber">Parameter holds the blacklight port in question</param>
        /// <param name="deviceDriver">Parameter holds the danted device driver associated with this specific port</param>
        /// <param name="blacklightPortMode">Parameter holds the blacklight port mode for the mode in question and is used for comparison</param>
        /// <returns>Returns <c>true</c> if another port with the same device driver has a different mode, otherwise <c>false</c></returns>
        private bool IsUnique(int assignedBlacklightPortNumber, DanteDeviceDriver deviceDriver, BlacklightPortMode blacklightPortMode)
        {
            // True only when another port shares the same device driver with a different mode,
            // which is the opposite of what the name suggests.
            bool isUnique = false;

            if (this.danteDeviceDriversByPortIndex != null)
            {
                // Prevent any new driver enumerations from being processed until we have an updated device driver
                lock (this.danteDeviceDriversByPortIndex)
                {
                    for (int portIndex = 0; portIndex < this.danteDeviceDriversByPortIndex.Length; portIndex++)
                    {
                        if (portIndex != assignedBlacklightPortNumber && this.danteDeviceDriversByPortIndex[portIndex] == deviceDriver && this.GetBlacklightPortMode(portIndex) != blacklightPortMode)
                        {
                            isUnique = true;
                        }
                    }
                }
            }

            return isUnique;
        }

        /// <summary>
        /// Event handler attached to the blacklight port mode changed event for each blacklight port driver,
        /// this event handler cares when blacklight port modes change, such as from isolated to brige mode, this
        /// event handler will create boot the bridge device emulator if the blacklight port mode
        /// gets set to bridge mode.
        /// </summary>
        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            if (this.danteDeviceDriversByPortIndex != null && e is BlacklightPortModeEventArgs blacklightPortModeEventArgs)
            {
                // Prevent any new driver enumerations from being processed until we have an updated device driver
                lock (this.danteDeviceDriversByPortIndex)
                {
                    int assignedBlacklightPortNumber = AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPort, blacklightPortModeEventArgs.PortNumber);

                    // Ports with no configured device are skipped, because there is nothing to set
                    // up or tear down for them.
                    if (this.danteDeviceDriversByPortIndex[assignedBlacklightPortNumber] == null)
                    {
                        return;
                    }

                    if (blacklightPortModeEventArgs.EnumValue.IsBridgeMode() == true)
                    {
                        // Entering bridge mode sets up the bridged device for this port.
                        this.DeployTemplate(this.danteDeviceDriversByPortIndex[assignedBlacklightPortNumber]);
                    }
                    else
                    {
                        // Leaving bridge mode tears the device down only if no other port sharing
                        // it is in a different mode.
                        if (this.IsUnique(assignedBlacklightPortNumber, this.danteDeviceDriversByPortIndex[assignedBlacklightPortNumber], blacklightPortModeEventArgs.EnumValue) == false)
                        {
                            this.LoadStream(this.danteDeviceDriversByPortIndex[assignedBlacklightPortNumber]);
                        }
                    }
                }
            }
        }

        protected override void ReplacePath()
        {
            if (this.danteDeviceDriversByPortIndex == null)
            {
                return;
            }

            // Prevent any new driver enumerations from being processed until we have an updated device driver
            lock (this.danteDeviceDriversByPortIndex)
            {
                for (int assignedBlacklightPortNumber = 0; assignedBlacklightPortNumber < this.danteDeviceDriversByPortIndex.Length; assignedBlacklightPortNumber++)
                {
                    BlacklightPortMode blacklightPortMode = this.GetBlacklightPortMode(assignedBlacklightPortNumber);

                    // Handle any Dante Devices driven by this device emulator or the blacklight port manager
                    DanteDeviceDriver deviceDriverDataplug = this.danteDeviceDriversByPortIndex[assignedBlacklightPortNumber];
                    // Only ports that have a device and are not in bridge mode are candidates for
                    // teardown, and the UncheckPage test must also come back false.
                    if (deviceDriverDataplug != null && blacklightPortMode.IsBridgeMode() == false && this.UncheckPage(deviceDriverDataplug) == false)
                    {
                        if (this.IsUnique(assignedBlacklightPortNumber, deviceDriverDataplug, blacklightPortMode) == false)
                        {
                            this.LoadStream(deviceDriverDataplug);
                        }
                    }
                }
            }
        }

        protected override void ChangeDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            if (this.danteDeviceDriversByPortIndex == null)
            {
                return;
            }

            // Prevent any new driver enumerations from being processed until we have an updated device driver
            lock (this.danteDeviceDriversByPortIndex)
            {
                // TdmPortNumber counts from 1 and the array from 0, so port 1 maps to slot 0, and
                // a value of 0 or above the port count would fall outside the array.
                int portIndex = e.DeviceConfiguration.TdmPortNumber - 1;
                // The device is always recorded for the port, but base handling runs only while
                // that port is in bridge mode.
                this.danteDeviceDriversByPortIndex[portIndex] = e.DanteDevice;
                if (this.GetBlacklightPortMode(portIndex).IsBridgeMode() == true)
                {
                    base.ChangeDevice(sender, e);
                }
            }
        }

        protected override void ConnectRegistry(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            if (this.danteDeviceDriversByPortIndex == null)
            {
                return;
            }

            // Prevent any new driver enumerations from being processed until we have an updated device driver
            lock (this.danteDeviceDriversByPortIndex)
            {
                // Same 1-based to 0-based mapping as ChangeDevice, and the device is recorded even
                // when the port is not in bridge mode.
                int portIndex = e.DeviceConfiguration.TdmPortNumber - 1;
                this.danteDeviceDriversByPortIndex[portIndex] = e.DanteDevice;
                if (this.GetBlacklightPortMode(portIndex).IsBridgeMode() == true)
                {
                    base.ConnectRegistry(sender, e);
                }
            }
        }

        protected override void DeployTreeNode(object sender, DanteDeviceEventArgs e)
        {
            if (this.danteDeviceDriversByPortIndex == null)
            {
                return;
            }

            // Prevent any new driver enumerations from being processed until we have an updated device driver
            lock (this.danteDeviceDriversByPortIndex)
            {
                for (int portIndex = 0; portIndex < this.danteDeviceDriversByPortIndex.Length; portIndex++)
                {
                    // Every port slot holding this device is cleared before base handling, so a
                    // shared device leaves no stale entries.
                    if (this.danteDeviceDriversByPortIndex[portIndex] == e.DanteDevice)
                    {
                        this.danteDeviceDriversByPortIndex[portIndex] = null;
                    }
                }

                base.DeployTreeNode(sender, e);
            }
        }
    }
}
