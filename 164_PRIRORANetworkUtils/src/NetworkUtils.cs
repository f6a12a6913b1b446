#define TRACE

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

namespace PRIRORA.NetworkUtils
{
    public class NetworkInterfaceUtils
    {
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkInterfaceUtils", SourceLevels.Warning);

        /// <summary>
        /// Serializes GetIpSettings across threads for this instance, so two reads of the same
        /// interface never interleave.
        /// </summary>
        readonly object m_lock = new object();

        public NetworkInterfaceUtils()
        {
        }

        public IpSettings GetIpSettings(string guidStr)
        {
            NetworkInterface iface = GetInterface(guidStr);
            if (iface == null)
            {
                return new IpSettings("0.0.0.0");
            }

            return GetIpSettings(iface);
        }

        /// <summary>
        /// Any exception from the NetworkInterface queries is traced and the partly built result is
        /// dropped in favour of the default settings.
        /// </summary>
        public IpSettings GetIpSettings(NetworkInterface iface)
        {
            try
            {
                lock (m_lock)
                {
                    // DHCP mode, DNS and gateway are filled in here. Address, mask and the up/down
                    // flag are added afterwards by SetIpAddressAndNetMask.
                    IpSettings result = new IpSettings("0.0.0.0")
                    {
                        DhcpMode = iface.GetIPProperties().GetIPv4Properties().IsDhcpEnabled,
                        DnsAddrs = GetDnsAddressesStr(iface),
                        Gateway = GetGatewayAddressesStr(iface),
                        HasAutomaticPrivateIpAddr = iface.GetIPProperties().GetIPv4Properties().IsAutomaticPrivateAddressingActive
                    };

                    SetIpAddressAndNetMask(result, iface);
                    return result;
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetIpSettings threw {0}", ex);
            }

            return new IpSettings("0.0.0.0");
        }

        void SetIpAddressAndNetMask(IpSettings settings, NetworkInterface iface)
        {
            List<UnicastIPAddressInformation> ipV4Infos = GetAllIpV4AddressInfo(iface).ToList();
            // Only an interface whose OperationalStatus is Up counts as IP-enabled. When it is
            // down, no address fields are touched.
            bool isUp = (ipV4Infos != null) && (iface.OperationalStatus == OperationalStatus.Up);
            if (isUp)
            {
                // Extract the addresses that we know are in there
                settings.UnvalidatedIpAddress = ipV4Infos.Select(i => i.Address).AsString(false, false, " ");
                settings.HasMultipleIpAddresses = MultipleAddressesDetected(ipV4Infos);
                settings.HasIpAddressConflict = CheckInvalidOrConflictingIpAddrs(ipV4Infos);

                if (!settings.HasMultipleIpAddresses)
                {
                    UnicastIPAddressInformation goodInfo = GetFirstValidIpV4Info(ipV4Infos);
                    if (goodInfo != null)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "SetIpAddressAndNetMask: got IP Addr={0} Mask={1} DupInfo={2} Transient={3} ValidTime={4}", goodInfo.Address, goodInfo.IPv4Mask, goodInfo.DuplicateAddressDetectionState, goodInfo.IsTransient, goodInfo.AddressValidLifetime);
                        settings.IpAddr = goodInfo.Address.ToString();
                        settings.NetMask = goodInfo.IPv4Mask.ToString();
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "SetIpAddressAndNetMask interface '{0}' has multiple IP addresses assigned ({1})", iface.Name, settings.UnvalidatedIpAddress);
                }
            }

            // IpEnabled is written on both paths, so a down interface reports false even if it has
            // addresses.
            settings.IpEnabled = isUp;
        }

        /// <summary>
        /// Every address in a state other than Preferred or Tentative is traced; the loop does not
        /// stop at the first one. An empty sequence returns false.
        /// </summary>
        bool CheckInvalidOrConflictingIpAddrs(IEnumerable<UnicastIPAddressInformation> ipV4Infos)
        {
            bool isInvalid = false;
            foreach (UnicastIPAddressInformation uIpA in ipV4Infos)
            {
                if (!HasValidAddressDetectionState(uIpA))
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "HasInvalidOrConflictingIpAddrs Found invalid IP address {0} with state {1}", uIpA.Address, uIpA.DuplicateAddressDetectionState);
                    isInvalid = true;
                }
            }

            return isInvalid;
        }

        /// <summary>
        /// Only Preferred or Tentative addresses are counted, so a second address in a Duplicate
        /// state does not make the adapter multi-homed.
        /// </summary>
        bool MultipleAddressesDetected(IEnumerable<UnicastIPAddressInformation> ipV4Infos)
        {
            return ipV4Infos.Count(HasValidAddressDetectionState) > 1;          
        }

        /// <summary>
        /// Picks the first valid entry in the order UnicastAddresses reports them, or null when
        /// none is valid.
        /// </summary>
        UnicastIPAddressInformation GetFirstValidIpV4Info(IEnumerable<UnicastIPAddressInformation> ipV4Infos)
        {
            return ipV4Infos.FirstOrDefault(HasValidAddressDetectionState);
        }

        /// <summary>
        /// Tentative is accepted together with Preferred, so an address still being checked for
        /// duplicates is treated as usable.
        /// </summary>
        bool HasValidAddressDetectionState(UnicastIPAddressInformation uIpA)
        {
            return
                uIpA.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred ||
                uIpA.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Tentative;
        }

        /// <summary>
        /// Matches the Id with an exact, case-sensitive string comparison. Returns null when
        /// nothing matches or the enumeration throws.
        /// </summary>
        NetworkInterface GetInterface(string guidStr)
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(i => i.Id == guidStr);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetInterface threw {0}", ex);
            }

            return null;
        }

        IEnumerable<UnicastIPAddressInformation> GetAllIpV4AddressInfo(NetworkInterface iface)
        {
            // Returns a deferred query filtered to InterNetwork (IPv4). Callers that enumerate it
            // more than once re-read the collection each time.
            return iface.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
        }

        string GetDnsAddressesStr(NetworkInterface iface)
        {
            var dnsAddrs = iface.GetIPProperties().DnsAddresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork);
            var sb = new StringBuilder();
            foreach (var dnsAddr in dnsAddrs)
            {
                sb.AppendFormat("{0} ", dnsAddr.ToString());
            }

            return ValidatedAddressStr(sb.ToString());
        }

        string GetGatewayAddressesStr(NetworkInterface iface)
        {
            var gws = iface.GetIPProperties().GatewayAddresses.Where(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
            var sb = new StringBuilder();
            foreach (GatewayIPAddressInformation gw in gws)
            {
                sb.AppendFormat("{0} ", gw.Address.ToString());
            }

            return ValidatedAddressStr(sb.ToString());
        }

        string ValidatedAddressStr(string ipAddressStr)
        {
            // return a default IP address string if a real one isn't present.
            string addrStr = ipAddressStr.Trim();
            if (!string.IsNullOrWhiteSpace(addrStr))
            {
                return addrStr;
            }

            return "0.0.0.0";
        }
    }

    public class SettingsRestore
    {
        #region public

        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SettingsRestore", SourceLevels.Warning);
        public const double AdapterRestoreWaitTimeSecs = 50;

        public SettingsRestore()
        {
        }

        /// <summary>
        /// Each call rebinds to a new adapter config. It creates per-adapter storage from the Id
        /// and connection name, removes the handler from the previous config so only one config
        /// triggers saves, snapshots the current settings, subscribes, and then attempts a restore.
        /// m_utils must be replaced before subscribing because the handler saves through it.
        /// Because lock is re-entrant on the same thread, a change event raised synchronously by
        /// the Set calls during the restore can still enter OnIpSettingsChanged.
        /// </summary>
        public void TryRestore(AdapterConfig ac)
        {
            // m_utils is replaced under the lock, together with the config it belongs to.
            lock(m_lock)
            {
                m_utils = new SettingsRestoreUtils(ac.Id, ac.ConnectionName);
                // Set as soon as TryRestore runs, even when the adapter conditions block the
                // restore itself.
                RestoreAttempted = true;
                if (m_config != null)
                {
                    m_config.IpSettingsChanged -= OnIpSettingsChanged;
                }
                m_config = ac;
                // Snapshot used by every Check method. Later changes to the config are not seen by
                // those comparisons.
                m_currentIpSettings = m_config.CurrentIpSettings;
                m_config.IpSettingsChanged += OnIpSettingsChanged;
                TryRestoreAdapterSettings();
            }
        }

        public bool RestoreAttempted { get; private set; }
        /// <summary>
        /// Set true by any restore step and never cleared here, so it stays true across later
        /// TryRestore calls.
        /// </summary>
        public bool SettingsWereRestored { get; private set; }

        #endregion

        #region private

        /// <summary>
        /// Restores only when the adapter is available, IP-enabled and media-connected. With no
        /// saved memento, the current settings are saved as the baseline. That return value is not
        /// stored, so m_lastFileMemento stays null and the next change event counts as changed.
        /// </summary>
        void TryRestoreAdapterSettings()
        {
            if (m_config.AvailableForUse && m_config.IpEnabled && m_config.MediaConnected)
            {
                m_lastFileMemento = m_utils.LoadIpSettings();
                if (m_lastFileMemento != null)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "TryRestoreAdapterSettings called for {0}", m_config.Id);
                    if (!Object.Equals(m_lastFileMemento.ConnectionName, m_config.ConnectionName))
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "TryRestoreAdapterSettings: the connection name for adapter \"{0}\" has changed since last settings save", m_config.Id);
                    }

                    CompareAndRestoreSettings(m_lastFileMemento);
                    return;
                }

                s_trace.TraceEvent(TraceEventType.Information, 0, "TryRestoreAdapterSettings: no saved settings for {0}", m_config.Id);
                m_utils.SaveIpSettings(m_config.CurrentIpSettings);
                return;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "TryRestoreAdapterSettings: not attempting restore for adapter \"{0}\" due to not having IP enabled", m_config.Id);
        }

        /// <summary>
        /// Saved DHCP with a current static setting switches only to DHCP. Saved DHCP with current
        /// DHCP does nothing. A saved static setting runs all three checks, and each can apply its
        /// change on its own. The address check runs before the gateway check, whose fallback uses
        /// the saved address.
        /// </summary>
        void CompareAndRestoreSettings(SettingsRestoreUtils.Memento settingsMemento)
        {
            if (settingsMemento.DhcpMode && m_currentIpSettings.StaticMode())
            {
                RestoreDhcpMode();
                return;
            }
            else if (!settingsMemento.DhcpMode)
            {
                CheckForIpAddressChange(settingsMemento);
                CheckForGatewayChange(settingsMemento);
                CheckForDnsChange(settingsMemento);
            }
        }

        void RestoreDhcpMode()
        {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "RestoreDhcpMode setting DHCP mode for {0}", m_config.Id);
            m_config.SetDhcpMode();
            SettingsWereRestored = true;
        }

        /// <summary>
        /// The current value is the unvalidated, space-joined list of all addresses, so a current
        /// value holding two addresses never equals a single saved address and triggers the
        /// restore. Both the saved address and its mask must pass validation before the fixed mode
        /// is applied.
        /// </summary>
        void CheckForIpAddressChange(SettingsRestoreUtils.Memento settingsMemento)
        {
            if (!Object.Equals(m_currentIpSettings.UnvalidatedIpAddress, settingsMemento.IpAddress) && IpAddressUtils.IsLegalAdapterIpv4Address(settingsMemento.IpAddress) && IpAddressUtils.ValidIpv4String(settingsMemento.NetMask))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "CheckForIpAddressChange updating static IP for {0} with \"{1} {2}\"", m_config.Id, settingsMemento.IpAddress, settingsMemento.NetMask);
                m_config.SetFixedMode(settingsMemento.IpAddress, settingsMemento.NetMask);
                SettingsWereRestored = true;
            }
        }

        void CheckForGatewayChange(SettingsRestoreUtils.Memento settingsMemento)
        {
            if (IpAddressUtils.ValidIpv4String(settingsMemento.GatewayAddress) && !settingsMemento.GatewayAddress.Equals(m_currentIpSettings.Gateway))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "CheckForGatewayChange setting Gateway for {0} with \"{1}\"", m_config.Id, settingsMemento.GatewayAddress);
                if (settingsMemento.GatewayAddress.Equals(IPAddress.Any.ToString()))
                {
                    m_config.SetFixedGateway(settingsMemento.IpAddress);
                }
                else
                {
                    m_config.SetFixedGateway(settingsMemento.GatewayAddress);
                }

                SettingsWereRestored = true;
            }
        }

        void CheckForDnsChange(SettingsRestoreUtils.Memento settingsMemento)
        {
            // The saved DNS list must differ from the current one and be non-blank. It is split on
            // single spaces, matching the format GetDnsAddressesStr produces.
            if (!Object.Equals(settingsMemento.DnsAddresses, m_currentIpSettings.DnsAddrs) && !String.IsNullOrWhiteSpace(settingsMemento.DnsAddresses))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "CheckForDnsChange setting DNS for {0} with \"{1}\"", m_config.Id, settingsMemento.DnsAddresses);
                m_config.SetFixedDns(settingsMemento.DnsAddresses.Split(' '), true);
                SettingsWereRestored = true;
            }
        }

        /// <summary>
        /// Runs under the same lock as TryRestore. The memento returned by the save replaces
        /// m_lastFileMemento, so the next event is compared against what was just written.
        /// </summary>
        void OnIpSettingsChanged(object sender, IpSettingsChangeEventArgs e)
        {
            lock (m_lock)
            {
                if (SaveIpSettingsNeeded(e))
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "OnIpSettingsChanged: saving new IP settings {0}", e.NewIpSettings);
                    m_lastFileMemento = m_utils.SaveIpSettings(e.NewIpSettings);
                }
            }
        }

        bool SaveIpSettingsNeeded(IpSettingsChangeEventArgs e)
        {
            HwSettings hw = m_config.CurrentHwSettings;
            s_trace.TraceEvent(TraceEventType.Information, 0, "SaveIpSettingsNeeded called: hw settings {0}\n IP settings {1}", hw, e.NewIpSettings);
            // The conditions are checked left to right and stop at the first false, so the change
            // and validity checks run only while the hardware is enabled and media-connected.
            return hw.Enabled && hw.BoolMediaConnectionStatus
                && SettingsChangedFromSaved(e.NewIpSettings)
                && ValidIpAddressInformation(e.NewIpSettings);
        }

        bool SettingsChangedFromSaved(IpSettings newIpSettings)
        {
            bool result = false;
            if (m_lastFileMemento != null)
            {
                if (newIpSettings.DhcpMode)
                {
                    result = !m_lastFileMemento.DhcpMode;
                }
                else if (m_lastFileMemento.DhcpMode)
                {
                    result = true;
                }
                else
                {
                    result = (newIpSettings.IpAddr != m_lastFileMemento.IpAddress ||
                              newIpSettings.NetMask != m_lastFileMemento.NetMask ||
                              newIpSettings.DnsAddrs != m_lastFileMemento.DnsAddresses ||
                              newIpSettings.Gateway != m_lastFileMemento.GatewayAddress);
                }
            }
            else
            {
                result = true;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "SettingsChangedFromSaved returns {0}", result);
            return result;
        }

        /// <summary>
        /// DHCP settings always pass. A static setting is rejected when several valid addresses
        /// were seen or the address fails IsLegalAdapterIpv4Address. An APIPA address is only
        /// traced here, and whether it is accepted depends on that legality check.
        /// </summary>
        bool ValidIpAddressInformation(IpSettings settings)
        {
            if (settings.StaticMode())
            {
                if (settings.HasMultipleIpAddresses)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "ValidIpAddressInformation: not saving data for {0} as multiple address condition was detected.", m_config.Id);
                    return false;
                }

                if (settings.IpAddr.StartsWith(ApipaIpAddressRoot))
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "ValidIpAddressInformation: an APIPA address {0} was detected for {1}", settings.IpAddr, m_config.Id);
                }

                bool result = IpAddressUtils.IsLegalAdapterIpv4Address(settings.IpAddr);
                if (!result)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "ValidIpAddressInformation: not saving data for {0} as invalid address {1} was detected.", m_config.Id, settings.IpAddr);
                }
                return result;
            }

            return true;
        }

        /// <summary>
        /// The trailing dot makes the prefix match only addresses whose first two octets are
        /// exactly 169 and 254.
        /// </summary>
        const string ApipaIpAddressRoot = "169.254.";

        readonly object m_lock = new object();
        AdapterConfig m_config;
        SettingsRestoreUtils m_utils;
        IpSettings m_currentIpSettings;
        /// <summary>
        /// Holds the last memento loaded or saved through the change handler, and is the baseline
        /// for SettingsChangedFromSaved. It stays null until one of those happens.
        /// </summary>
        SettingsRestoreUtils.Memento m_lastFileMemento;

        #endregion
    }
}
