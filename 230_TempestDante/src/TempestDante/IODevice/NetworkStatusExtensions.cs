/*
 * Converts the browsing layer's NetworkStatus into the NodeNetworkStatus used by SolraLor. It is
 * the counterpart of ToNetworkStatus, so Discovered and Associated survive a round trip unchanged.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// NetworkStatus mapping.
    /// </summary>
    internal static class NetworkStatusExtensions
    {
        /// <summary>
        /// Convert NetworkStatus to NodeNetworkStatus.
        /// </summary>
        /// <param name="networkStatus">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static NodeNetworkStatus ToNodeNetworkStatus(this NetworkStatus networkStatus)
        {
            switch (networkStatus)
            {
                // An Unknown status is reported as Deleted, so such a node is treated as gone.
                case NetworkStatus.Unknown:
                {
                    return NodeNetworkStatus.Deleted;
                }

                case NetworkStatus.Discovered:
                {
                    return NodeNetworkStatus.Discovered;
                }

                case NetworkStatus.Associated:
                {
                    return NodeNetworkStatus.Associated;
                }

                // Any other value fails the assertion and still falls back to Deleted.
                default:
                {
                    PriroraAssert.Fail("Unhandled NetworkStatus value.");
                    return NodeNetworkStatus.Deleted;
                }
            }
        }
    }
}
