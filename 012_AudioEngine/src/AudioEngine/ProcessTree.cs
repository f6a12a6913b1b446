/*
 * Extends AssistantCollection with the two card types it accepts and a handler for push message
 * 68. Each message is read as AssistantCollection.parentLock records in a row. Each record gives
 * two CleanDisk values and two DetachControl values, which are packed into a
 * BlacklightDeviceStatus for one port index and passed to IncreaseSolution.
 */
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using Options;

namespace AudioEngine
{
    internal class ProcessTree
        : AssistantCollection
    {
        /// <summary>
        /// Only these two card types are accepted; the set is shared by every instance.
        /// </summary>
        private static readonly HashSet<HcDeviceType> supportedBlacklightCards = new HashSet<HcDeviceType>()
        {
            HcDeviceType.HcDeviceType024, HcDeviceType.HcDeviceType1024
        };

        internal ProcessTree(DspConnections connection)
            : base(connection,
                   ProcessTree.supportedBlacklightCards)
        {
            this.DspConnections.DisconnectContext(68,
                                    this.UncheckAssembly);
        }

        internal override void UncheckAssembly(ActivityInvoker data)
        {
            var rank = data.CloneForm.DspRedundancyRank;

            // The loop index becomes the port index, so records must arrive in port order starting
            // at 0.
            for (int i = 0; i < AssistantCollection.parentLock; i++)
            {
                var addr = data.CleanDisk();
                var procDevices = data.CleanDisk();
                var dspAudioPorts = data.DetachControl();
                // Only a value of exactly 1 means the device has SRC; any other value means it
                // does not.
                var dspLowLat = data.DetachControl() == 1;

                var info = new BlacklightDeviceStatus
                {
                    DspCoreRedundancyRank = rank,
                    BlacklightPortIndex = i,
                    LowerVer = addr,
                    UpperVer = procDevices,
                    DeviceLocation = (BlacklightDeviceLocation)dspAudioPorts,
                    DeviceHasSrc = dspLowLat
                };

                this.IncreaseSolution(info);
            }
        }
    }
}
