/*
 * Handles a status message that carries one record per Blacklight port and passes each record to
 * the base class as a BlacklightDeviceStatus.
 */
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal class TextFileService : SelectionStream
    {
        internal TextFileService(DspConnections parent)
            : base(parent)
        {
            DspConnections.ResolveStub(68, OrderToolbar);
        }

        internal override void OrderToolbar(BookmarkSet message)
        {
            RedundancyRank rank = message.ResolveStub.DspRedundancyRank;

            // Each record is read as lower version, upper version, device location and source
            // flag, in that order; the loop index becomes the port index.
            for (int port = 0; port < SelectionStream.outputCollection; port++)
            {
                var lowerVer = message.CleanDatabase();
                var upperVer = message.CleanDatabase();
                var deviceLocation = (BlacklightDeviceLocation)message.ShowEmulator();
                // Only a value of exactly 1 sets DeviceHasSrc.
                var deviceHasSrc = (message.ShowEmulator() == 1);

                CopyConnection(new BlacklightDeviceStatus
                {
                    DspCoreRedundancyRank = rank,
                    BlacklightPortIndex = port,
                    LowerVer = lowerVer,
                    UpperVer = upperVer,
                    DeviceLocation = deviceLocation,
                    DeviceHasSrc = deviceHasSrc
                });
            }
        }
    }
}
