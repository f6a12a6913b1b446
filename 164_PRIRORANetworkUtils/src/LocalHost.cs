using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// The network interfaces of this machine, as the operating system reports them.
    /// </summary>
    public static class LocalHost
    {
        /// <summary>
        /// Every interface except the loopback ones, in the order the system lists them.
        /// </summary>
        public static IEnumerable<NetworkInterface> GetAllNonLoopbackInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        /// <summary>
        /// The MAC address (twelve hex digits, no separators) of the first non-loopback interface
        /// that has one, or an empty string when none has.
        /// </summary>
        public static string GetFirstHardwareMacAddress()
        {
            return GetAllNonLoopbackInterfaces()
                .Select(ni => ni.GetPhysicalAddress().ToString())
                .FirstOrDefault(mac => !string.IsNullOrEmpty(mac)) ?? string.Empty;
        }
    }
}
