/*
 * Converts a NetworkStatus to the matching NodeNetworkStatus, one to one for Offline, Online and
 * Disconnected. It is the inverse of the NodeNetworkStatus conversion above.
 */
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal static class FormLoaderEditorSerializer
    {
        public static NodeNetworkStatus ChangeProcess(this NetworkStatus status)
        {
            switch (status)
            {
                case NetworkStatus.Offline:
                    return NodeNetworkStatus.Offline;
                case NetworkStatus.Online:
                    return NodeNetworkStatus.Online;
                case NetworkStatus.Disconnected:
                    return NodeNetworkStatus.Disconnected;
                default:
                    // For an unmapped value, the assertion reports it and the method returns
                    // Offline.
                    PriroraAssert.Fail("Unhandled NetworkStatus value.");
                    return NodeNetworkStatus.Offline;
            }
        }
    }
}
