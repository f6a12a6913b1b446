using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.IODevice.DeviceCollection;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// Listen to per port configuredBlacklightPortmode, 
    /// if a port is set to BridgeX it will clean all modules of device in that module.
    /// This is required so that the bridge is not partially configured.
    /// </summary>
    internal class StubType
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="blacklightPortDriver">
        /// Blacklight Port Driver that we are
        /// controlling the configuration of Ports for.
        /// Must not be null.
        /// </param>
        /// <param name="deviceManager">
        /// Device Manager that we will use to
        /// clear devices.
        /// Must not be null.
        /// </param>
        /// <param name="madiController">
        /// The MADI Controller of the Blacklight Port.
        /// </param>
        public StubType(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager,
            MadiOnBlacklightController madiController)
        {
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            PriroraAssert.Assert(deviceManager != null, "deviceManager != null");

            this.blacklightPortDriver = blacklightPortDriver;
            this.deviceManager = deviceManager;
            this.blacklightPortDriver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
            madiOnBlacklightController = madiController;
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Runs on every change of the configured device type; nothing is done unless the
        /// configured port mode is a bridge mode.
        /// </summary>
        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            //policy to remove resources for bridge mode ports
            if (!blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
            {
                return;
            }

            // Devices are cleared before redundancy is turned off.
            ClearBridgePortDevices(blacklightPortDriver.IndexInRange);

            //Always disable redundancy for a bridge mode port - AFTER clearing its devices.
            foreach (MadiPortController controller in madiOnBlacklightController.AllMadiPortControllers)
            {
                //only setting redundancy to OFF if it is a change from ON to OFF, otherwise valid 1st set would be reported.
                if (controller.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
                {
                    controller.RedundancyEnabledStateFunction.SetValue(new BoolValueEventArgs(false), false);
                }
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Cleans a bridge port from stored MADI API device
        /// </summary>
        /// <param name="bridgeModeIndex">
        /// 0-based index of a bridge mode port.
        /// </param>
        private void ClearBridgePortDevices(int bridgeModeIndex)
        {
            // Each port owns a block of 8 remote MADI connector indices. For example, port index 2
            // clears indices 16 to 23 of the list. Take stops early when the list is shorter.
            foreach (int i in remoteMadiConnectorIndices.Skip(bridgeModeIndex * MaxPortsOnCompleteDevice).
                                                Take(MaxPortsOnCompleteDevice))
            {
                deviceManager.ClearDevice(i, 0, RemovalPolicy.Remove);
            }
        }

        #endregion

        #region Private Fields

        private const int MaxPortsOnCompleteDevice = 8;

        private readonly PrimaryBlacklightPortDriver blacklightPortDriver;
        private readonly DeviceManager deviceManager;
        private readonly MadiOnBlacklightController madiOnBlacklightController;
        /// <summary>
        /// The connector index list is copied to an array once and shared by all instances.
        /// </summary>
        private static readonly int[] remoteMadiConnectorIndices = AudioEngineLib.AudioEngine.RemoteMadiConnectorIndices.ToArray();

        #endregion
    }
}
