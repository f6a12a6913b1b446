namespace PRIRORA.Blacklight.GenericControl
{
    using System;
    using System.Linq;

    using AudioEngineLib;
    using BulkIO;
    using GenericFunctionLib;
    using PRIRORA.IODevice;
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using UtilsLib;

    /// <summary>
    ///     Clears the remote MADI devices and disables MADI port
    ///     redundancy when the Blacklight port is configured in a
    ///     bridge mode.
    /// </summary>
    internal class BridgeModeMadiHelper
    {
        #region private fields

        /// <summary>
        ///     Primary Blacklight port driver.
        /// </summary>
        private readonly PrimaryBlacklightPortDriver m_BlacklightPortDriver;

        /// <summary>
        ///     reference to global device manager
        /// </summary>
        private readonly DeviceManager m_DeviceManager;

        /// <summary>
        ///     MADI on Blacklight controller
        /// </summary>
        private readonly MadiOnBlacklightController m_MadiOnBlacklightController;

        #endregion private fields

        #region construction

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="BridgeModeMadiHelper"/>
        ///     class.
        /// </summary>
        /// <param name="blacklightPortDriver">
        ///     reference to Blacklight port driver
        /// </param>
        /// <param name="deviceManager">
        ///     reference to global device manager
        /// </param>
        /// <param name="madiOnBlacklightController">
        ///     reference to MADI on Bl controller
        /// </param>
        public BridgeModeMadiHelper(
            PrimaryBlacklightPortDriver blacklightPortDriver,
            DeviceManager deviceManager,
            MadiOnBlacklightController madiOnBlacklightController)
        {
            // The MADI controller is not asserted here, but the handler reads it whenever the mode
            // is a bridge mode.
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            PriroraAssert.Assert(deviceManager != null, "deviceManager != null");
            m_BlacklightPortDriver = blacklightPortDriver;
            m_DeviceManager = deviceManager;

            // This reacts to configured device type changes, but the decision depends on the
            // configured port mode, not on the device type.
            m_BlacklightPortDriver.ConfiguredDeviceTypeChanged +=
                HandleConfiguredDeviceChanged;

            m_MadiOnBlacklightController = madiOnBlacklightController;
        }

        #endregion construction

        #region event handling

        /// <summary>
        /// Indices are copied once per process. Each Blacklight port owns a block of 8 consecutive
        /// entries.
        /// </summary>
        private static readonly int[] s_MadiControllerIndices =
                Enumerable.ToArray(AudioEngine.RemoteMadiConnectorIndices);

        /// <summary>
        ///     Monitors Configured Device Type property change event
        ///     from the Blacklight port
        /// </summary>
        /// <param name="sender">
        ///     reference to object sending the event
        /// </param>
        /// <param name="e">
        ///     reference to EventArgs
        /// </param>
        private void HandleConfiguredDeviceChanged(
            object sender,
            EventArgs e)
        {
            var mode = m_BlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode;

            // Outside bridge mode nothing is changed, so MADI devices and redundancy that were
            // cleared earlier are not restored.
            if (!mode.IsBridgeMode())
            {
                return;
            }

            // Remote MADI devices are cleared first, and then redundancy is switched off on every
            // MADI port controller, not only this port's.
            DisableMadiPorts(m_BlacklightPortDriver.IndexInRange);

            foreach (var madiPortController in m_MadiOnBlacklightController.AllMadiPortControllers)
            {
                // Only ports that are currently enabled are written, which avoids sending
                // redundant value changes.
                if (madiPortController.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
                {
                    madiPortController.RedundancyEnabledStateFunction.SetValue(
                        BoolValueEventArgs.GetBoolValueEventArgs(false), false, FunctionNewValueOrigin.Unknown);
                }
            }
        }

        /// <summary>
        /// The port index selects a block of 8. For example, index 1 clears the entries at
        /// positions 8 to 15. If the array is short, Skip and Take just yield fewer entries, and
        /// none past the end.
        /// </summary>
        private void DisableMadiPorts(int blacklightIndex)
        {
            foreach (var madiPortIndex in
                s_MadiControllerIndices.Skip(blacklightIndex * 8).Take(8))
            {
                m_DeviceManager.ClearDevice(
                    madiPortIndex,
                    indexOnHost: 0,
                    policy: DeviceCollection.RemovalPolicy.Try);
            }
        }

        #endregion event handling
    }
}
