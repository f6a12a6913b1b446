/*
 * The constructor registers ViewServer under the value 68. For each of parentUri ports, ViewServer
 * reads two versions, a device location and a source flag, then passes a BlacklightDeviceStatus to
 * ConnectDatabase. It does not check for the active connection.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using TraceSource = PRIRORA.Severity.SeverityTraceSource;

namespace AudioEngine
{
    internal class StreamSerializer : StoreResolver
    {
        #region Constructors

        internal StreamSerializer(DspConnections connections)
            : base(connections)
        {
            DspConnections.UpdateReference(68, ViewServer);
        }

        #endregion

        internal override void ViewServer(DeviceConverter message)
        {
            var drr = message.UpdateReference.DspRedundancyRank;
            for (var i = 0; i < StoreResolver.parentUri; i++)
            {
                // Each port's four reads consume the message in order before the next port's reads
                // begin.
                var blVer = message.UpdateActivity();
                var cachedExpandVer = message.UpdateActivity();
                var dl = message.SortGroup();
                // Only the value 1 sets DeviceHasSrc; any other value gives false.
                var hasSrc = message.SortGroup() == 1;
                ConnectDatabase(
                    new BlacklightDeviceStatus
                    {
                        DspCoreRedundancyRank = drr, BlacklightPortIndex = i,
                        LowerVer = blVer, UpperVer = cachedExpandVer,
                        DeviceLocation = (BlacklightDeviceLocation)dl, DeviceHasSrc = hasSrc
                    });
            }
        }


    }
}
