/*
 * Network-interface helpers: DeployIcon returns the first non-loopback adapter's MAC as 12 hex
 * characters or a fixed fallback, PrintStub lists adapters that are up and not loopback,
 * DisconnectAspect tests whether any adapter has a given MAC, and QuoteReference formats a 6-byte
 * address with colons. Each call queries the interfaces anew.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;

    public static class NodeScopeServerLayout
    {
        /// <summary>
        /// Returned by DeployIcon when no adapter yields a 12-character address.
        /// </summary>
        public const string nextPropStore = "00bad0add000";

        public static string DeployIcon()
        {
            var allInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface networkAdapter;

            // The first non-loopback adapter in the order the system reports, whatever its
            // operational status.
            networkAdapter = allInterfaces.FirstOrDefault(IsNotLoopback);
            if (networkAdapter != null)
            {
                var macAddress = networkAdapter.GetPhysicalAddress().ToString();
                // PhysicalAddress.ToString gives hex digits without separators, so a 6-byte
                // address gives 12 characters; empty or other-length addresses fall back.
                if (macAddress.Length == 12)
                {
                    return macAddress;
                }
            }

            return nextPropStore;
        }

        public static IEnumerable<NetworkInterface> PrintStub()
        {
            var allInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            var query = from networkCard in allInterfaces
                        where networkCard.OperationalStatus == OperationalStatus.Up
                              && networkCard.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        select networkCard;

            // The query is deferred: the array is fetched now, but status is checked when the
            // caller enumerates.
            return query;
        }

        public static bool DisconnectAspect(string macAddress)
        {
            var allInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            // Exact string match, so macAddress must be in the separator-free form DeployIcon
            // returns, not the colon form from QuoteReference.
            var query = from NetworkInterface networkCard in allInterfaces
                        where networkCard.GetPhysicalAddress().ToString() == macAddress
                        select networkCard;

            return query.Any();
        }

        public static string QuoteReference(PhysicalAddress address)
        {
            var bytes = address.GetAddressBytes();

            if (bytes.Length == 6)
            {
                // {0:X2} pads with zeros, so the byte 0x0A prints as "0A", not "A".
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", bytes[0], bytes[1], bytes[2], bytes[3],
                    bytes[4], bytes[5]);
            }

            // Any address not exactly 6 bytes long, such as an empty one, ends here.
            throw new InvalidOperationException(
                "GetColonFormattedMacAddress() Could not format hardware MAC address string");
        }

        private static bool IsNotLoopback(NetworkInterface networkCard)
        {
            return networkCard.NetworkInterfaceType != NetworkInterfaceType.Loopback;
        }
    }
}
