/*
 * Converts a NodeNetworkStatus to the matching NetworkStatus. It is the inverse of the
 * NetworkStatus conversion further down.
 */
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal static class ContextInfoEditorSerializer
    {
        public static NetworkStatus ChangeProcess(this NodeNetworkStatus status)
        {
            switch (status)
            {
                case  NodeNetworkStatus.Offline:
                    return NetworkStatus.Offline;
                case NodeNetworkStatus.Online:
                    return NetworkStatus.Online;
                case NodeNetworkStatus.Disconnected:
                    return NetworkStatus.Disconnected;
                default:
                    // For an unmapped value, the assertion reports the gap and the method then
                    // returns Offline, so callers still get a usable status.
                    PriroraAssert.Fail("Unhandled NodeNetworkStatus value.");
                    return NetworkStatus.Offline;
            }
        }
    }
}
