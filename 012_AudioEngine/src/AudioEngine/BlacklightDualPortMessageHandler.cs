using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.Redundancy;
using System.Collections.Generic;

namespace AudioEngine
{
    /// <summary>
    ///     Handles the availability of Blacklight Dual Port IO devices.
    /// </summary>
    internal class BlacklightDualPortMessageHandler : BlacklightStatusPushHandler
    {
        /// <summary>
        ///     Contains the list of blacklight device types that have dual port capabilities.
        /// </summary>
        private static readonly HashSet<HcDeviceType> DualPortDeviceTypes = new HashSet<HcDeviceType>
        {
            HcDeviceType.Madison,
            HcDeviceType.Lakeview,
            HcDeviceType.Boulder,
            HcDeviceType.HopalongCassidy,
            HcDeviceType.Lexington
        };

        /// <summary>
        ///     Initializes a new instance of the <see cref="BlacklightDualPortMessageHandler" /> class.
        /// </summary>
        /// <param name="dspConnections">The <see cref="DspConnections" /> session.</param>
        internal BlacklightDualPortMessageHandler(DspConnections dspConnections)
            : base(dspConnections, DualPortDeviceTypes)
        {
            // Registers OnBlacklightStatusMessage for incoming message 65. It is called from the
            // base class constructor chain, so the base fields already exist.
            DspConnections.DisconnectContext(65, new PRIRORA.AudioEngineLib.Connection.QueueToken(OnBlacklightStatusMessage));
        }

        /// <summary>
        ///     Records the status of both Blacklight ports from a message sent by the active DSP connection.
        /// </summary>
        /// <param name="message">The received message.</param>
        internal override void OnBlacklightStatusMessage(ActivityInvoker message)
        {
            // Messages from a standby connection are dropped so that only the active core's view
            // is recorded.
            if (!DspConnections.MessageSourceIsActiveConnection(message.CloneForm))
            {
                return;
            }
            // The four values must be read in this order: both lower versions, then both upper
            // versions, port 0 before port 1 in each pair.
            uint port0LowerVer = message.CleanDisk();
            uint port1LowerVer = message.CleanDisk();
            uint port0UpperVer = message.CleanDisk();
            uint port1UpperVer = message.CleanDisk();
            RedundancyRank dspRedundancyRank = message.CloneForm.DspRedundancyRank;
            // Port 0 is announced before port 1. Each call stores its record and may raise an
            // event on its own.
            UpdateDeviceStatus(new BlacklightDeviceStatus
            {
                BlacklightPortIndex = 0,
                LowerVer = port0LowerVer,
                UpperVer = port0UpperVer,
                DspCoreRedundancyRank = dspRedundancyRank
            });
            UpdateDeviceStatus(new BlacklightDeviceStatus
            {
                BlacklightPortIndex = 1,
                LowerVer = port1LowerVer,
                UpperVer = port1UpperVer,
                DspCoreRedundancyRank = dspRedundancyRank
            });
        }
    }
}
