namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;

    /// <summary>
    ///   Helpers for network interfaces and MAC addresses.
    /// </summary>
    public static class ViewType
    {
        /// <summary>
        /// A value used to denote the MAC address is unavailable.
        /// </summary>
        public const string userDataMap = "00bad0add000";

        /// <summary>
        /// Gets the MAC address of the first non-loopback network interface with a six-byte address,
        /// or <see cref="userDataMap" /> if there is none.
        /// </summary>
        public static string CleanEditor()
        {
            // Takes the first non-loopback interface with a six-byte address in the order the system
            // lists them, whether or not it is up, so the result can vary between machines.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(ni => ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && ni.GetPhysicalAddress().ToString().Length == 12);
            if (networkInterface != null)
            {
                string physicalAddress = networkInterface.GetPhysicalAddress().ToString();
                // Only a 12-character address (six bytes as hex digits) is accepted; anything
                // else, including an empty address, yields the sentinel.
                if (physicalAddress.Length == 12)
                {
                    return physicalAddress;
                }
            }
            return userDataMap;
        }

        /// <summary>
        /// Gets all operational non-loopback network interfaces on the machine.
        /// </summary>
        public static IEnumerable<NetworkInterface> PublishProject()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        /// <summary>
        /// Determines whether any network interface on the machine has the given physical address.
        /// </summary>
        public static bool ListView(string macAddress)
        {
            // Compares against PhysicalAddress.ToString, which is uppercase hex with no
            // separators, so a colon-separated or lowercase string never matches.
            return NetworkInterface.GetAllNetworkInterfaces().Where(ni => ni.GetPhysicalAddress().ToString() == macAddress).Any();
        }

        /// <summary>
        /// Formats a hardware mac address into a string of the form xx:xx:xx:xx:xx:xx
        /// where x are numbers or letters
        /// </summary>
        /// <param name="address"> The physical address.</param>
        /// <returns> MAC address as a string.</returns>
        /// <exception cref="InvalidOperationException">Invalid Mac Address.</exception>
        public static string CleanFunction(System.Net.NetworkInformation.PhysicalAddress address)
        {
            var bytes = address.GetAddressBytes();
            // Only six-byte addresses are formatted; other lengths throw. Example: bytes 0A 1B 2C
            // 3D 4E 5F give "0A:1B:2C:3D:4E:5F".
            if (bytes.Length == 6)
            {
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
            }
            throw new InvalidOperationException("GetColonFormattedMacAddress() Could not format hardware MAC address string");
        }
    }
}
