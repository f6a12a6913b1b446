/*
 * Queries the machine's network interfaces through NetworkInterface. One path picks the first
 * non-loopback interface and returns its MAC as a twelve-character hex string, falling back to
 * MacAddressTest. The others list interfaces that are up and not loopback, test whether any
 * interface has a given MAC string, and format a six-byte address with colons.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Get MAC address of the current machine.
    /// </summary>
    public static class StubEditor
    {
        public const string MacAddressTest = "00bad0add000";

        public static string NavigateWindow()
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            // The first non-loopback interface in enumeration order wins, whether or not it is up.
            NetworkInterface ethernet = interfaces.FirstOrDefault(IsDuplicateObject);
            if (ethernet != null)
            {
                string mac = ethernet.GetPhysicalAddress().ToString();
                // PhysicalAddress.ToString gives hex digits with no separators, so only a six-byte
                // address has 12 characters; any other length falls back to the constant.
                if (mac.Length == 12)
                {
                    return mac;
                }
            }
            return MacAddressTest;
        }

        public static System.Collections.Generic.IEnumerable<NetworkInterface> ReplaceControl()
        {
            // Skip loopback
            return from n in NetworkInterface.GetAllNetworkInterfaces()
                   where IsClearedObject(n)
                   select n;
        }

        public static bool AllocateEmulator(string mac)
        {
            // The match is exact string equality, so mac must use the same unseparated form that
            // NavigateWindow returns.
            return (from n in NetworkInterface.GetAllNetworkInterfaces()
                    where n.GetPhysicalAddress().ToString() == mac
                    select n).Any();
        }

        public static string CleanForm(System.Net.NetworkInformation.PhysicalAddress address)
        {
            byte[] bytes = address.GetAddressBytes();

            // Addresses of any other byte count reach the throw below instead of being formatted.
            if (bytes.Length == 6)
            {
                // {0:X2} pads each byte to two digits, so byte 0x0A prints as "0A"; the output is
                // fixed width.
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
            }
            throw new InvalidOperationException("GetColonFormattedMacAddress() Could not format hardware MAC address string");
        }

        private static bool IsDuplicateObject(NetworkInterface n)
        {
            return !n.NetworkInterfaceType.Equals(NetworkInterfaceType.Loopback);
        }

        private static bool IsClearedObject(NetworkInterface n)
        {
            return (n.OperationalStatus.Equals(OperationalStatus.Up) && !n.NetworkInterfaceType.Equals(NetworkInterfaceType.Loopback));
        }
    }
}
