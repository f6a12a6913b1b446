/*
 * Parses a per-port status message for Blacklight cards and hands each port's
 * BlacklightDeviceStatus to the base class, which stores and announces it. The base constructor
 * runs first, so DspConnections is already set when DeployCommand is passed to ShowBitmap.
 */
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    internal class BroadcastBlacklightStatusPushHandler : BlacklightHardwareStatusPushHandler
    {
        private static readonly HashSet<HcDeviceType> enabledHcDeviceTypes = new HashSet<HcDeviceType>
        {
            HcDeviceType.ZenleLinBridge,
            HcDeviceType.ZenleLinBridgeSrc,
        };

        internal BroadcastBlacklightStatusPushHandler(DspConnections dspConnections) : base(dspConnections, enabledHcDeviceTypes)
        {
            DspConnections.ShowBitmap(68, DeployCommand);
        }

        internal override void DeployCommand(ConnectionConverter receivedMessage)
        {
            RedundancyRank redundancyRank = receivedMessage.CloseBookmark.DspRedundancyRank;
            // One pass per port, nameToken times. Successive reads return successive fields, so
            // these four reads must stay in this order.
            for (int portNum = 0; portNum < nameToken; portNum++)
            {
                uint hcHardwareVersion = receivedMessage.SaveStub();
                uint sourcesActive = receivedMessage.SaveStub();

                var deviceType = receivedMessage.BatchBuildGroup();
                // Only 1 counts as left in mix; any other value gives false.
                bool isLeftInMix = receivedMessage.BatchBuildGroup() == 1;
                ReplacePage(BlacklightDeviceStatus.BuildForBroadcast(portNum, hcHardwareVersion, sourcesActive, redundancyRank, (BlacklightDeviceLocation)deviceType, isLeftInMix));
            }
        }
    }
}
