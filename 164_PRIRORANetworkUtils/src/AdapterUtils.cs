using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using PRIRORA.CmdInterp;

using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.NetworkUtils
{
    public static class AdapterWmiUtils
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AdapterWmiUtils");


        /// <summary>
        /// get the Wmi for a network adapter for for IP settings
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static IpSettings GetIpSettings(ManagementBaseObject mob)
        {
            //assume zero IP address reported by default
            IpSettings rval = new IpSettings("0.0.0.0")
            {
                IpEnabled = GetIPEnabled(mob),
                DhcpMode = GetDhcpEnabled(mob),
            };

            // When IP is disabled, only the address default, IpEnabled and DhcpMode are set; mask,
            // DNS and gateway keep the IpSettings defaults.
            if (rval.IpEnabled)
            {
                rval.UnvalidatedIpAddress = GetFirstIpv4Address(mob);
                rval.IpAddr = rval.UnvalidatedIpAddress;
                string snMask = GetIPSubnet(mob)?.FirstOrDefault() ?? "0.0.0.0";
                rval.NetMask = IpAddressUtils.ValidIpv4String(snMask) ? snMask : "0.0.0.0";
                rval.DnsAddrs = GetDnsServersAsString(mob);
                rval.Gateway = GetFirstValidGateWay(mob);
            }
            return rval;
        }

        /// <summary>
        /// get the Wmi for network adapter for HW status
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static HwSettings GetHwSettings(ManagementBaseObject mob)
        {
            // Each getter catches and logs its own failure and returns a fallback value. One
            // unreadable WMI property therefore never stops the rest of the HW status from being
            // filled in.
            HwSettings rval = new HwSettings()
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

            return rval;

        }

        public static string GetMacAddress(ManagementBaseObject mob)
        {
            string rval = "";

            try
            {
                object obj = mob.GetPropertyValue("MACAddress");
                if (obj != null)
                {
                    // Colons are removed, e.g. "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E". This
                    // matches the separator-free text of PhysicalAddress.ToString, which
                    // GetAdapterObjectWithMacAddress compares against. A null property gives "".
                    rval = ((string)obj).Replace(":", "");
                }
                return rval;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetMacAddress exception: {0}", e);
                return rval;
            }
        }

        public static string GetFirstIpv4Address(ManagementBaseObject mob)
        {
            try
            {
                string[] rval = (string[])mob.GetPropertyValue("IPAddress");

                if (rval != null)
                {
                    // The WMI IPAddress array mixes IPv4 and IPv6 entries. Only IPv4 text contains
                    // '.', so this picks the first IPv4 address, or null if there is none.
                    return rval.FirstOrDefault(s => s.Contains('.'));
                }
                else return null;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetFirstIpv4Address exception: {0}", e);
                return null;
            }
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string GetSettingID(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("SettingID");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetSettingID exception: {0}", e);
                return null;
            }
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>   
        /// <returns></returns>
        public static string GetDescription(ManagementBaseObject mob)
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
        /// for IP setting section
        /// </summary>
        public static bool GetIPEnabled(ManagementBaseObject mob)
        {
            try
            {
                return (bool)mob.GetPropertyValue("IPEnabled");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetIPEnabled exception: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// for IP setting section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static bool GetDhcpEnabled(ManagementBaseObject mob)
        {
            try
            {
                return (bool)mob.GetPropertyValue("DHCPEnabled");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDhcpEnabled exception: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static bool GetNetEnabled(ManagementBaseObject mob)
        {
            try
            {
                return (bool)mob.GetPropertyValue("NetEnabled");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetNetEnabled exception: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static UInt16 GetNetConnectionStatus(ManagementBaseObject mob)
        {
            try
            {
                return (UInt16)mob.GetPropertyValue("NetConnectionStatus");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetNetConnectionStatus exception: {0}", e);
                // UInt16.MaxValue marks a read failure, so it can be told apart from any status
                // WMI actually reports.
                return UInt16.MaxValue;
            }
        }

        /// <summary>
        /// for IP Settings section (actually "IP SubNetMask"
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string[] GetIPSubnet(ManagementBaseObject mob)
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
        /// for IP Settings section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string[] GetDNSServerSearchOrder(ManagementBaseObject mob)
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

        /// <summary>
        /// fot IP Settings section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string GetDnsServersAsString(ManagementBaseObject mob)
        {
            try
            {
                string[] array = GetDNSServerSearchOrder(mob);
                //do not need to have a valid DNS

                if (array != null)
                {
                    return array.AsString(false, true, " ").Replace("\"", ""); 
                }
                else
                {
                    return IPAddress.Any.ToString();
                }
            
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDnsServersAsString exception: {0}", e);
                return IPAddress.Any.ToString();
            }
        }

        /// <summary>
        /// for IP Settings
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string[] GetDefaultIPGateway(ManagementBaseObject mob)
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
        /// for IP Settings
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static String GetFirstValidGateWay(ManagementBaseObject mob)
        {
            // Exceptions are already handled inside GetDefaultIPGateway, so this method needs no
            // try block of its own.
            string[] array = GetDefaultIPGateway(mob);
            if (array != null)
            {
                //default to any for code consistency
                return array.FirstOrDefault(s => s != IPAddress.Any.ToString()) ?? IPAddress.Any.ToString(); 
            }
            else
            {
                return IPAddress.Any.ToString();
            }
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string GetGuidStr(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("GUID");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetGuidStr exception: {0}", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string GetNetConnectionIDName(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("NetConnectionID");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetNetConnectionIDName exception: {0}", e);
                return null;
            }
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static DeviceAvailablity GetAvailability(ManagementBaseObject mob)
        {
            try
            {
                return DeviceAvailabilityEx.GetDeviceAvailablity((UInt16)mob.GetPropertyValue("Availability"));
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetAvailability exception: {0}", e);
            }

            // Reached only after an exception; a readable value always returns from inside the
            // try.
            return DeviceAvailablity.Error;
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static ConfigManagerErrorCode GetConfigManagerErrorCode(ManagementBaseObject mob)
        {
            try
            {
                object obj = mob.GetPropertyValue("ConfigManagerErrorCode");
                if (obj != null)
                {
                    // WMI delivers this property boxed as UInt32. Unboxing to any other type
                    // throws, which lands in the catch below.
                    return ConfigManagerErrorCodeEx.GetConfigManagerErrorCode((UInt32)obj);
                }
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetConfigManagerErrorCode: no value available from WMI");
                return ConfigManagerErrorCode.InvalidOrError;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetConfigManagerErrorCode exception: {0}", e);
            }
            return ConfigManagerErrorCode.InvalidOrError;
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static uint GetLastErrorCode(ManagementBaseObject mob)
        {
            try
            {
                object result = mob.GetPropertyValue("LastErrorCode");
                if (result != null)
                {
                    return (uint)result;
                }
                // A null property gives 0, but an exception gives uint.MaxValue. Callers can
                // therefore tell "no error recorded" from "could not read".
                return 0u;
            }
            catch (Exception err)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetLastrErrorCode exception: {0}", err);
                return uint.MaxValue;

            }
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string GetErrorDescription(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("ErrorDescription");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ErrorDescription exception: {0}", e);
                return "";
            }
        }

        /// <summary>
        /// for HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string GetPnpDeviceId(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("PNPDeviceID");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetPnpDeviceId exception: {0}", e);
                return "";
            }
        }

        /// <summary>
        /// fot HW status section
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static string GetDeviceStatusStr(ManagementBaseObject mob)
        {
            try
            {
                return (string)mob.GetPropertyValue("Status");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceStatusStr exception: {0}", e);
                return "";
            }
        }

        /// <summary>
        /// Returns uint.MaxValue if wmi object does not contain "IPConnectionMetric" field
        /// </summary>
        /// <param name="mob"></param>
        /// <returns></returns>
        public static uint GetIPConnectionMetric(ManagementBaseObject mob)
        {
            try
            {
                // uint.MaxValue also means "no metric". Since GetLowestRoutingMetricAdapterMac
                // keeps only metrics strictly below its uint.MaxValue start value, such an adapter
                // is never chosen there.
                return (uint) mob.GetPropertyValue("IPConnectionMetric");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "IPConnectionMetric exception: {0}", e);
                return uint.MaxValue;
            }
        }
    }

    internal class MeterBridgeAdapterDetection : AdapterDetection
    {
        public MeterBridgeAdapterDetection() :
            base()
        {
            // Maps each adapter id to its search routine. Only the LAN id is searched by this
            // detector.
            DetectionActions = new Dictionary<NetAdapterId, Action<List<ManagementObject>>>()
            {
                { NetAdapterId.Lan, DetectLan },
            };
        }

        // Note: There are other versions of the NIC adapter. Make sure that if
        // you add any here, you also reference them from the PCB or Schematics
        // so they appear in the BOM.
        private static readonly List<string> PrimaryDfiAdapterNames = new List<string>()
        {
            "Intel(R) Ethernet Connection I217-LM",
        };

        /// <summary>
        /// Search for the primary DFI adapter
        /// </summary>
        private void DetectLan(List<ManagementObject> infoObs)
        {
            foreach (ManagementObject desc in infoObs)
            {
                var description = (string)desc.GetPropertyValue("Description");
                // Matching uses List.Contains, so the description must equal a listed name
                // exactly, case included. Every matching adapter is added, not just the first.
                if (!string.IsNullOrWhiteSpace(description))
                {
                    if (PrimaryDfiAdapterNames.Contains(description))
                    {
                        AddAdapter(NetAdapterId.Lan, desc);
                    }
                }
            }
        }
    }

    public class TalberenAdapterDetection : AdapterDetection
    {
        public TalberenAdapterDetection() :
            base()
        {
            DetectionActions = new Dictionary<NetAdapterId, Action<List<ManagementObject>>>()
            {
                { NetAdapterId.Lan, DetectLan },
            };
        }

        /// <summary>
        /// Do NOT search for the primary TALBEREN adapter here!
        /// Reason: The only embedded TALBEREN adapter is on the DFI 845GV motherboards,
        /// and we HAVE MADE A DECISION to use non-embedded Ethernet adapters for
        /// the TALBEREN LAN for ALL platforms - there are no exceptions, nut just for
        /// 845GV.
        /// Use the LAN adapter selected by the User as the TALBEREN LAN adapter.
        /// The "TALBEREN LAN" interface is actually TalberenSocket and UDP Socket.
        /// </summary> 
        private void DetectLan(List<ManagementObject> obj)
        {
            // Logs a warning and adds nothing. The TALBEREN adapter comes from TalberenAdapterUtils
            // instead.
            s_trace.TraceEvent(TraceEventType.Warning, 0, "DetectLan called for TalberenAdapterDetection");
        }
    }

    /// <summary>
    /// Handles TALBEREN (and HESE)network adapter detection
    /// </summary>
    public class TalberenAdapterUtils
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TalberenAdapterUtils", SourceLevels.Information);
        private readonly SavedTalberenAdapter m_savedTalberenAdapter;
        private readonly bool m_adapterNameSavedToFile;
        private string[] m_availableAdapterNames = new string[0];

        public TalberenAdapterUtils(bool adapterNameSavedToFile)
        {
            m_adapterNameSavedToFile = adapterNameSavedToFile;
            m_savedTalberenAdapter = new SavedTalberenAdapter(s_trace);
        }

        public void SaveCurrentTalberenAdapterName(string name)
        {
            if (m_adapterNameSavedToFile)
            {
                m_savedTalberenAdapter.SaveConnectionName(name);
            }
        }

        public string[] AvailableAdapterNames
        {
            get { return m_availableAdapterNames; }
        }

        public string CurrentSavedAdapterName
        {
            get { return m_savedTalberenAdapter.SavedAdapterName; }
        }

        public string DetectedAdapterName { get; private set; }

        /// <summary>
        /// Save the initial detected adapter name if none found.
        /// </summary>
        public void SaveInitialDetectedAdapterName()
        {
            if (string.IsNullOrWhiteSpace(m_savedTalberenAdapter.SavedAdapterName))
            {
                // Saves only when nothing is stored yet, so the user's choice is never
                // overwritten. The value saved may be null if detection found nothing, and nothing
                // is written unless saving to file is enabled.
                SaveCurrentTalberenAdapterName(DetectedAdapterName);
            }
        }

        /// <summary>
        /// Finds the LAN adapter for communicating with TALBEREN
        /// </summary>          
        public ManagementObject GetDetectedTalberenLanAdapter(List<ManagementObject> infoObs, List<ManagementObject> configObs)
        {
            ManagementObject rval = null;
            try
            {
                rval = DetectTalberenAdapter(infoObs, configObs);

                if (rval != null)
                {
                    // DetectedAdapterName is updated only when an adapter is found. After a failed
                    // detection it keeps its previous value.
                    DetectedAdapterName = AdapterWmiUtils.GetNetConnectionIDName(rval);
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Using LAN adapter \"{0}\" for TALBEREN LAN interface", DetectedAdapterName);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Problems detecting non-embedded LAN {0}", e);
            }
            return rval;
        }

        private ManagementObject DetectTalberenAdapter(List<ManagementObject> infoObs, List<ManagementObject> configObs)
        {
            ManagementObject rval = null;

            //TFS 6057 - Get names of available network adapters
            List<ManagementObject> validInfoObs = GetValidEnabledAdapters(infoObs);
            StoreAvailableAdapterNames(validInfoObs);

            if (m_adapterNameSavedToFile)
            {
                // Saved names are matched only against enabled adapters that have both a MAC and a
                // name. A saved adapter that is now disabled falls through to the best-adapter
                // search.
                rval = GetLastSavedAdapterInfo(validInfoObs);
            }

            //when no previous adapter selected or adapter not enabled
            rval = rval ?? FindBestNonEmbeddedAdapterInfo(infoObs, configObs);

            return rval;
        }

        void StoreAvailableAdapterNames(List<ManagementObject> validInfoObs)
        {
            int i = 0;
            // The array is replaced on each detection, not appended to, so it lists only the
            // latest run's adapters.
            m_availableAdapterNames = new string[validInfoObs.Count];
            foreach (ManagementObject mob in validInfoObs)
            {
                string name = AdapterWmiUtils.GetNetConnectionIDName(mob);

                s_trace.TraceEvent(TraceEventType.Verbose, 0, "StoreAvailableAdapterNames: adding LAN adapter \"{0}\" ", name);

                m_availableAdapterNames[i++] = name;
            }
        }

        List<ManagementObject> GetValidEnabledAdapters(IEnumerable<ManagementObject> infoObs)
        {
            // Keeps adapters that are enabled and have a non-blank MAC and a non-blank connection
            // name. Because of this, AvailableAdapterNames never holds blank entries.
            return infoObs.Select(x => new { x, macAddress = AdapterWmiUtils.GetMacAddress(x) })
                .Select(a => new { a, enabled = AdapterWmiUtils.GetNetEnabled(a.x) })
                .Select(a => new { a, name = AdapterWmiUtils.GetNetConnectionIDName(a.a.x) })
                //don't add empty mac addresses or disabled adapters
                .Where(a => (a.a.enabled && !string.IsNullOrWhiteSpace(a.a.a.macAddress) && !string.IsNullOrWhiteSpace(a.name)))
                .Select(a => a.a.a.x)
                .ToList();
        }

        ManagementObject GetLastSavedAdapterInfo(List<ManagementObject> infoObs)
        {
            ManagementObject rval = null;

            // If loading fails, no adapter is matched and the caller falls back to the
            // best-adapter search.
            if (m_savedTalberenAdapter.LoadConnectionName())
            {
                foreach (ManagementObject obj in infoObs)
                {
                    // object.Equals does an ordinal, case-sensitive string comparison. Since every
                    // candidate name here is non-blank, a null saved name never matches.
                    if (object.Equals(AdapterWmiUtils.GetNetConnectionIDName(obj), m_savedTalberenAdapter.SavedAdapterName))
                    {
                        rval = obj;
                        break;
                    }
                }
            }

            return rval;
        }

        /// <summary>
        /// Choose a valid Lan adapter with a valid MAC address with the lowest metric for IP routing
        /// </summary>
        /// <param name="infoObs">adapter info</param>
        /// <param name="configObs">adapter config</param>
        /// <returns></returns>
        ManagementObject FindBestNonEmbeddedAdapterInfo(List<ManagementObject> infoObs, List<ManagementObject> configObs)
        {
            string mac = GetLowestRoutingMetricAdapterMac(configObs);
            //locahost check may fail if name in config file is 'localhost'
            if (string.IsNullOrWhiteSpace(mac))
            {
                // Fallback used when no IP-enabled adapter has both a metric and a MAC. The IP
                // address output is discarded.
                GetNonEmbeddedLanAddresses(out mac, out _);
            }
            // A null or unmatched MAC yields null, and GetDetectedTalberenLanAdapter then returns
            // null.
            return GetAdapterObjectWithMacAddress(mac, infoObs);
        }

        string GetLowestRoutingMetricAdapterMac(List<ManagementObject> configObs)
        {
            string rval = null;
            // Uses strict less-than, so when metrics tie the first adapter in configObs wins.
            uint lowestMetric = uint.MaxValue;
            foreach (ManagementObject mob in configObs)
            {
                //ensure enabled
                if (AdapterWmiUtils.GetIPEnabled(mob))
                {
                    uint metric = AdapterWmiUtils.GetIPConnectionMetric(mob);
                    string mac = AdapterWmiUtils.GetMacAddress(mob);
                    //avoid empty strings too
                    if (metric < lowestMetric && !string.IsNullOrWhiteSpace(mac))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "GetLowestRoutingMetricAdapterMac found metric {0} for {1}", metric, mac);
                        lowestMetric = metric;
                        rval = mac;
                    }
                }
            }
            return rval;
        }

        /// <summary>
        /// Get an available non-embedded LAN Mac address (based on IP address)
        /// </summary>
        /// <param name="ipAddr">IP address for LAN</param>
        /// <param name="macAddr">mac address for LAN</param>
        /// <remarks>Also sets the new IP Address so that it can be verified</remarks>
        void GetNonEmbeddedLanAddresses(out string macAddr, out string ipAddr)
        {
            ipAddr = IPAddress.Loopback.ToString();
            // This default is returned when the lookup throws, and is then matched against
            // adapters like any other MAC.
            macAddr = "00bad0add000"; //Default
            try
            {
                // Takes the first IPv4 address from the host's DNS entry, or loopback if there is
                // none. Loopback is never on a non-loopback interface, so that case leads to the
                // single-adapter fallback below.
                var validIpAddress = GetIpV4AddressesForHost().FirstOrDefault() ?? IPAddress.Loopback;

                PhysicalAddress physicalAddress = GetPhysicalAddressForIpV4Address(validIpAddress);

                if (physicalAddress == null)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "GetNonEmbeddedLanAddresses did not find a MAC for IP address {0}", validIpAddress);
                    //attempt to retrieve the MAC for the ONLY adapter available
                    macAddr = LocalHost.GetFirstHardwareMacAddress();
                }
                else
                {
                    // IP and MAC are set together, so the IP output stays loopback whenever the
                    // MAC did not come from an interface lookup.
                    ipAddr = validIpAddress.ToString();
                    macAddr = physicalAddress.ToString();
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetNonEmbeddedLanAddresses exception {0}", e);
            }
        }

        ManagementObject GetAdapterObjectWithMacAddress(string macAddress, IEnumerable<ManagementObject> mobs)
        {
            ManagementObject rval = null;
            foreach (ManagementObject mob in mobs)
            {
                string mac = AdapterWmiUtils.GetMacAddress(mob);
                // Blank MACs are skipped, so an empty macAddress matches nothing and null is
                // returned.
                if (!string.IsNullOrWhiteSpace(mac) && object.Equals(mac, macAddress))
                {
                    rval = mob;
                    break;
                }
            }

            return rval;
        }

        IEnumerable<IPAddress> GetIpV4AddressesForHost()
        {
            // Host name resolution can throw when the name cannot be resolved. The caller's catch
            // keeps the default MAC in that case.
            return Dns.GetHostEntry(ProcessUtil.MachineName)
                .AddressList.Where(addr => addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .ToList();
        }

        PhysicalAddress GetPhysicalAddressForIpV4Address(IPAddress ipAddress)
        {
            //this will not be null because we won't get here 
            //unless a valid IP address has been assigned.
            foreach (NetworkInterface ni in LocalHost.GetAllNonLoopbackInterfaces().ToList())
            {
                // IPAddress.Equals compares the address value, not the object reference, so
                // addresses from two separate lookups can still match.
                if (ni.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ipAddress)))
                {
                    // The first interface holding the address wins, even if later interfaces hold
                    // it too.
                    return ni.GetPhysicalAddress();
                }
            }
            return null;
        }
    }
}
