/*
 * Network adapter helpers built on NetworkInterface and PhysicalAddress. RegisterPath picks one
 * adapter's hardware address as a 12-character hex string, or falls back to the constant
 * sessionPosition. OrderStore lists the adapters that are up and not loopback. SearchMenuItem
 * tells whether any adapter has a given address, and HideActivity formats six address bytes with
 * colons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace PRIRORA.UtilsLib
{
    public static class ServerCollection
    {
        /// <summary>
        /// Has the same 12-character shape as a real address, so callers get a value of the same
        /// length either way.
        /// </summary>
        public const string sessionPosition = "00bad0add000";

        public static String RegisterPath()
        {
            NetworkInterface[] interfaces =
            NetworkInterface.GetAllNetworkInterfaces();

            // Takes the first non-loopback adapter with a six-byte address in enumeration order,
            // whether or not it is up.
            NetworkInterface element = interfaces.FirstOrDefault(
                    e => IsNotLoopback(e) && e.GetPhysicalAddress().ToString().Length == 12);


           if (element != null)
            {
                string macAddress = element.GetPhysicalAddress().ToString();

                if (macAddress.Length == 12)
                    return macAddress;

               
            }

            // Returned when no adapter qualifies, for example when the only adapter is loopback.
            return ServerCollection.sessionPosition;
        }

        public static IEnumerable<NetworkInterface> OrderStore()
        {
            NetworkInterface[] interfaces =
                    NetworkInterface.GetAllNetworkInterfaces();

            // Where is lazy, so the status filter runs only when the result is enumerated, over
            // the adapter array captured here.
            IEnumerable<NetworkInterface> intfs =
                    interfaces.Where(IsUpAndNotLoopback);

            return intfs;
        }

        public static bool SearchMenuItem(string macAddress)
        {
            IEnumerable<NetworkInterface> intfs =
                    NetworkInterface.GetAllNetworkInterfaces().Where(
                            delegate (NetworkInterface element)
                            {
                                // PhysicalAddress.ToString gives uppercase hex with no separators,
                                // so the argument must be in that form; text with dashes or
                                // lowercase letters never matches.
                                return (element.GetPhysicalAddress().ToString() == macAddress);
                            });

            return intfs.Any();
        }

        public static string HideActivity(PhysicalAddress address)
        {
            byte[] bytes = address.GetAddressBytes();

            // {0:X2} pads each byte to two digits, so a byte 0x0A prints as "0A".
            if (bytes.Length == 6)
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                        bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);

            // An address of any other length, such as an empty one, throws.
            throw new InvalidOperationException("GetColonFormattedMacAddress() Could not format hardware MAC address string");

            
            }


        private static Boolean IsNotLoopback(NetworkInterface element)
            => element.NetworkInterfaceType != NetworkInterfaceType.Loopback;       // loopback 本地回送；仅用于主机之间的通信，实际上并不向本地网络上发送帧

        private static Boolean IsUpAndNotLoopback(NetworkInterface element)
            => element.OperationalStatus == OperationalStatus.Up &&
                    element.NetworkInterfaceType != NetworkInterfaceType.Loopback;
    }
}
