using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    /// <summary>
    /// An instance of this class listens for message code 65 messages from the
    /// active DSP connection and queues a device status for each of the two ports.
    /// </summary>
    internal class StoreManager : BlacklightStatusPushHandler
    {
        internal StoreManager(DspConnections dspConnections)
            : base(dspConnections)
        {
            DspConnections.AddMessageCallback(65, this.HandleHCDeviceStatusMessage);
        }

        /// <summary>
        /// Handles the arrival of a device status message, which carries four status
        /// words for the two ports.
        /// </summary>
        internal override void HandleHCDeviceStatusMessage(RxMessage message)
        {
            // Messages from the standby connection are ignored, so only the active core updates
            // these ports.
            if (!DspConnections.MessageSourceIsActiveConnection(message.ConnectionInfo))
            {
                return;
            }

            // All four words are read before either port is queued, because the layout groups them
            // by kind, not by port.
            uint rawSampleRateStatus0 = message.GetUInt();
            uint rawSampleRateStatus1 = message.GetUInt();

            uint clockStatus0 = message.GetUInt();
            uint clockStatus1 = message.GetUInt();

            RedundancyRank rank = message.ConnectionInfo.DspRedundancyRank;

            const int portA = 0;
            const int portB = portA + 1;

            // The sample rate and clock words go into the version fields; this message type sets
            // no device location or SRC flag.
            QueueMessage(
                new BlacklightDeviceStatus
                {
                    BlacklightPortIndex = portA,
                    LowerVer = rawSampleRateStatus0,
                    UpperVer = clockStatus0,
                    DspCoreRedundancyRank = rank
                });

            QueueMessage(
                new BlacklightDeviceStatus
                {
                    BlacklightPortIndex = portB,
                    LowerVer = rawSampleRateStatus1,
                    UpperVer = clockStatus1,
                    DspCoreRedundancyRank = rank
                });
        }
    }
}
