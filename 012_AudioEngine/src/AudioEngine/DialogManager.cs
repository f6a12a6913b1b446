using PRIRORA.Blacklight;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    /// <summary>
    ///  An instance of this class listens for message code 68 messages which
    ///  carry, for each Blacklight card, two version words, the device location
    ///  and whether the device has an SRC.
    /// </summary>
    internal class DialogManager : BlacklightStatusPushHandler
    {
        internal DialogManager(DspConnections dspConnections)
            : base(dspConnections)
        {
            // Message 68 carries, per card, two version words, the device location and an SRC
            // flag, read in that order.
            DspConnections.AddMessageCallback(68, this.HandleHCDeviceStatusMessage);
        }

        internal override void HandleHCDeviceStatusMessage(RxMessage message)
        {
            RedundancyRank rank = message.ConnectionInfo.DspRedundancyRank;

            // The payload holds exactly NumberOfBlacklightCards entries of four words; a different
            // card count would misalign every read.
            for (int card = 0; card < NumberOfBlacklightCards; ++card)
            {
                uint messageCode0 = message.GetUInt();
                uint messageCode1 = message.GetUInt();
                int blacklightDeviceLocation = message.GetInt();
                // Only the value 1 counts as having an SRC; any other value means none.
                bool hasSrc = message.GetInt() == 1;

                QueueMessage(
                    new BlacklightDeviceStatus
                    {
                        DspCoreRedundancyRank = rank,
                        BlacklightPortIndex = card,
                        LowerVer = messageCode0,
                        UpperVer = messageCode1,
                        DeviceLocation = (BlacklightDeviceLocation)blacklightDeviceLocation,
                        DeviceHasSrc = hasSrc
                    });
            }
        }
    }
}
