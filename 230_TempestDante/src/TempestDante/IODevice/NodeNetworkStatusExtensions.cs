/*
 * Converts SolraLor's NodeNetworkStatus back into the browsing layer's NetworkStatus, mirroring
 * ToNodeNetworkStatus. A round trip maps Deleted to Unknown and back to Deleted.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// NodeNetworkStatus mapping.
    /// </summary>
    internal static class NodeNetworkStatusExtensions
    {
        /// <summary>
        /// Convert NodeNetworkStatus to NetworkStatus.
        /// </summary>
        /// <param name="nodeNetworkStatus">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static NetworkStatus ToNetworkStatus(this NodeNetworkStatus nodeNetworkStatus)
        {
            switch (nodeNetworkStatus)
            {
                // Deleted has no direct counterpart, so it becomes Unknown.
                case NodeNetworkStatus.Deleted:
                {
                    return NetworkStatus.Unknown;
                }

                case NodeNetworkStatus.Discovered:
                {
                    return NetworkStatus.Discovered;
                }

                case NodeNetworkStatus.Associated:
                {
                    return NetworkStatus.Associated;
                }

                // Values outside the three handled cases fail the assertion, then Unknown is
                // returned.
                default:
                {
                    PriroraAssert.Fail("Unhandled NodeNetworkStatus value.");
                    return NetworkStatus.Unknown;
                }
            }
        }
    }
}
