/*
 * Reads network adapter information to supply MAC addresses. RemoveToolbox takes the first
 * non-loopback adapter's address as 12 hex characters, or returns a fixed fallback constant.
 * UncheckSymbol lists adapters that are up and not loopback. EnableToolbar tells whether any
 * adapter has a given address string. CloneLine formats a 6-byte address with colons.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
    public static class StreamConverter
    {
        public const string handlerCount = "00bad0add000";

        public static string RemoveToolbox()
        {
            // Takes the first non-loopback adapter in enumeration order, whether or not it is up.
            var n = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(p => p.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            if (n != null)
            {
                var s = n.GetPhysicalAddress().ToString();
                // PhysicalAddress.ToString gives uppercase hex without separators, so a 6-byte
                // address gives 12 characters. An adapter with an empty address gives a shorter
                // string, which falls through to the constant.
                if (s.Length == 12) return s;
            }
            return handlerCount;
        }

        public static IEnumerable<NetworkInterface> UncheckSymbol() => NetworkInterface.GetAllNetworkInterfaces().Where(p => p.OperationalStatus == OperationalStatus.Up && p.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        public static bool EnableToolbar(string r)
        {
            // This is an exact string comparison, so the argument must use the same form:
            // "001A2B3C4D5E" can match, but "00-1A-2B-3C-4D-5E" never does.
            foreach (var n in NetworkInterface.GetAllNetworkInterfaces().Where(p => p.GetPhysicalAddress().ToString() == r)) return true;
            return false;
        }

        public static string CloneLine(System.Net.NetworkInformation.PhysicalAddress p)
        {
            var s = p.GetAddressBytes();
            if (s.Length == 6)
            {
                // {0:X2} pads, so byte 0x0A comes out as "0A". For example,
                // 00-1A-... gives "00:1A:...".
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", s[0], s[1], s[2], s[3], s[4], s[5]);
            }
            // Any address that is not exactly 6 bytes long ends here, including an empty one.
            throw new InvalidOperationException("GetColonFormattedMacAddress() Could not format hardware MAC address string");
        }
    }
}
