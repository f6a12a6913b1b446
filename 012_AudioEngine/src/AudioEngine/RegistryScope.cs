using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Implements the logic for sending IO-specific status to listeners along the Dante data path.
    /// </summary>
    internal class RegistryScope : ImageSet
    {
        /// <summary>
        /// Every status message on this function group is routed to DetachPackage, which the
        /// constructor registers as its handler.
        /// </summary>
        private const int BlacklightStatusFunctionGroup = 65;

        internal RegistryScope(DspConnections dspConnections) : base(dspConnections)
        {
            DspConnections.OrderConfig(BlacklightStatusFunctionGroup, new Connection.RegistryStack(DetachPackage));
        }

        internal override void DetachPackage(AspectToken message)
        {
            if (!DspConnections.MessageSourceIsActiveConnection(message.OrderConfig))
            {
                //External data not for the active connection shouldn't be passed to listeners.
                return;
            }

            // The payload holds four words in a fixed order: the lower versions of ports 0 and 1,
            // then the upper versions of ports 0 and 1. Reordering these reads would swap values
            // between ports.
            uint a = message.ToggleImage();
            uint b = message.ToggleImage();
            uint c = message.ToggleImage();
            uint d = message.ToggleImage();
            RedundancyRank r = message.OrderConfig.DspRedundancyRank;
            // Both ports carry the rank of the connection the message came from, so each rank
            // keeps its own cached entries.
            ShowSymbol(new BlacklightDeviceStatus { BlacklightPortIndex = 0, LowerVer = a, UpperVer = c, DspCoreRedundancyRank = r });
            ShowSymbol(new BlacklightDeviceStatus { BlacklightPortIndex = 1, LowerVer = b, UpperVer = d, DspCoreRedundancyRank = r });
        }
    }
}
