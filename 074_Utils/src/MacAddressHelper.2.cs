/*
 * Queries the machine's network interfaces to read, filter and match hardware addresses.
 * GetMacAddress reports the first non-loopback interface's address as twelve hex digits, or a
 * fixed fallback string. HasMacAddress matches against that same unseparated text form.
 * GetColonFormattedMacAddress renders a six-byte address with colons. Each call takes a fresh
 * interface list, so results follow the current adapter state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace PRIRORA.UtilsLib
{
    public static class MacAddressHelper
    {
        /// <summary>
        /// Twelve characters long, the same shape as a real result, so callers get a value of
        /// consistent length either way.
        /// </summary>
        public const string DefaultMacAddress = "00bad0add000";

        public static string GetMacAddress()
        {
            var networkInterfaces                            = NetworkInterface.GetAllNetworkInterfaces();
            // Operational status is ignored here, so a disabled adapter can be chosen if it comes
            // first in the system's list.
            var first                                        = networkInterfaces.FirstOrDefault( IsNotLoopback );
            if (first != null)
            {
                var hexadecimalHardwareString = first.GetPhysicalAddress().ToString();
                // A six-byte address prints as twelve hex digits with no separators; any other
                // length, including an empty address, falls through to the fallback.
                if (hexadecimalHardwareString.Length          == 12)
                    return hexadecimalHardwareString;
            }

            return DefaultMacAddress;
        }

        public static IEnumerable<NetworkInterface> GetActiveInterfaces()
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Where is deferred, so the filter runs only when the result is enumerated; the
            // interface list itself is fetched at call time.
            var filteredInterfaces = networkInterfaces.Where( IsActiveNonLoopback );
            return filteredInterfaces;
        }

        public static bool HasMacAddress( string macAddress )
        {
            // Compares against the unseparated uppercase form, so input with colons or lowercase
            // letters never matches; down and loopback interfaces are searched too.
            var activeNetworkInterfaces = from adapter in NetworkInterface.GetAllNetworkInterfaces()
                where adapter.GetPhysicalAddress().ToString() == macAddress
                select adapter;
            return activeNetworkInterfaces.Any();
        }

        /// <summary>
        /// Uses {0:X2}, so a byte of 0x0A prints as "0A"; only six-byte
        /// addresses are accepted.
        /// </summary>
        public static string GetColonFormattedMacAddress( PhysicalAddress address )
        {
            var    addressBytes  = address.GetAddressBytes();

            // Make sure we don't have a null address
            if( addressBytes.Length == 6 )
                return string.Format( "{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", addressBytes[0], addressBytes[1],
                    addressBytes[2], addressBytes[3], addressBytes[4], addressBytes[5] );

            throw new System.InvalidOperationException( "GetColonFormattedMacAddress() Could not format hardware MAC address string" );
        }

        /// <summary>
        /// Method-group predicate for FirstOrDefault in GetMacAddress.
        /// </summary>
        private static bool IsNotLoopback(NetworkInterface networkInterface)
        {
            return networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback;
        }

        /// <summary>
        /// Keeps only interfaces that are both up and not loopback.
        /// </summary>
        private static bool IsActiveNonLoopback(NetworkInterface networkInterface)
        {
            return networkInterface.OperationalStatus     == OperationalStatus.Up &&
                   networkInterface.NetworkInterfaceType  != NetworkInterfaceType.Loopback;
        }
    }
}
