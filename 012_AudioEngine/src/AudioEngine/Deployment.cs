/*
 * The constructor registers ViewServer with DspConnections under the value 65. ViewServer reads
 * four version values from each message, builds a BlacklightDeviceStatus for port 0 and one for
 * port 1, and passes each to the inherited ConnectDatabase, which caches and announces it.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using TraceSource = PRIRORA.Severity.SeverityTraceSource;

namespace AudioEngine
{
    internal class Deployment : StoreResolver
    {
        #region Constructors

        internal Deployment(DspConnections connections)
            : base(connections)
        {
            DspConnections.UpdateReference(65, ViewServer);
        }

        #endregion

        internal override void ViewServer(DeviceConverter message)
        {
            // Messages that do not come from the active connection are dropped before any value is
            // read.
            if (!DspConnections.MessageSourceIsActiveConnection(message.UpdateReference))
                return;
            // The reads consume the message in order, with both lower versions before both upper
            // versions, so reordering these lines would mix up the two ports' values.
            var lv0 = message.UpdateActivity();
            var lv1 = message.UpdateActivity();
            var uv0 = message.UpdateActivity();
            var uv1 = message.UpdateActivity();
            var core_drr = message.UpdateReference.DspRedundancyRank;
            ConnectDatabase(new BlacklightDeviceStatus
            {
                BlacklightPortIndex = 0,
                LowerVer = lv0,
                UpperVer = uv0,
                DspCoreRedundancyRank = core_drr
            });
            ConnectDatabase(new BlacklightDeviceStatus
            {
                BlacklightPortIndex = 1,
                LowerVer = lv1,
                UpperVer = uv1,
                DspCoreRedundancyRank = core_drr
            });
        }
    }
}
