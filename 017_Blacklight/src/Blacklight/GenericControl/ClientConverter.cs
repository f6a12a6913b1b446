/*
 * Reacts to a change of the configured device type on a primary Blacklight port. It acts only when
 * that port is in bridge mode. It then clears the device manager entries for the port's slice of
 * remote MADI connectors and switches redundancy off on each MADI port controller that has it on.
 * The constructor subscribes to the driver's event, so the driver's event list is what keeps an
 * instance alive.
 */
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Class that resets the MADI devices and redundancy when the port is configured in bridge mode
    /// </summary>
    class ClientConverter
    {
        /// <summary>
        /// Connector indices are read once when the type loads. Each Blacklight port owns a run of
        /// eight entries in this array.
        /// </summary>
        private static readonly int[] s_metroGroup = AudioEngine.RemoteMadiConnectorIndices.ToArray();

        private readonly PrimaryBlacklightPortDriver m_blacklightPortDriver;
        private readonly DeviceManager m_deviceManager;
        private readonly MadiOnBlacklightController m_madiOnBlacklightController;

        public ClientConverter(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager, MadiOnBlacklightController madiOnBlacklightController)
        {
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            PriroraAssert.Assert(deviceManager != null, "deviceManager != null");
            m_blacklightPortDriver = blacklightPortDriver;
            m_deviceManager = deviceManager;
            m_blacklightPortDriver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
            m_madiOnBlacklightController = madiOnBlacklightController;
        }
        
        /// <summary>
        /// The configured mode is read when the event arrives, so an event on a port outside bridge
        /// mode changes nothing.
        /// </summary>
        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            if (!m_blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
            {
                return;
            }

            ClearDeviceManagerMadiPorts(m_blacklightPortDriver.IndexInRange);
            foreach (MadiPortController madiPortController in m_madiOnBlacklightController.AllMadiPortControllers)
            {
                // this will reset the core to non-redundant mode if it was set that way
                if (madiPortController.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
                {
                    // Only controllers that currently report true get a SetValue call, so
                    // controllers already off are left alone.
                    madiPortController.RedundancyEnabledStateFunction.SetValue(new BoolValueEventArgs(false));
                }
            }
        }

        private void ClearDeviceManagerMadiPorts(int blacklightPort)
        {
            // For port index 2 this skips 16 entries and clears the connectors at array positions
            // 16 to 23. If the array is shorter, Take yields fewer items and no exception is
            // thrown.
            foreach (int index in s_metroGroup.Skip(blacklightPort * 8).Take(8))
            {
                m_deviceManager.ClearDevice(index);
            }
        }
    }
}
