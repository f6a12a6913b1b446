using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// The System.Net.NetworkInformation classes try to read the network adapter state from the OS
    /// but it's giving incorrect results when ALL the network adapters are disabled. As such,
    /// instead of calling NetworkInterface only to get the IP config, call NetworkInterface first
    /// to know whether the adapter is enabled (*really* enabled) and if it such, query then the IP info.
    /// </summary>
    public  class NetworkInterfaceUtils
    {
        /// <summary>
        /// The lock is per instance, so it serializes GetIpSettings calls only on the same object;
        /// separate instances do not share it.
        /// </summary>
        private readonly object m_lock = new object();
        public NetworkInterfaceUtils()
        {
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(NetworkInterfaceUtils), SourceLevels.Warning);

        #region Interface Settings

        public IpSettings GetIpSettings(string guidStr)
        {
            var iface = GetInterface(guidStr);
            if (iface == null)
            {
                return new IpSettings("0.0.0.0");
            }

            return GetIpSettings(iface);
        }

        public IpSettings GetIpSettings(NetworkInterface iface)
        {
            try
            {
                lock(m_lock)
                {
                     // The address, mask, IpEnabled and the multiple-address and conflict flags
                     // are not set here; SetIpAddressAndNetMask fills them afterwards on this same
                     // object.
                     var ipConfigSettings = new IpSettings("0.0.0.0")
                     {
                         DhcpMode = iface.GetIPProperties().GetIPv4Properties().IsDhcpEnabled,

                         // Initialize all the IP settings
                         DnsAddrs = GetDnsAddressesStr(iface),
                         Gateway = GetGatewayAddressesStr(iface),
                         HasAutomaticPrivateIpAddr = iface.GetIPProperties().GetIPv4Properties().IsAutomaticPrivateAddressingActive
                     };

                    SetIpAddressAndNetMask(ipConfigSettings, iface);

                    return ipConfigSettings;
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetIpSettings threw {0}", e);
            }

            // Reached only after an exception has been logged.
            return new IpSettings("0.0.0.0");
        }

        private void SetIpAddressAndNetMask(IpSettings settings, NetworkInterface iface)
        {
            // Materialized once because several helpers below enumerate the same entries.
            var ipv4Infos = GetAllIpV4AddressInfo(iface).ToList();
            // IpEnabled ends up true only when the interface reports OperationalStatus.Up.
            var adapterIsEnabled = ipv4Infos != null && iface.OperationalStatus == OperationalStatus.Up;
            if (adapterIsEnabled)
            {
                // Lists every IPv4 address regardless of detection state, space-separated, so it
                // can include addresses that are rejected below.
                settings.UnvalidatedIpAddress = ipv4Infos.Select(i => i.Address).AsString(false, false, " ");
                settings.HasMultipleIpAddresses = MultipleAddressesDetected(ipv4Infos);
                // Example: one Preferred and one Duplicate address give HasMultipleIpAddresses
                // false (only one valid), HasIpAddressConflict true, and IpAddr set to the
                // Preferred address.
                settings.HasIpAddressConflict = CheckInvalidOrConflictingIpAddrs(ipv4Infos);

                if (settings.HasMultipleIpAddresses)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "SetIpAddressAndNetMask interface '{0}' has multiple IP addresses assigned ({1})", iface.Name, settings.UnvalidatedIpAddress);
                }

                var ipv4Info = GetFirstValidIpV4Info(ipv4Infos);
                // When no address is Preferred or Tentative, IpAddr and NetMask keep whatever the
                // IpSettings constructor set.
                if (ipv4Info != null)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "SetIpAddressAndNetMask: got IP Addr={0} Mask={1} DupInfo={2} Transient={3} ValidTime={4}", ipv4Info.Address,
                                                                        ipv4Info.IPv4Mask, ipv4Info.DuplicateAddressDetectionState, ipv4Info.IsTransient, ipv4Info.AddressValidLifetime);
                    settings.IpAddr = ipv4Info.Address.ToString();
                    settings.NetMask = ipv4Info.IPv4Mask.ToString();
                }
            }
            settings.IpEnabled = adapterIsEnabled;
        }

        private bool CheckInvalidOrConflictingIpAddrs(System.Collections.Generic.IEnumerable<UnicastIPAddressInformation> ipV4Infos)
        {
            bool ipConflict = false;
            foreach (var item in ipV4Infos)
            {
                // Every invalid entry is logged rather than stopping at the first, so all
                // conflicting addresses appear in the trace.
                if (!HasValidAddressDetectionState(item))
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "HasInvalidOrConflictingIpAddrs Found invalid IP address {0} with state {1}", item.Address, item.DuplicateAddressDetectionState);
                    ipConflict = true;
                }
            }

            return ipConflict;
        }

        private bool MultipleAddressesDetected(System.Collections.Generic.IEnumerable<UnicastIPAddressInformation> ipV4Infos)
        {
            // Counts only valid addresses, so an extra Duplicate or Deprecated entry does not
            // count as a second address.
            return ipV4Infos.Count(HasValidAddressDetectionState) > 1;
        }

        private UnicastIPAddressInformation GetFirstValidIpV4Info(System.Collections.Generic.IEnumerable<UnicastIPAddressInformation> ipV4Infos)
        {
            return ipV4Infos.FirstOrDefault(HasValidAddressDetectionState);
        }

        private bool HasValidAddressDetectionState(UnicastIPAddressInformation uIpA)
        {
            // Tentative addresses, still under duplicate detection, count as valid alongside
            // Preferred; Deprecated, Duplicate, Invalid and any other state do not.
            return uIpA.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred || uIpA.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Tentative;
        }
        #endregion

        #region Helper Methods

        private NetworkInterface? GetInterface(string guidStr)
        {
            try
            {
                var ifaces = NetworkInterface.GetAllNetworkInterfaces();
                // This is an exact, case-sensitive match against the Id. It returns null when
                // nothing matches, and the catch below returns null when enumeration throws.
                return ifaces.FirstOrDefault(i => i.Id == guidStr);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetInterface threw {0}", e);
            }

            return null;
        }

        private System.Collections.Generic.IEnumerable<UnicastIPAddressInformation> GetAllIpV4AddressInfo(NetworkInterface iface)
        {
            return iface.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
        }

        private string GetDnsAddressesStr(NetworkInterface iface)
        {
            var dnss = iface.GetIPProperties().DnsAddresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork);

            var sb = new StringBuilder();
            foreach (var dns in dnss)
            {
                // Each address is followed by a space; ValidatedAddressStr trims the trailing one.
                sb.AppendFormat("{0} ", dns.ToString());
            }

            return ValidatedAddressStr(sb.ToString());
        }

        private string GetGatewayAddressesStr(NetworkInterface iface)
        {
            // The gateway list is filtered to IPv4, like the DNS list.
            var gateways = iface.GetIPProperties().GatewayAddresses.Where(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
            var sb = new StringBuilder();

            foreach (var gateway in gateways)
            {
                sb.AppendFormat("{0} ", gateway.Address.ToString());
            }

            return ValidatedAddressStr(sb.ToString());
        }

        private string ValidatedAddressStr(string ipAddressStr)
        {
            var trimmedStr = ipAddressStr.Trim();
            if (!string.IsNullOrWhiteSpace(trimmedStr))
            {
                return trimmedStr;
            }

            return "0.0.0.0";
        }
        #endregion
    }
}
