/*
 * Registers for the Blacklight device setting push and, for each push, builds one broadcast status
 * per Blacklight port and hands it to ClearView, which stores it by rank/port and announces it
 * once the HC status for that rank/port is available. Only UsbcA and UsbcB are allowed, so the
 * query status handling treats any other reported type as None.
 */
using System.Collections.Generic;

using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine {
    /// <summary>
    /// Serializes Hc status push handling 
    /// </summary>
    internal class BroadcastBlacklightStatusPushHandler : BlacklightStatusPushHandler {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastBlacklightStatusPushHandler"/> class.
        /// </summary>
        /// <param name="newDspConnections">DSP connections.</param>
        internal BroadcastBlacklightStatusPushHandler(DspConnections newDspConnections) : base(newDspConnections, HC_DEVICES_SUPPORTED) {
            DspConnections.SaveEditor((ushort)MessageIds.BlacklightDeviceSetting, HandlePushMessage);
        }
        #endregion

        #region Constants & Fields
        private static readonly HashSet<HcDeviceType> HC_DEVICES_SUPPORTED = new HashSet<HcDeviceType>() {
            HcDeviceType.UsbcA,
            HcDeviceType.UsbcB
        };
        #endregion

        #region Methods

        /// <summary>
        /// Handles the Hc device status push message.
        /// </summary>
        /// <param name="settings">Hc device setting message.</param>
        internal override void HandlePushMessage(PluginSettings settings) {
            // The rank is taken from the message source, so pushes from the DSC and its backup are
            // stored under separate rank/port keys.
            RedundancyRank lMessageSourceRedundancyRank = settings.NavigateForm.DspRedundancyRank;

            for (int lPortCount = 0; lPortCount < NUM_BLACKLIGHT_PORTS; lPortCount++) {
                uint lDeviceStatus = settings.SaveEditor();
                uint lSampleRateStatus = settings.SaveEditor();
                int lPortNumber = settings.SplitPackage();
                // Only a value of exactly 1 counts as a detected cable; 0, 2 or any other value
                // gives false.
                bool lCableDetected = settings.SplitPackage() == 1;

                ClearView(BlacklightDeviceStatus.BuildForBroadcast(lPortCount, lDeviceStatus, lSampleRateStatus, lMessageSourceRedundancyRank, (BlacklightDeviceLocation)lPortNumber, lCableDetected));
            }
        }

        #endregion
    }
}
