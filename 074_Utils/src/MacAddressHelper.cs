using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Helpers that read hardware addresses from the network interfaces the platform reports; every
    /// call enumerates the interfaces again.
    /// </summary>
    public static class MacAddressHelper
    {
        // Fallback MAC address returned when no usable interface is found
        public const string DefaultMacAddress = "00bad0add000";

        /// <summary>
        /// Returns the MAC address (12-character string) of the first interface that is not a loopback interface
        /// and has a 12-character MAC address.
        /// </summary>
        /// <returns>
        /// Mac address of that interface, or <see cref="DefaultMacAddress"/>, if there are no valid
        /// interfaces.
        /// </returns>
        /// <remarks>This method will not return the virtual "loopback" mac addresssed.</remarks>
        public static string GetFirstMacAddress()
        {
            // The first non-loopback interface with a six-byte address is taken, even if it is down.
            NetworkInterface networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(
                    n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().ToString().Length == 12);

            if (networkInterface != null)
            {
                string result = networkInterface.GetPhysicalAddress().ToString();
                // Anything other than 12 hex characters, such as an empty address or a longer
                // hardware address, falls through to the default.
                if (result.Length == 12) return result;
            }
            return DefaultMacAddress;
        }

        /// <summary>
        /// Gets a list of physical NIC cards.
        /// Excludes the Loopback NIC and everything that is not Operationally Up - as specified in the method.
        /// </summary>
        /// <returns>Returns an IEnumerable of NetworkInterface objects.</returns>
        public static IEnumerable<NetworkInterface> GetPhysicalInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up &&
                                                                                                  networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        /// <summary>
        /// Queries for a given MAC address, and returns a boolean if a match is found.
        /// </summary>
        /// <param name="macAddress">MAC address without delimiters.</param>
        /// <returns>bool: indicating if the provided MAC address was found.</returns>
        public static bool HasMacAddress(string macAddress)
        {
            // The comparison is exact and case-sensitive against the undelimited upper-case hex
            // text, so "00:11:..." or lower-case input never matches.
            return NetworkInterface.GetAllNetworkInterfaces().Where(networkInterface => networkInterface.GetPhysicalAddress().ToString() == macAddress).Any();
        }

        /// <summary>
        /// Format the mac address, colon delimited, in a tidier manner.
        /// </summary>
        /// <param name="addresses">
        /// Mac address as returned by doing something like NIC.GetPhysicalAddress().
        /// </param>
        /// <returns>
        /// string: the mac address, delimited by colons.
        /// </returns>
        public static string GetColonFormattedMacAddress(System.Net.NetworkInformation.PhysicalAddress addresses)
        {
            byte[] nicAdapter = addresses.GetAddressBytes();
            // Only 6-byte addresses are formatted. "{0:X2}" pads each byte, so a byte of 0x0A
            // prints as "0A".
            if (nicAdapter.Length == 6)
            {
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", nicAdapter[0], nicAdapter[1], nicAdapter[2], nicAdapter[3], nicAdapter[4], nicAdapter[5]);
            }
            throw new InvalidOperationException("GetColonFormattedMacAddress() Could not format hardware MAC address string");
        }
    }
}
