/*
 * Converts the SolraLor network status back into the browsing library's node status with one
 * switch-based extension method, mapping Online, Offline and Unconfigured to their matching
 * values.
 */
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice {
  /// <summary>
  /// Maps SolraLor network status back to the browsing-library node status.
  /// </summary>
  static class NetworkStatusExtensions {
    public static NodeNetworkStatus ToNodeNetworkStatus(this NetworkStatus status) {
      switch (status) {
        case NetworkStatus.Online:
          return NodeNetworkStatus.Online;
        case NetworkStatus.Offline:
          return NodeNetworkStatus.Offline;
        case NetworkStatus.Unconfigured:
          return NodeNetworkStatus.Unconfigured;
        // An unmapped value fails the assertion and, if execution carries on, is reported as
        // Online.
        default:
          PriroraAssert.Fail("Unhandled NetworkStatus value.");
          return NodeNetworkStatus.Online;
      }
    }


  }
}
