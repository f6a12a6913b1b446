using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Authentication.ExtendedProtection;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Reads physical addresses of this machine's network interfaces.
    /// </summary>
    public static class Emulator
    {
        public const string EMULATOR_MAC = "00bad0add000";

        /// <summary>
        /// Returns the first non-loopback interface's 12-hex-digit address, or EMULATOR_MAC when
        /// there is none or it has another length; that interface may be down.
        /// </summary>
        public static string CloneDevice()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            if (nic != null)
            {
                var MacAddress = nic.GetPhysicalAddress().ToString();
                if (MacAddress.Length == 12)
                {
                    return MacAddress;
                }
            }
            return EMULATOR_MAC;
        }
        
        /// <summary>
        /// Returns the NetworkInterfaces on the PC which are up and not loopback.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<NetworkInterface> SelectPartition()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        /// <summary>
        /// Searches all NetworkInterfaces on the PC for the given address.
        /// Returns true if the address is found, otherwise false.
        /// </summary>
        /// <param name="pMACAddress"></param>
        /// <returns></returns>
        public static bool CheckPartition(string pMACAddress)
        {
            // Compares against PhysicalAddress.ToString(), which gives uppercase hex with no
            // separators, so the argument must be in that form.
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.GetPhysicalAddress().ToString() == pMACAddress).Any();
        }

        /// <summary>
        /// Joins the six bytes as hex with colons and zero padding, so bytes 0x0A and 0x05
        /// become "0A:05".
        /// </summary>
        public static string DeployAddin(PhysicalAddress pAddress)
        {
            byte[] bytes = pAddress.GetAddressBytes();
            if (bytes.Length == 6)
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", new object[] { bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5] });
            else
                throw new InvalidOperationException("GetColonFormattedMacAddress() Could not format hardware MAC address string");
        }
    }
}
