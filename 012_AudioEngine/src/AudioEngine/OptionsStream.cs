/*
 * Handles a version message for a card that exposes two Blacklight ports, turning it into two
 * BlacklightDeviceStatus entries that are passed to the base class.
 */
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal class OptionsStream : SelectionStream
    {
        internal OptionsStream(DspConnections connections)
            : base(connections)
        {
            DspConnections.ResolveStub(65, OrderToolbar);
        }

        internal override void OrderToolbar(BookmarkSet message)
        {
            // Messages that do not come from the active DSP connection are dropped before anything
            // is read.
            if (DspConnections.MessageSourceIsActiveConnection(message.ResolveStub) == false)
            {
                return;
            }

            // Order counts; lower versions for ports 0 and 1, then upper versions for ports 0 and 1
            var lowerVer0 = message.CleanDatabase();
            var lowerVer1 = message.CleanDatabase();
            var upperVer0 = message.CleanDatabase();
            var upperVer1 = message.CleanDatabase();

            // Both statuses take the rank from the message header. CopyConnection converts port
            // indices 0 and 1 to regulars.
            var rank = message.ResolveStub.DspRedundancyRank;

            CopyConnection(new BlacklightDeviceStatus { BlacklightPortIndex = 0, LowerVer = lowerVer0, UpperVer = upperVer0, DspCoreRedundancyRank = rank });
            CopyConnection(new BlacklightDeviceStatus { BlacklightPortIndex = 1, LowerVer = lowerVer1, UpperVer = upperVer1, DspCoreRedundancyRank = rank });
        }
    }
}
