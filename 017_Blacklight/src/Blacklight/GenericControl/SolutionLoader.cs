/*
 * Clears remote bridged devices and turns off MADI redundancy whenever a primary blacklight port's
 * configured device type changes while its configured port mode is a bridge mode. The constructor
 * subscribes DisconnectEditor to the driver's ConfiguredDeviceTypeChanged event, so all of the
 * class's work happens inside that handler. The handler first clears this port's block of remote
 * MADI connector devices through the DeviceManager, then disables redundancy on each MADI port
 * controller of the supplied MadiOnBlacklightController.
 */
namespace Blacklight.GenericControl
{
    using System;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Hooks generic control properties for the supplied <see cref="PrimaryBlacklightPortDriver"/>.
    /// </summary>
    internal class SolutionLoader
    {
        private readonly PrimaryBlacklightPortDriver managedPrimaryBlacklightPortDriver;

        private readonly DeviceManager deviceManager;

        private readonly MadiOnBlacklightController madiController;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionLoader"/> type.
        /// </summary>
        /// <param name="managedPrimaryBlacklightPortDriver">The <see cref="PrimaryBlacklightPortDriver"/>.</param>
        /// <param name="deviceManager">The <see cref="DeviceManager"/>.</param>
        /// <param name="madiOnBlacklightController">The <see cref="MadiOnBlacklightController"/> instance.</param>
        public SolutionLoader(
            PrimaryBlacklightPortDriver managedPrimaryBlacklightPortDriver,
            DeviceManager deviceManager,
            MadiOnBlacklightController madiOnBlacklightController)
        {
            PriroraAssert.Assert(managedPrimaryBlacklightPortDriver != null, "blacklightPortDriver != null");
            PriroraAssert.Assert(deviceManager != null, "deviceManager != null");

            this.managedPrimaryBlacklightPortDriver = managedPrimaryBlacklightPortDriver;
            this.deviceManager = deviceManager;
            // From here on, each configured device type change on this driver runs
            // DisconnectEditor.
            this.managedPrimaryBlacklightPortDriver.ConfiguredDeviceTypeChanged += this.DisconnectEditor;
            this.madiController = madiOnBlacklightController;
        }

        /// <summary>
        /// Collection of all remote MADI connector indices found in bridged systems.
        /// </summary>
        private static readonly int[] AllRemoteMadiConnectorIndices = AudioEngine.RemoteMadiConnectorIndices.ToArray();

        /// <summary>
        /// Gets called when blacklight port driver's configured device type changes.
        /// </summary>
        private void DisconnectEditor(object sender, EventArgs eventArgs)
        {
            // The mode is read at the time of the event; if it is not a bridge mode, no devices
            // are cleared and redundancy is left as it is.
            if (!this.managedPrimaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
            {
                return;
            }

            this.BatchBuildServer(this.managedPrimaryBlacklightPortDriver.IndexInRange);

            foreach (var madiPortController in this.madiController.AllMadiPortControllers)
            {
                // Only controllers whose redundancy is currently on are written, so those already
                // off receive no new value; each change is marked as coming from the Remote
                // origin.
                if (madiPortController.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
                {
                    madiPortController.RedundancyEnabledStateFunction.SetValue(
                        new BoolValueEventArgs(false),
                        false,
                        FunctionNewValueOrigin.Remote);
                }
            }
        }

        private void BatchBuildServer(int blacklightPortIndex)
        {
            // Each port owns a run of 8 positions in AllRemoteMadiConnectorIndices: port index 2
            // skips 16 entries and takes positions 16 to 23. The values cleared are the connector
            // indices stored at those positions, not the positions themselves, and a shorter array
            // yields fewer entries or none.
            var firstMadiPortIdForThisBlacklightPort = blacklightPortIndex * 8;
            foreach (var madiPortId in AllRemoteMadiConnectorIndices.Skip(firstMadiPortIdForThisBlacklightPort).Take(8))
            {
                this.deviceManager.ClearDevice(madiPortId);
            }
        }
    }
}
