/*
 * Handles the DSP push registered under code 68: each message holds one record per Blacklight
 * port, and CheckSelection reads the records in order and hands each port's values to ListPane as
 * a GroupConverter, tagged with the sending connection's redundancy rank.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;

namespace AudioEngine
{
    /// <summary>
    /// Process the push from the DSP regarding status of physical device ports
    /// </summary>
    internal class AspectDictionary : BitmapManager
    {
        internal AspectDictionary(DspConnections dspConnections)
            : base(dspConnections)
        {
            DspConnections.ReduceIcon(68, CheckSelection);
        }

        internal override void CheckSelection(TemplateScope message)
        {
            var dspRedundancyRank = message.ReduceIcon.DspRedundancyRank;
            
            // The record count comes from BitmapManager.activeManager rather than from the
            // message, so the loop index doubles as BlacklightPortIndex.
            for (int idx = 0; idx < BitmapManager.activeManager; idx++)
            {
                // Determine number of port fill values
                uint portId = message.NavigateClient();
                uint invalidPortId = message.NavigateClient();

                int deviceLocation = message.ConnectFunction();
                // Only a value of exactly 1 sets DeviceHasSrc; 0, 2 or any other value gives
                // false.
                bool deviceHasSrc = (message.ConnectFunction() == 1) ? true : false;

                ListPane(new GroupConverter()
                {
                    DspCoreRedundancyRank = dspRedundancyRank,
                    BlacklightPortIndex = idx,
                    LowerVer = portId,
                    UpperVer = invalidPortId,
                    DeviceLocation = (BlacklightDeviceLocation)deviceLocation,
                    DeviceHasSrc = deviceHasSrc,
                });
            }
        }
    }
}
