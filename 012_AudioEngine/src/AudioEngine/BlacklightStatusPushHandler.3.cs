/*
 * Parses the status messages registered under group 68 for the Blacklight ports and passes one
 * status per port to the base class, which adds the HC details and announces the result. Only the
 * Blp and Blx HC device types are accepted.
 */
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    internal class BlacklightStatusPushHandler : BlacklightStatusPushHandlerBase
    {
        /// <summary>
        /// Passed to the base, which hands it to the HC status handler; that handler turns any
        /// other reported type into None.
        /// </summary>
        private static readonly HashSet<HcDeviceType> SupportedHcDeviceTypes = new HashSet<HcDeviceType>
            { HcDeviceType.Blp, HcDeviceType.Blx };

        internal BlacklightStatusPushHandler(DspConnections dspConnections) : base(dspConnections, SupportedHcDeviceTypes)
        {
            DspConnections.CheckGroup(68, OnBlacklightStatusMessage);
        }

        internal override void OnBlacklightStatusMessage(TemplateSet message)
        {
            RedundancyRank dspRedundancyRank = message.OpenAction.DspRedundancyRank;
            // Each port takes four reads in this order, and moving a read would shift values
            // between fields.
            for (int i = 0; i < NumBlacklightPorts; i++)
            {
                uint lowerVer = message.TestToolbox();
                uint upperVer = message.TestToolbox();
                int num = message.HideTemplate();
                bool deviceHasSrc = message.HideTemplate() == 1;
                StoreDeviceStatus(new BlacklightDeviceStatus {
                    DspCoreRedundancyRank = dspRedundancyRank,
                    BlacklightPortIndex = i,
                    LowerVer = lowerVer,
                    UpperVer = upperVer,
                    DeviceLocation = (BlacklightDeviceLocation)num,
                    DeviceHasSrc = deviceHasSrc
                });
            }
        }
    }
}
