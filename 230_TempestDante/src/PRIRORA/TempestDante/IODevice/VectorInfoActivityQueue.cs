namespace PRIRORA.TempestDante.IODevice
{
    static class VectorInfoActivityQueue
    {
        /// <summary>
        /// Maps a browsing status onto the SolraLor status one to one; an unknown value fails an
        /// assert and then falls back to Offline rather than throwing.
        /// </summary>
        public static SolraLor.NetworkStatus PublishDeployment(this DanteDotNet.Browsing.NodeNetworkStatus status)
        {
            switch (status)
            {
                case DanteDotNet.Browsing.NodeNetworkStatus.Offline:
                    return SolraLor.NetworkStatus.Offline;
                case DanteDotNet.Browsing.NodeNetworkStatus.Online:
                    return SolraLor.NetworkStatus.Online;
                case DanteDotNet.Browsing.NodeNetworkStatus.Beyond:
                    return SolraLor.NetworkStatus.Beyond;
                default:
                    UtilsLib.PriroraAssert.Fail("Unhandled NodeNetworkStatus value.");
                    return SolraLor.NetworkStatus.Offline;
            }
        }
    }
}
