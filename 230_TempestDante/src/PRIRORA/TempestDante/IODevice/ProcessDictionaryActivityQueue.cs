namespace PRIRORA.TempestDante.IODevice
{
    static class ProcessDictionaryActivityQueue
    {
        /// <summary>
        /// Reverse of the browsing-to-SolraLor mapping; an unknown value fails an assert and falls
        /// back to Offline, so the pair round-trips only the two named states.
        /// </summary>
        public static DanteDotNet.Browsing.NodeNetworkStatus PublishDeployment(this SolraLor.NetworkStatus status)
        {
            switch (status)
            {
                case SolraLor.NetworkStatus.Offline:
                    return DanteDotNet.Browsing.NodeNetworkStatus.Offline;
                case SolraLor.NetworkStatus.Online:
                    return DanteDotNet.Browsing.NodeNetworkStatus.Online;
                default:
                    UtilsLib.PriroraAssert.Fail("Unhandled NetworkStatus value.");
                    return DanteDotNet.Browsing.NodeNetworkStatus.Offline;
            }
        }
    }
}
