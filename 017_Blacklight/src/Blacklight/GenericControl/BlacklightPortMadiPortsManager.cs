using System;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice.DeviceCollection;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Simple class managing the madi ports linked to a blacklight port.
    /// </summary>
    internal class BlacklightPortMadiPortsManager
    {
        /// <summary>
        /// Cached once per process; each Blacklight port owns a block of eight consecutive entries.
        /// </summary>
        private static readonly int[] s_remoteMadiConnectorIndices = AudioEngine.RemoteMadiConnectorIndices.ToArray();

        /// <summary>
        /// madiOnBlacklightController is not asserted non-null, but the change handler dereferences
        /// it.
        /// </summary>
        public BlacklightPortMadiPortsManager(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager, MadiOnBlacklightController madiOnBlacklightController)
        {
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            PriroraAssert.Assert(deviceManager != null, "deviceManager != null");

            //Store member variables
            m_blacklightPortDriver = blacklightPortDriver;
            m_deviceManager = deviceManager;

            //Subscribe to events
            m_blacklightPortDriver.ConfiguredDeviceTypeChanged += EhBlacklightPortConfiguredDeviceTypeChanged;

            m_madiOnBlacklightController = madiOnBlacklightController;
        }

        /// <summary>
        /// Clears the affected MADI ports and disables their redundancy, when the Blacklight port is in bridge mode.
        /// </summary>
        private void EhBlacklightPortConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            //Only do this action if the operating mode is a bridge mode
            if (!m_blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
                return;

            // Clearing happens before redundancy is disabled, so devices are removed immediately
            // rather than handled by a redundancy path.
            ClearMadiPortDevices(m_blacklightPortDriver.IndexInRange);

            // Only functions currently true are set, which avoids sending redundant false values.
            foreach (var madiPortController in m_madiOnBlacklightController.AllMadiPortControllers)
            {
                if (madiPortController.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
                    madiPortController.RedundancyEnabledStateFunction.SetValue(new BoolValueEventArgs(false));
            }
        }

        /// <summary>
        /// Port index 2 selects entries 16 to 23; an index past the table end yields nothing and
        /// clears nothing.
        /// </summary>
        private void ClearMadiPortDevices(int blacklightPortIndex)
        {
            // Get all the ports assigned to the specific Blacklight port.
            var ports = s_remoteMadiConnectorIndices.Skip(blacklightPortIndex*8).Take(8);

            foreach (var port in ports)
            {
                m_deviceManager.ClearDevice(port, 0, RemovalPolicy.RemoveImmediately);
            }
        }

        private readonly PrimaryBlacklightPortDriver m_blacklightPortDriver;
        private readonly DeviceManager m_deviceManager;
        private readonly MadiOnBlacklightController m_madiOnBlacklightController;
    }
}
