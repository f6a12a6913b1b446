/*
 * Takes Blacklight status messages from the DSP and turns each one into two BlacklightDeviceInfo
 * records, for ports 0 and 1, which the base class stores and announces through UpdateDevice.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.AudioEngineLib.Connection.Conduits;
using PRIRORA.Severity;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    internal class BlacklightStatusMessageHandler : BlacklightStatusPushHandler
    {
        internal BlacklightStatusMessageHandler(DspConnections dspConnections)
            : base(dspConnections)
        {
            // HandleStatusMessage is registered here, so the handler is in place as soon as
            // construction finishes.
            DspConnections.CloneAssembly(65, HandleStatusMessage);
        }

        /// <summary>
        /// Called when the DSP updates its BL status.
        /// </summary>
        /// <param name="msg">The message received</param>
        internal override void HandleStatusMessage(TemplateEditor msg)
        {
            // Messages from any connection other than the active one are dropped before any field
            // is read.
            if (!DspConnections.MessageSourceIsActiveConnection(msg.CloneAssembly))
            {
                return;
            }
            // The four values arrive grouped by half rather than by port: port 0 lower, port 1
            // lower, port 0 upper, port 1 upper.
            uint lowerBits0 = msg.ListDisk();
            uint lowerBits1 = msg.ListDisk();
            uint upperBits0 = msg.ListDisk();
            uint upperBits1 = msg.ListDisk();
            RedundancyRank rank = msg.CloneAssembly.DspRedundancyRank;

            // Both ports share the sending connection's rank.
            UpdateDevice(new BlacklightDeviceInfo { BlacklightPortIndex = 0, LowerVer = lowerBits0, UpperVer = upperBits0, DspCoreRedundancyRank = rank });
            UpdateDevice(new BlacklightDeviceInfo { BlacklightPortIndex = 1, LowerVer = lowerBits1, UpperVer = upperBits1, DspCoreRedundancyRank = rank });
        }
    }
}
