/*
 * Reads and changes the IPv4 settings of one wired network adapter, chosen by MAC address, and
 * tells subscribers when settings change. Init stores that MAC address in MainEthMacAddr and hooks
 * the system network-change events. Until then every lookup finds no adapter, so the getters
 * return their defaults. Getters read live values through NetworkInterface. Setters find the
 * adapter's WMI Win32_NetworkAdapterConfiguration or Win32_NetworkAdapter instance by the same MAC
 * address and invoke WMI methods on it. Errors are traced and swallowed rather than thrown, so
 * callers see a default value or an unchanged setting.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Management;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAdapterSetup
{
    /// <summary>
    /// see/modify windows network settings (ethernet nic adaptors)
    /// </summary>
    public static class NetworkSettings
    {
        // This class/code only deals with the main ethernet interface.  there may be other wireless interfaces
        // or other wired interfaces such as virtual machine interfaces.

        public static event EventHandler<EventArgs> SettingsChangeHandler;
        /// <summary>
        /// Tracer for every error and verbose message in this class.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkSettings", true);
        /// <summary>
        /// Key for every adapter lookup, set by Init through FindFirstNetInterface. Both matchers
        /// compare it to a MAC string with colons removed, and PhysicalAddress.ToString gives
        /// uppercase hex without separators, so it must be stored in that form to match.
        /// </summary>
        public static string MainEthMacAddr { get; private set; }
        /// <summary>
        /// Set to true by Init and not changed anywhere else in this class.
        /// </summary>
        public static bool ConfigEnabled { get; private set; }

        /// <summary>
        /// IPv4 address of the main adapter as dotted text.
        /// </summary>
        public static string Ip
        {
            get
            {
                // Returned unchanged when the adapter is missing, has no IPv4 unicast address, or
                // the lookup throws.
                string ipAddrStr = "0.0.0.0";
                try
                {
                    var ni = GetNetInterface(MainEthMacAddr);
                    if (null == ni)
                    {
                        return ipAddrStr;
                    }
                    // Only the first IPv4 entry counts; IPv6 entries are skipped and any further
                    // IPv4 addresses are ignored.
                    var ipAddr = ni.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (ipAddr != null)
                    {
                        ipAddrStr = ipAddr.Address.ToString();
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
                return ipAddrStr;
            }

            set
            {
                var ipAddrStr = value;
                // Null or blank input is ignored without tracing.
                if (string.IsNullOrWhiteSpace(ipAddrStr))
                {
                    return;
                }
                try
                {
                    // Each set fetches a new WMI object and disposes it afterwards; a missing
                    // adapter is traced and leaves the settings unchanged.
                    using (var networkAdapter = GetMainNetworkAdapterConfiguration())
                    {
                        if (networkAdapter == null)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot set IP addr on this adaptor - WMI config object is not found.");
                            return;
                        }
                        using (var newIP = networkAdapter.GetMethodParameters("EnableStatic"))
                        {
                            newIP["SubnetMask"] = new string[] { Subnet };
                            newIP["IPAddress"] = new string[] { ipAddrStr };
                            networkAdapter.InvokeMethod("EnableStatic", newIP, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
            }
        }

        public static string Router
        {
            get
            {
                string gwAddrStr = "0.0.0.0";
                try
                {
                    var ni = GetNetInterface(MainEthMacAddr);
                    if (null == ni)
                    {
                        return gwAddrStr;
                    }
                    // Gateways that are not IPv4 are skipped, and only the first IPv4 gateway is
                    // reported.
                    var gwAddr = ni.GetIPProperties().GatewayAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (gwAddr != null)
                    {
                        gwAddrStr = gwAddr.Address.ToString();
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
                return gwAddrStr;
            }

            set
            {
                var gwAddrStr = value;
                if (string.IsNullOrWhiteSpace(gwAddrStr))
                {
                    return;
                }
                try
                {
                    using (var networkAdapter = GetMainNetworkAdapterConfiguration())
                    {
                        if (networkAdapter == null)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot set Router addr on this adaptor - WMI config object is not found.");
                            return;
                        }
                        // Replaces the gateway list with this single address; the metric array
                        // holds one entry to pair with it.
                        using (var newGateway = networkAdapter.GetMethodParameters("SetGateways"))
                        {
                            newGateway["DefaultIPGateway"] = new string[] { gwAddrStr };
                            newGateway["GatewayCostMetric"] = new int[] { 1 };
                            networkAdapter.InvokeMethod("SetGateways", newGateway, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
            }
        }

        /// <summary>
        /// IPv4 mask of the same first IPv4 unicast address that Ip reports.
        /// </summary>
        public static string Subnet
        {
            get
            {
                string maskStr = "0.0.0.0";
                try
                {
                    var ni = GetNetInterface(MainEthMacAddr);
                    if (null == ni)
                    {
                        return maskStr;
                    }
                    var ipAddr = ni.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (ipAddr != null && null != ipAddr.IPv4Mask)
                    {
                        maskStr = ipAddr.IPv4Mask.ToString();
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
                return maskStr;
            }

            set
            {
                var maskStr = value;
                if (string.IsNullOrWhiteSpace(maskStr))
                {
                    return;
                }
                try
                {
                    using (var networkAdapter = GetMainNetworkAdapterConfiguration())
                    {
                        if (networkAdapter == null)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot set Subnet mask on this adaptor - WMI config object is not found.");
                            return;
                        }
                        using (var newIP = networkAdapter.GetMethodParameters("EnableStatic"))
                        {
                            newIP["SubnetMask"] = new string[] { maskStr };
                            newIP["IPAddress"] = new string[] { Ip };
                            networkAdapter.InvokeMethod("EnableStatic", newIP, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
            }
        }

        /// <summary>
        /// DNS servers as a space-separated list, or "none".
        /// </summary>
        public static string Dns
        {
            get
            {
                var sB = new StringBuilder("none");
                try
                {
                    var ni = GetNetInterface(MainEthMacAddr);
                    if (null == ni)
                    {
                        return sB.ToString();
                    }
                    // Servers are listed only while DHCP is enabled. With a static configuration,
                    // such as after the DhcpEnabled setter turns DHCP off, the result stays
                    // "none".
                    var dhcp = ni.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
                    if (dhcp)
                    {
                        // Only IPv4 server addresses are kept; if none remain, "none" is returned.
                        var dnsAddrs = ni.GetIPProperties().DnsAddresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToList();
                        if (dnsAddrs.Any())
                        {
                            sB.Clear();
                            // Each address is followed by one space, so two servers give "a b "
                            // with a trailing space.
                            dnsAddrs.ForEach(addr => sB.AppendFormat("{0} ", addr.ToString()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
                return sB.ToString();
            }

            set
            {
                var dnsPrimary = value;
                if (string.IsNullOrWhiteSpace(dnsPrimary))
                {
                    return;
                }
                try
                {
                    using (var networkAdapter = GetMainNetworkAdapterConfiguration())
                    {
                        if (networkAdapter == null)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot set DNS on this adaptor - WMI config object is not found.");
                            return;
                        }
                        using (var dns = networkAdapter.GetMethodParameters("SetDNSServerSearchOrder"))
                        {
                            // The value is split on single spaces into the ordered server list,
                            // the same space-separated form the getter produces.
                            dns["DNSServerSearchOrder"] = dnsPrimary.Split(' ');
                            networkAdapter.InvokeMethod("SetDNSServerSearchOrder", dns, null);
                            // Raises SettingsChangeHandler directly, right after the DNS list is
                            // written.
                            AddressChangedCallback(null, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
            }
        }

        /// <summary>
        /// True when IPv4 DHCP is on for the main adapter; false when it is off, when the adapter
        /// is missing, or when the read throws.
        /// </summary>
        public static bool DhcpEnabled
        {
            get
            {
                var isEnabled = false;
                try
                {
                    var ni = GetNetInterface(MainEthMacAddr);
                    if (null == ni)
                    {
                        return false;
                    }
                    isEnabled = ni.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
                return isEnabled;
            }

            set
            {
                // Reading first makes a repeat of the current state a no-op. Because a missing
                // adapter reads as false, setting false then returns before any WMI lookup.
                var cur = DhcpEnabled;
                if (value == cur)
                {
                    return;
                }
                try
                {
                    using (var networkAdapter = GetMainNetworkAdapterConfiguration())
                    {
                        if (networkAdapter == null)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot enable DHCP on this adaptor - WMI config object is not found.");
                            return;
                        }
                        if (value)
                        {
                            // Turning DHCP on also calls SetDNSServerSearchOrder with no argument
                            // list, after address assignment has been switched.
                            networkAdapter.InvokeMethod("EnableDHCP", null);
                            networkAdapter.InvokeMethod("SetDNSServerSearchOrder", null);
                        }
                        else
                        {
                            // Turning DHCP off assigns the fixed static address and mask written
                            // here, not the values last obtained from DHCP; the gateway and DNS
                            // are not touched.
                            using (var newGateway = networkAdapter.GetMethodParameters("EnableStatic"))
                            {
                                newGateway["SubnetMask"] = new string[] { "255.255.255.0" };
                                newGateway["IPAddress"] = new string[] { "192.168.1.253" };
                                networkAdapter.InvokeMethod("EnableStatic", newGateway, null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Link enabled state, taken from the NetEnabled property of the adapter's
        /// Win32_NetworkAdapter instance.
        /// </summary>
        public static bool AdapterEnabled
        {
            get
            {
                try
                {
                    using (var networkAdapter = GetMainNetworkAdapterProperties())
                    {
                        if (networkAdapter == null)
                        {
                            return false;
                        }
                        // A null NetEnabled is treated as disabled rather than cast, which would
                        // throw.
                        return networkAdapter.GetPropertyValue("NetEnabled") != null
                                    && (bool)networkAdapter.GetPropertyValue("NetEnabled");
                    }
                }
                catch (Exception)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Could not get state!");
                    return false;
                }
            }

            set
            {
                // The outer check compares against the getter. The inner one re-reads NetEnabled
                // on the freshly fetched object before calling Enable or Disable, so if the state
                // already matches by then, no method is invoked.
                var cur = AdapterEnabled;
                if (value == cur)
                {
                    return;
                }
                try
                {
                    using (var networkAdapter = GetMainNetworkAdapterProperties())
                    {
                        if (networkAdapter == null)
                        {
                            return;
                        }
                        if (networkAdapter.GetPropertyValue("NetEnabled") != null)
                        {
                            var curVal = (bool)networkAdapter.GetPropertyValue("NetEnabled");
                            if (value != curVal)
                            {
                                networkAdapter.InvokeMethod(value ? "Enable" : "Disable", null);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Could not set state!");
                }
            }
        }

        /// <summary>
        /// Console diagnostic dump. With all set, it writes every instance of both WMI classes in
        /// MOF text and returns before the interface list. Otherwise it writes the main adapter's
        /// two WMI objects, then one line per network interface. An error while dumping is traced,
        /// and the interface list still follows.
        /// </summary>
        internal static void PrintState(bool all = false)
        {
            try
            {
                if (all)
                {
                    using (ManagementObjectCollection mObjectCollection = GetManagementObjects("Win32_NetworkAdapterConfiguration"))
                    {
                        var localAdapters = mObjectCollection.Cast<ManagementObject>();
                        localAdapters.ToList().ForEach(o => Console.WriteLine(o.GetText(TextFormat.Mof)));
                    }
                    Console.WriteLine("************************************************");
                    using (ManagementObjectCollection mObjectCollection = GetManagementObjects("Win32_NetworkAdapter"))
                    {
                        var localAdapters = mObjectCollection.Cast<ManagementObject>();
                        localAdapters.ToList().ForEach(o => Console.WriteLine(o.GetText(TextFormat.Mof)));
                    }
                    return;
                }
                else
                {
                    using (var networkAdapter = GetMainNetworkAdapterProperties())
                    {
                        if (networkAdapter != null)
                        {
                            Console.WriteLine("Properties:  {0}", networkAdapter.GetText(TextFormat.Mof));
                        }
                    }
                    using (var networkAdapter = GetMainNetworkAdapterConfiguration())
                    {
                        if (networkAdapter != null)
                        {
                            Console.WriteLine("Config:  {0}", networkAdapter.GetText(TextFormat.Mof));
                        }
                    }
                }
            }
            catch (Exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "PrintState error!");
            }
            foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                Console.WriteLine("{0}, {1}, {2}", iface.NetworkInterfaceType, iface.OperationalStatus, iface.Description);
            }
        }

        /// <summary>
        /// Finds the main adapter among Win32_NetworkAdapterConfiguration instances, or null when
        /// none matches the MAC address; callers dispose the returned object.
        /// </summary>
        private static ManagementObject GetMainNetworkAdapterConfiguration()
        {
            using (ManagementObjectCollection mObjectCollection = GetManagementObjects("Win32_NetworkAdapterConfiguration"))
            {
                return FindMainNetworkAdapterObject(mObjectCollection);
            }
        }

        /// <summary>
        /// Same lookup over Win32_NetworkAdapter instances, used for the enable state and for
        /// printing.
        /// </summary>
        private static ManagementObject GetMainNetworkAdapterProperties()
        {
            using (ManagementObjectCollection mObjectCollection = GetManagementObjects("Win32_NetworkAdapter"))
            {
                return FindMainNetworkAdapterObject(mObjectCollection);
            }
        }

        /// <summary>
        /// Returns the first instance whose MACAddress, with colons removed, equals MainEthMacAddr;
        /// for example "AA:BB:CC:DD:EE:FF" is compared as "AABBCCDDEEFF". Instances without a MAC
        /// address are skipped before the cast, and a null MainEthMacAddr matches nothing.
        /// </summary>
        private static ManagementObject FindMainNetworkAdapterObject(ManagementObjectCollection obColl)
        {
            var localAdapters = obColl.Cast<ManagementObject>();
            var mainEthernet = localAdapters.FirstOrDefault(
                                    mob => string.IsNullOrWhiteSpace(mob.GetPropertyValue("MACAddress") as string)
                                         ? false
                                         : ((string)mob.GetPropertyValue("MACAddress")).Replace(":", "") == MainEthMacAddr);
            return mainEthernet;
        }

        /// <summary>
        /// Enumerates all instances of the named WMI class on the local machine.
        /// </summary>
        private static ManagementObjectCollection GetManagementObjects(string wmiClassString)
        {
            using (var managementClass = new ManagementClass(wmiClassString))
            {
                return managementClass.GetInstances();
            }
        }

        // @note: no exceptions allowed for this function
        public static void Init()
        {
            // Must run before the properties return real values. Events are hooked before the MAC
            // address is looked up, so an early callback just finds no adapter. Calling Init again
            // adds the callbacks a second time, so each change would raise SettingsChangeHandler
            // once per call. A failed lookup is only traced.
            ConfigEnabled = true;
            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
            NetworkChange.NetworkAvailabilityChanged += AvailabilityChangedCallback;
            if (!FindFirstNetInterface())
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Error, cannot find the main ethernet interface!");
            }
        }

        /// <summary>
        /// Handler for NetworkChange.NetworkAddressChanged, also called directly by the Dns setter;
        /// it traces the current Ip and notifies subscribers every time.
        /// </summary>
        private static void AddressChangedCallback(object sender, EventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Network address changed.");
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Network address is {0}", Ip);
            // Copying the delegate first keeps an unsubscribe on another thread from leaving a
            // null between the check and the call. Subscribers get a null sender and a new
            // EventArgs.
            var eventHandler = SettingsChangeHandler;
            if (eventHandler != null) eventHandler(null, new EventArgs());
        }

        /// <summary>
        /// Unlike the address handler, this one notifies subscribers only when the main adapter is
        /// found.
        /// </summary>
        private static void AvailabilityChangedCallback(object sender, EventArgs e)
        {
            var ni = GetNetInterface(MainEthMacAddr);
            if (ni != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Network availability changed.");
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Network is {0} {1}", ni.OperationalStatus, AdapterEnabled);
                var eventHandler = SettingsChangeHandler;
                if (eventHandler != null) eventHandler(null, new EventArgs());
            }
        }

        /// <summary>
        /// Finds an Ethernet-type interface whose physical address equals the given MAC with colons
        /// removed. It returns null for null input, for no match, or on an error. Wireless
        /// interfaces are never matched, and a lowercase input would not match the uppercase form
        /// of PhysicalAddress.ToString.
        /// </summary>
        public static NetworkInterface GetNetInterface(string macAddressMatch)
        {
            if (null == macAddressMatch)
            {
                return null;
            }
            NetworkInterface n = null;
            try
            {
                var electedNetInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet).ToList();
                if (electedNetInterfaces.Any())
                {
                    n = electedNetInterfaces.FirstOrDefault(nx => nx.GetPhysicalAddress().ToString() == macAddressMatch.Replace(":", string.Empty));
                }
            }
            catch (Exception)
            {
                n = null;
            }
            return n;
        }

        /// <summary>
        /// Asks the host network info singleton for the main MAC address and stores it, returning
        /// true only when a non-blank value comes back. A blank result is still stored. On an
        /// exception the previous MainEthMacAddr is kept and false is returned.
        /// </summary>
        private static bool FindFirstNetInterface()
        {
            try
            {
                MainEthMacAddr = Singleton<PRIRORA.TalbeVik.Networking.HostNetworkInfo>.Instance.GetMainMacAddress();
                return !string.IsNullOrWhiteSpace(MainEthMacAddr) ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves a host name, or the local machine's name when empty, and keeps only addresses
        /// of the given family, IPv4 by default. It returns an empty array when the name resolves
        /// but has no such address, and null when resolution throws, so callers must handle both.
        /// </summary>
        public static IPAddress[] GetHostIpAddresses(string hostStr = "", AddressFamily af = AddressFamily.InterNetwork)
        {
            IPAddress[] ipAddrList = null;
            try
            {
                // Default is host name.
                if (string.IsNullOrEmpty(hostStr))
                {
                    hostStr = System.Net.Dns.GetHostName();
                }
                // Get host related information based on
                // host name...
                IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(hostStr);
                // Can be one or more IP Address related to
                // the host metioned...
                ipAddrList = ipEntry.AddressList.ToList().Where(i => i.AddressFamily == af).ToArray();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetHostIPAddresses: exception '{0}' when trying to get address for '{1}'", ex.Message, hostStr);
                ipAddrList = null;
            }
            return ipAddrList;
        }

        // Verify is IP address actually valid, rather than just syntax correct
        public static bool IpAddrStringIsValid(string ipAddrStr)
        {
            if (string.IsNullOrWhiteSpace(ipAddrStr))
            {
                return false;
            }
            var octets = ipAddrStr.Split('.');
            if (octets.Count() != 4)
            {
                // Failed syntax rule
                return false;
            }
            // We MUST have 4 octets that are all digits, and are 0-255
            foreach (var octet in octets)
            {
                int oct;
                if (!int.TryParse(octet, out oct))
                {
                    return false;
                }
                if (oct < 0 || oct > 255)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
