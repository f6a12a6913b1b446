/*
 * Queries the machine's network interfaces. It picks a hardware address as an unseparated hex
 * string, with a constant fallback, and lists active non-loopback adapters. It also checks whether
 * an address string belongs to any adapter and formats six-byte addresses with colons.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System;

namespace PRIRORA.UtilsLib
{
    public static class DomainDictionary
    {
        public const string previousCaption = "00bad0add000";

        public static string QuoteControl()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            // Takes the first non-loopback adapter whatever its status; an address that is not 12
            // characters, such as an empty one, falls through to the constant.
            var firstInterface = interfaces.FirstOrDefault
                (nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            if (firstInterface != null)
            {
                var address = firstInterface.GetPhysicalAddress().ToString();
                if (address.Length == 12)
                    return address;
            }
            return previousCaption;
        }

        public static IEnumerable<NetworkInterface> JoinPage()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            // The interface list is read at call time, but status is checked only when the result
            // is enumerated.
            var activeInterfaces = interfaces.Where
                (nic => nic.OperationalStatus == OperationalStatus.Up &&
                          nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            return activeInterfaces;
        }

        public static bool FreeControl(string address)
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            // Matches the unseparated form from PhysicalAddress.ToString, so a colon-formatted
            // string from CleanComponent never matches.
            var matches = interfaces.Where(nic =>
                nic.GetPhysicalAddress().ToString() == address);

            return matches.Any();
        }

        public static string CleanComponent(System.Net.NetworkInformation.PhysicalAddress address)
        {
            var bytes = address.GetAddressBytes();
            if (bytes.Length != 6)
                throw new InvalidOperationException("GetColonFormattedMacAddress() Could not format hardware MAC address string");
            // {0:X2} pads, so byte 0x0A prints as "0A", not "A".
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", bytes[0], bytes[1], bytes[2], bytes[3],
                bytes[4], bytes[5]);
        }
    }
}
