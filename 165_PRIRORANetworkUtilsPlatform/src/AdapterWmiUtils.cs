using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;

namespace PRIRORA.NetworkUtils.Platform
{
    public static class AdapterWmiUtils
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(AdapterWmiUtils), SourceLevels.Information);

        /// <summary>
        /// Creates an IpSettings object from information stored in WMI:
        ///     - IpAddress
        ///     - SubnetMask
        ///     - DhcpEnabled
        ///     - DNSServerSearchOrder
        ///     - DefaultIPGateway
        /// </summary>
        /// <param name="mob">Get through GetNetworkAdapterConfigurationMob()</param>
        public static IpSettings GetIpSettings(ManagementBaseObject mob)
        {
            var currentIpSettings = new IpSettings("0.0.0.0")
            {
                IpEnabled = GetIPEnabled(mob), DhcpMode = GetDhcpEnabled(mob)
            };

            // When IP is not enabled, the address, mask, DNS and gateway keep the IpSettings
            // defaults.
            if (currentIpSettings.IpEnabled)
            {
                currentIpSettings.UnvalidatedIpAddress = GetFirstIpv4Address(mob);
                // IpAddr gets the raw first IPv4 entry with no further check here, the same as
                // UnvalidatedIpAddress, and it may be null.
                currentIpSettings.IpAddr = currentIpSettings.UnvalidatedIpAddress;
                var subnetMask = GetIPSubnet(mob)?.FirstOrDefault() ?? "0.0.0.0";
                currentIpSettings.NetMask = subnetMask.ValidIpv4String() ? subnetMask : "0.0.0.0";
                currentIpSettings.DnsAddrs = GetDnsServersAsString(mob);
                currentIpSettings.Gateway = GetFirstValidGateWay(mob);
            }

            return currentIpSettings;
        }

        /// <summary>
        /// Creates an HwSettings object from information stored in WMI:
        ///     - NetEnabled
        ///     - ConfigManagerErrorCode
        ///     - LastErrorCode
        ///     - NetConnectionStatus
        ///     - MACAddress
        ///     - NetConnectionID
        ///     - Description
        ///     - PnpId
        ///     - ErrorDescription
        ///     - Availability
        ///     - Status (string)
        /// </summary>
        /// <param name="mob">Get through GetNetworkAdapterMob()</param>
        public static HwSettings GetHwSettings(ManagementBaseObject mob)
        {
            return new HwSettings()
            {
                Enabled = GetNetEnabled(mob),
                ConfigManagerErrCode = GetConfigManagerErrorCode(mob),
                LastErrorCode = GetLastErrorCode(mob),
                MediaConnectionStatus = ConnStatusEx.GetConnStatus(GetNetConnectionStatus(mob)),
                MacAddress = GetMacAddress(mob),
                NetConnectionId = GetNetConnectionIDName(mob),
                Description = GetDescription(mob),
                PnpDeviceId = GetPnpDeviceId(mob),
                ErrorDescription = GetErrorDescription(mob),
                Availability = GetAvailability(mob),
                DeviceStatusStr = GetDeviceStatusStr(mob)
            };
        }

        public static string GetMacAddress(ManagementBaseObject mob)
        {
            try
            {
                object macAddrProp = mob.GetPropertyValue("MACAddress");
                // WMI gives the MAC with colons, for example "00:1A:2B:3C:4D:5E", and it becomes
                // "001A2B3C4D5E". A null property gives an empty string.
                return (macAddrProp != null) ? ((string)macAddrProp).Replace(":", "") : string.Empty;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetMacAddress exception: {0}", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Return the first string encountered in the IPAddress prop containing a '.'
        /// </summary>
        public static string? GetFirstIpv4Address(ManagementBaseObject mob)
        {
            try
            {
                // Only a string[] value is searched. The first entry with a '.' counts as IPv4, so
                // IPv6 entries are skipped. No match, or any other value type, gives null.
                return mob.GetPropertyValue("IPAddress") is string[] ips ? ips.FirstOrDefault(s => s.Contains('.')) : null;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetFirstIpv4Address exception: {0}", e);
                return null;
            }
        }

        public static string? GetSettingID(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("SettingID"); // The global unique identifier for network adapters it seems.
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetSettingID exception: {0}", e);
                return null;
            }
        }

        public static string? GetDescription(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("Description");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDescription exception: {0}", e);
                return null;
            }
        }

        /// <summary>
        /// Indicates whether IP (TCP/IP) is bound to the network adapter and enabled for network connections.
        /// True if IP is enabled. False if IP is disabled.
        /// </summary>
        public static bool GetIPEnabled(ManagementBaseObject mob)
        {
            try
            {
                // The nullable cast turns a null WMI value into false instead of throwing.
                return (bool?)mob.GetPropertyValue("IPEnabled") ?? false;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetIPEnabled exception: {0}", e);
                return false;
            }
        }

        /// <summary>
        ///  Specifies whether the Dynamic Host Configuration Protocol (DHCP) server automatically assigns an IP address
        ///  to the computer system when establishing a network connection.
        ///  False = Not Enabled / True = Enabled
        /// </summary>
        public static bool GetDhcpEnabled(ManagementBaseObject mob)
        {
            try
            {
                return (bool?)mob.GetPropertyValue("DHCPEnabled") ?? false;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDhcpEnabled exception: {0}", e);
                return false;
            }
        }

        public static bool GetNetEnabled(ManagementBaseObject mob)
        {
            try
            {
                return (bool?)mob.GetPropertyValue("NetEnabled") ?? false;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetNetEnabled exception: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// This method is to retrieve the Network Connection Status. If a invalid value is
        /// returned or the method raises an exception this will return the invalid value of 65535 
        /// signaling the returned value is invalid or could not be retrieved
        /// </summary>
        public static ushort GetNetConnectionStatus(ManagementBaseObject mob)
        {
            try
            {
                // 65535 is the value used for "unknown or not read", both when WMI returns null
                // and when the read throws.
                return (ushort?)mob.GetPropertyValue("NetConnectionStatus") ?? 65535;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetNetConnectionStatus exception: {0}", e);
                return 65535;
            }
        }

        public static string[]? GetIPSubnet(ManagementBaseObject mob)
        {
            try
            {
                return (string[])mob.GetPropertyValue("IPSubnet");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetIPSubnet exception: {0}", e);
                return null;
            }
        }

        /// <summary>
        /// A tring list of IPv4 addresses (in doted wuad notation) of the DNS servers.
        /// </summary>
        public static string[]? GetDNSServerSearchOrder(ManagementBaseObject mob)
        {
            try
            {
                return (string[])mob.GetPropertyValue("DNSServerSearchOrder");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDNSServerSearchOrder exception: {0}", e);
                return null;
            }
        }

        public static string GetDnsServersAsString(ManagementBaseObject mob)
        {
            try
            {
                return GetDNSServerSearchOrder(mob)?.AsString(false, true, " ")?.Replace("\"", "") ?? IPAddress.Any.ToString();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDnsServersAsString exception: {0}", e);
                return IPAddress.Any.ToString();
            }
        }

        public static string[]? GetDefaultIPGateway(ManagementBaseObject mob)
        {
            try
            {
                return (string[])mob.GetPropertyValue("DefaultIPGateway");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDefaultIPGateway exception: {0}", e);
                return null;
            }
        }

        /// <summary>
        /// Arrays retrieved from some of the queries get added sometimes 'Any' addresses. This method will return
        /// a non-Any default gateway if available.
        /// </summary>
        /// <param name="mob"></param>
        public static string? GetFirstValidGateWay(ManagementBaseObject mob)
        {
            var gatewayArray = GetDefaultIPGateway(mob);
            return gatewayArray == null ? IPAddress.Any.ToString() : gatewayArray.FirstOrDefault(s => s != IPAddress.Any.ToString()) ?? IPAddress.Any.ToString();
        }

        /// <summary>
        /// Globally Unique Identifier (GUID) for the network connection, in string form.
        /// </summary>
        public static string GetGuidStr(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("GUID") ?? string.Empty;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetGuidStr exception: {0}", e);
                return string.Empty;
            }
        }

        public static string? GetNetConnectionIDName(ManagementBaseObject mob)
        {
            try
            {
                // Ex: "Ethernet 2"
                return (string)mob.GetPropertyValue("NetConnectionID");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetNetConnectionIDName exception: {0}", e);
                return null;
            }
        }

        /// <summary>
        /// Availability and status of the device. Refer to Win32_PnPEntity.
        /// Type of Availability: uint16 ; Enum type : DeviceAvailablity
        /// </summary>
        public static DeviceAvailablity GetAvailability(ManagementBaseObject mob)
        {
            try
            {
                object prop = mob.GetPropertyValue("Availability");
                // A null property maps to 65535 as a DeviceAvailablity. A read that throws gives
                // DeviceAvailablity.Error instead.
                return (DeviceAvailablity)(prop == null ? 65535 : (int)DeviceAvailabilityEx.ToDeviceAvailablity((ushort)prop));
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetAvailability exception: {0}", e);
                return DeviceAvailablity.Error;
            }
        }

        /// <summary>
        /// A Win32 Configuration Manager error code. Refer to Win32_PnPEntity.
        /// </summary>
        public static ConfigManagerErrorCode GetConfigManagerErrorCode(ManagementBaseObject mob)
        {
            try
            {
                object? prop = mob.GetPropertyValue("ConfigManagerErrorCode");
                if (prop != null)
                {
                    // The property is unboxed as uint, so a value of any other boxed type throws
                    // and lands in the catch.
                    return ConfigManagerErrorCodeEx.ToConfigManagerErrorCode((uint)prop);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "GetConfigManagerErrorCode: no value available from WMI");
                    return ConfigManagerErrorCode.InvalidOrError;
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetConfigManagerErrorCode exception: {0}", e);
                return ConfigManagerErrorCode.InvalidOrError;
            }
        }

        public static uint GetLastErrorCode(ManagementBaseObject mob)
        {
            try
            {
                // A null value and a failed read both give 0, so they can't be told apart from an
                // error code of zero.
                return (uint?)mob.GetPropertyValue("LastErrorCode") ?? 0;

            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetLastErrorCode exception: {0}", e);
                return 0;
            }
        }

        public static string GetErrorDescription(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("ErrorDescription") ?? string.Empty;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ErrorDescription exception: {0}", e);
                return string.Empty;
            }
        }

        public static string GetPnpDeviceId(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("PNPDeviceID") ?? string.Empty;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetPnpDeviceId exception: {0}", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Current status of the object. Various operational and non-operational statuses can be defined. Operational
        /// statuses are OK, Degraded and Pred Fail. Non-operational statuses can be Error, Starting, Stopping,
        /// Service and Unknown. A status of Unknown indicates that the status of the entity cannot be determined.
        /// </summary>
        public static string GetDeviceStatusStr(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("Status") ?? string.Empty;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceStatusStr exception: {0}", e);
                return string.Empty;
            }
        }

        public static uint GetIPConnectionMetric(ManagementBaseObject mob)
        {
            try
            {
                // uint.MaxValue marks a metric that is missing or could not be read.
                return (uint?)mob.GetPropertyValue("IPConnectionMetric") ?? uint.MaxValue;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "IPConnectionMetric exception: {0}", e);
                return uint.MaxValue;
            }
        }

        /// <summary>
        /// Generates a unique identifier from the network adapter properties:
        ///     - MacAddress
        ///     - PnpId
        /// This identifier doesn't change between flights. This ID should stay valid unless device HW is changed.
        /// </summary>
        public static string GetAdapterUniqueIdentifier(ManagementBaseObject mob, int hashFactor = 31)
        {
            // Combines the hash as 17 * hashFactor + hash(mac), then that result * hashFactor +
            // hash(pnpId). The int arithmetic wraps on overflow, and the result is written in hex.
            int hashCode = 17;
            string mac = GetMacAddress(mob);
            string pnpId = GetPnpDeviceId(mob);

            // Both parts are required. If either is empty, an empty string is returned in place of
            // a partial identifier.
            if (string.IsNullOrEmpty(mac) || string.IsNullOrEmpty(pnpId))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "GetAdapterUniqueIdentifier: impossible to create a valid identifier. MacAddress: {0} / PnpId: {1}", mac, pnpId);
                return string.Empty;
            }

            // string.GetHashCode on .NET Framework gives the same value from one run to the next,
            // and the identifier relies on that to stay stable.
            hashCode = hashCode * hashFactor + mac.GetHashCode();
            hashCode = hashCode * hashFactor + pnpId.GetHashCode();

            return hashCode.ToString("X2", CultureInfo.InvariantCulture);
        }
    }
}
