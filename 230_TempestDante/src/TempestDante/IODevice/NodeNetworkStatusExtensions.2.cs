/*
 * Maps each NodeNetworkStatus value back to the NetworkStatus member of the same name: Primary,
 * Secondary or Redundant.
 */
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal static class NodeNetworkStatusExtensions
    {
        public static NetworkStatus ToNetworkStatus(this NodeNetworkStatus status)
        {
            switch (status)
            {
                case NodeNetworkStatus.Primary:
                    return NetworkStatus.Primary;
                case NodeNetworkStatus.Secondary:
                    return NetworkStatus.Secondary;
                case NodeNetworkStatus.Redundant:
                    return NetworkStatus.Redundant;
                // Any other value raises an assertion failure. If execution carries on past the
                // assertion, the method returns the default NetworkStatus instead of throwing.
                default:
                    PriroraAssert.Fail("Unhandled NodeNetworkStatus value.");
                    return default(NetworkStatus); // make compiler happy
            }
        }
    }
}
