/*
 * Converts the browsing library's node network status into the SolraLor network status with one
 * switch-based extension method, reporting an unknown node as offline.
 */
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice {
  /// <summary>
  /// Maps browsing-library node status to the SolraLor network status.
  /// </summary>
  static class NodeNetworkStatusExtensions {
    public static NetworkStatus ToNetworkStatus(this NodeNetworkStatus status) {
      switch (status) {
        case NodeNetworkStatus.Online:
          return NetworkStatus.Online;
        case NodeNetworkStatus.Offline:
          return NetworkStatus.Offline;
        case NodeNetworkStatus.Unknown:
          return NetworkStatus.Offline;
        // An unmapped value fails the assertion and, if execution carries on, is reported as
        // Online.
        default:
          PriroraAssert.Fail("Unhandled NodeNetworkStatus value.");
          return NetworkStatus.Online;
      }
    }
  }
}
