/*
 * Maps each NetworkStatus value to the NodeNetworkStatus member of the same name: Primary,
 * Secondary or Redundant.
 */
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal static class NetworkStatusExtensions
    {
        public static NodeNetworkStatus ToNodeNetworkStatus(this NetworkStatus status)
        {
            switch (status)
            {
                case NetworkStatus.Primary:
                    return NodeNetworkStatus.Primary;
                case NetworkStatus.Secondary:
                    return NodeNetworkStatus.Secondary;
                case NetworkStatus.Redundant:
                    return NodeNetworkStatus.Redundant;
                // Any other value raises an assertion failure. If execution carries on past the
                // assertion, the method returns the default NodeNetworkStatus instead of throwing.
                default:
                    PriroraAssert.Fail("Unhandled NetworkStatus value.");
                    return default(NodeNetworkStatus); // make compiler happy
            }
        }
    }
}
