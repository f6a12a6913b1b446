namespace PRIRORA.UtilsLib {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Reads the hardware address of network interfaces and formats it, falling back to a fixed
    /// value when no usable address is found.
    /// </summary>
    public static class MacAddressHelper {

        /// <summary>
        /// Returned when no non-loopback interface has an address twelve hex digits long.
        /// </summary>
        public const string DefaultMacAddress = "00bad0add000";

        /// <summary>
        /// Delegates are created lazily on first call and cached for reuse across calls.
        /// </summary>
        private static System.Func<System.Net.NetworkInformation.NetworkInterface, bool> nonLoopbackFilter;

        private static System.Func<System.Net.NetworkInformation.NetworkInterface, bool> connectedFilter;

        // Возвращает Mac-адрес устройства
        public static string GetMacAddress() {
            // Takes the first non-loopback interface with a six-byte address in enumeration order,
            // whether or not it is up; a disconnected adapter can win over a connected one.
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (nonLoopbackFilter == null) {
                nonLoopbackFilter = IsNotLoopback;

            }

            NetworkInterface nic = networkInterfaces.FirstOrDefault(
                    n => nonLoopbackFilter(n) && n.GetPhysicalAddress().ToString().Length == 12);
            if (nic != null) {
                string MAC = nic.GetPhysicalAddress().ToString();
                // PhysicalAddress.ToString gives two hex digits per byte with no separators, so
                // twelve characters means a six-byte address; anything else falls through to the
                // default.
                if (MAC.Length == 12) return MAC;
            }
            return DefaultMacAddress;
        }

        /// <summary>
        /// Returns a lazy sequence over a snapshot of the interfaces taken now; the status check
        /// runs when the caller enumerates.
        /// </summary>
        public static IEnumerable<NetworkInterface> GetConnectedInterfaces() {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (connectedFilter == null) {
                connectedFilter = IsConnected;
            }

            IEnumerable<NetworkInterface> onlyConnectedNetworks = networkInterfaces.Where(connectedFilter);
            return onlyConnectedNetworks;
        }

        /// <summary>
        /// Compares against the unseparated hex form, so the argument must be uppercase with no
        /// colons, as GetMacAddress returns; status and interface type are not checked.
        /// </summary>
        public static bool IsMacAddressPresent(string macAddress) {
            var onlyConnectedNetworks =
                    from n in NetworkInterface.GetAllNetworkInterfaces ()
                    where n.GetPhysicalAddress ().ToString() == macAddress
                    select n;
            return onlyConnectedNetworks.Any ();
        }
        /// <summary>
        /// Hex bytes are zero-padded, so 0x0A prints as "0A", not "A". Addresses that are not
        /// six bytes throw.
        /// </summary>
        public static string GetColonFormattedMacAddress(System.Net.NetworkInformation.PhysicalAddress address) {
            byte[] macBytes = address.GetAddressBytes();
            if (macBytes.Length == 6) {
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                    macBytes[0],
                    macBytes[1],
                    macBytes[2],
                    macBytes[3],
                    macBytes[4],
                    macBytes[5]);
            }
            throw new InvalidOperationException("GetColonFormattedMacAddress() Could not format hardware MAC address string");
        }

        private static bool IsNotLoopback(NetworkInterface networkInterface) {
            return networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback;
        }

        private static bool IsConnected(NetworkInterface networkInterface) {
            return networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback;
        }
    }

}
