/*
 * Reads and changes the IPv4 settings and enabled state of one chosen Ethernet adapter, picked by
 * the MAC address stored in MainEthMacAddr, and relays network change events to subscribers.
 * Initialize must run first: it fills MainEthMacAddr, and until then every getter returns its
 * default and every setter finds no adapter. Getters read live data through
 * System.Net.NetworkInformation, while setters and the enabled state go through the WMI adapter
 * classes, so a value just written may not show up in a getter until the OS applies it. Errors are
 * traced and swallowed, never thrown to callers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Management;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.Networking;


namespace PRIRORA.ConnectivityDiscoveryLib
{
   public static class NetworkSettings
   {
      /// <summary>
      /// Raised with a null sender both for OS address or availability changes and after DNS
      /// servers are set through the DnsServers setter.
      /// </summary>
      public static event EventHandler<EventArgs> NetworkChanged;

      private static readonly SeverityTraceSource trace = new SeverityTraceSource("NetworkSettings", true);

      /// <summary>
      /// MAC address of the adapter that every property works on, set only by
      /// FindMainEthernetInterface; while it is null, GetNetworkInterface returns null and the
      /// getters fall back to their defaults.
      /// </summary>
      private static string mainEthMacAddr;
      public static string MainEthMacAddr
      {
         get => mainEthMacAddr;
         private set => mainEthMacAddr = value;
      }

      /// <summary>
      /// True only after Initialize has found a non-blank main MAC address; nothing in this class
      /// reads it.
      /// </summary>
      private static bool configEnabled;
      public static bool ConfigEnabled
      {
         get => configEnabled;
         private set => configEnabled = value;
      }

      public static string IpAddress
      {
         get
         {
            // Returned unchanged when there is no main interface, no IPv4 unicast address, or an
            // exception.
            string returned = "0.0.0.0";
            try
            {
               NetworkInterface mainInterface = GetNetworkInterface(MainEthMacAddr);
               if (mainInterface == null)
                  return returned;
               UnicastIPAddressInformationCollection uniIpAdrInfoColl = mainInterface.GetIPProperties().UnicastAddresses;
               // Takes the first IPv4 unicast address and skips IPv6 entries; any further IPv4
               // addresses on the adapter are ignored.
               UnicastIPAddressInformation networkAddress = uniIpAdrInfoColl.FirstOrDefault(IsIPv4Unicast);
               if (networkAddress != null)
               {
                  returned = networkAddress.Address.ToString();
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            return returned;
         }
         set
         {
            // Blank input is ignored; any other string goes to WMI as is, with no
            // IsValidIPv4Address check.
            string ipAddress = value;
            if (string.IsNullOrWhiteSpace(ipAddress))
               return;
            try
            {
               using (ManagementObject objMO = GetAdapterConfiguration())
               {
                  if (objMO == null)
                  {
                     trace.TraceEvent(TraceEventType.Error, 0, "Cannot set IP addr on this adaptor - WMI config object is not found.");
                     return;
                  }
                  using (ManagementBaseObject objdns = objMO.GetMethodParameters("EnableStatic"))
                  {
                     objdns["SubnetMask"] = new string[] { SubnetMask };
                     objdns["IPAddress"] = new string[] { ipAddress };
                     using (ManagementBaseObject result = objMO.InvokeMethod("EnableStatic", objdns, null))
                     {
                        // A nonzero WMI ReturnValue is only traced. This is the only setter that
                        // checks the result code.
                        uint code = Convert.ToUInt32(result["ReturnValue"]);
                        if (code != 0)
                           trace.TraceEvent(TraceEventType.Error, 0, "Setting IP addr {0} failed with result code {1}.", ipAddress, code);
                     }
                  }
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
         }
      }


      public static string Gateway
      {
         get
         {
            string returned = "0.0.0.0";
            try
            {
               NetworkInterface mainInterface = GetNetworkInterface(MainEthMacAddr);
               if (mainInterface == null)
                  return returned;
               GatewayIPAddressInformationCollection gatewInfoColl = mainInterface.GetIPProperties().GatewayAddresses;
               // Only the first IPv4 gateway is reported, as with the address getter.
               GatewayIPAddressInformation networkGateway = gatewInfoColl.FirstOrDefault(IsIPv4Gateway);
               if (networkGateway != null)
               {
                  returned = networkGateway.Address.ToString();
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            return returned;
         }
         set
         {
            string gateway = value;
            if (string.IsNullOrWhiteSpace(gateway))
               return;
            try
            {
               using (ManagementObject objMO = GetAdapterConfiguration())
               {
                  if (objMO == null)
                  {
                     trace.TraceEvent(TraceEventType.Error, 0, "Cannot set Router addr on this adaptor - WMI config object is not found.");
                     return;
                  }
                  using (ManagementBaseObject objdns = objMO.GetMethodParameters("SetGateways"))
                  {
                     objdns["DefaultIPGateway"] = new string[] { gateway };
                     // One gateway with a metric of 1 replaces the gateway list; the WMI result is
                     // not inspected.
                     objdns["GatewayCostMetric"] = new int[] { 1 };
                     objMO.InvokeMethod("SetGateways", objdns, null);
                  }
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
         }
      }


      public static string SubnetMask
      {
         get
         {
            string returned = "0.0.0.0";
            try
            {
               NetworkInterface mainInterface = GetNetworkInterface(MainEthMacAddr);
               if (mainInterface == null)
                  return returned;
               UnicastIPAddressInformationCollection uniIpAdrInfoColl = mainInterface.GetIPProperties().UnicastAddresses;
               // The mask comes from the same first IPv4 unicast entry that the IpAddress getter
               // uses, so the address and mask belong together.
               UnicastIPAddressInformation networkAddress = uniIpAdrInfoColl.FirstOrDefault(IsIPv4MaskAddress);
               if (networkAddress != null && networkAddress.IPv4Mask != null)
               {
                  returned = networkAddress.IPv4Mask.ToString();
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            return returned;
         }
         set
         {
            string addrMask = value;
            if (string.IsNullOrWhiteSpace(addrMask))
               return;
            try
            {
               using (ManagementObject objMO = GetAdapterConfiguration())
               {
                  if (objMO == null)
                  {
                     trace.TraceEvent(TraceEventType.Error, 0, "Cannot set Subnet mask on this adaptor - WMI config object is not found.");
                     return;
                  }
                  using (ManagementBaseObject objdns = objMO.GetMethodParameters("EnableStatic"))
                  {
                     objdns["SubnetMask"] = new string[] { addrMask };
                     objdns["IPAddress"] = new string[] { IpAddress };
                     objMO.InvokeMethod("EnableStatic", objdns, null);
                  }
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
         }
      }


      public static string DnsServers
      {
         get
         {
            // Stays "none" unless DHCP is on and at least one IPv4 DNS server is listed. With
            // static configuration, "none" is reported even if servers are set.
            StringBuilder dns = new StringBuilder("none");
            List<IPAddress> dnses;
            try
            {
               NetworkInterface mainInterface = GetNetworkInterface(MainEthMacAddr);
               if (mainInterface == null)
                  return dns.ToString();
               bool fromDhcp = mainInterface.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
               if (fromDhcp)
               {
                  IPAddressCollection dnsAddressColl = mainInterface.GetIPProperties().DnsAddresses;
                  dnses = dnsAddressColl.Where(IsIPv4Address).ToList();
                  if (dnses.Any())
                  {
                     dns.Clear();
                     // Each server is followed by one space, so two servers give two entries, each
                     // with a trailing space, including the last.
                     dnses.ForEach(x => dns.AppendFormat("{0} ", x.ToString()));
                  }
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            return dns.ToString();
         }
         set
         {
            string dnses = value;
            if (string.IsNullOrWhiteSpace(dnses))
               return;
            try
            {
               using (ManagementObject objMO = GetAdapterConfiguration())
               {
                  if (objMO == null)
                  {
                     trace.TraceEvent(TraceEventType.Error, 0, "Cannot set DNS on this adaptor - WMI config object is not found.");
                     return;
                  }
                  using (ManagementBaseObject objdns = objMO.GetMethodParameters("SetDNSServerSearchOrder"))
                  {
                     // Entries are split on single spaces with no trimming, so two entries
                     // separated by one space become a two-element search order. Extra or trailing
                     // spaces give empty elements that are passed to WMI.
                     objdns["DNSServerSearchOrder"] = dnses.Split(' ');
                     objMO.InvokeMethod("SetDNSServerSearchOrder", objdns, null);
                     // The handler is called directly, so NetworkChanged subscribers learn of the
                     // DNS change even if the OS raises no address change event.
                     OnNetworkAddressChanged(null, null);
                  }
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
         }
      }


      public static bool DhcpEnabled
      {
         get
         {
            bool returned = false;
            try
            {
               NetworkInterface mainInterface = GetNetworkInterface(MainEthMacAddr);
               // A missing main interface reads as DHCP off, so setting false when no interface is
               // found returns early without any WMI call.
               if (mainInterface == null)
                  return false;
               returned = mainInterface.GetIPProperties().GetIPv4Properties().IsDhcpEnabled;
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            return returned;
         }
         set
         {
            bool dhcpon = value;
            // Returns early when the requested state equals the current one, so no WMI call is
            // made just to repeat the mode.
            bool currentDhcp = DhcpEnabled;
            if (dhcpon == currentDhcp)
               return;
            try
            {
               using (ManagementObject objMO = GetAdapterConfiguration())
               {
                  if (objMO == null)
                  {
                     trace.TraceEvent(TraceEventType.Error, 0, "Cannot enable DHCP on this adaptor - WMI config object is not found.");
                     return;
                  }
                  if (dhcpon)
                  {
                     objMO.InvokeMethod("EnableDHCP", null);
                     // Calling with null parameters clears the DNS search order, so DNS servers
                     // can come from DHCP.
                     objMO.InvokeMethod("SetDNSServerSearchOrder", null);
                  }
                  else
                  {
                     using (ManagementBaseObject objdns = objMO.GetMethodParameters("EnableStatic"))
                     {
                        // Turning DHCP off applies this fixed mask and address, not the adapter's
                        // current values; callers set IpAddress and SubnetMask afterwards if they
                        // need other values.
                        objdns["SubnetMask"] = new string[] { "255.255.255.0" };
                        objdns["IPAddress"] = new string[] { "192.168.1.253" };
                        objMO.InvokeMethod("EnableStatic", objdns, null);
                     }
                  }
               }
            }
            catch (Exception ex)
            {
               trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
         }
      }


      public static bool AdapterEnabled
      {
         get
         {
            try
            {
               // Reads Win32_NetworkAdapter rather than the configuration class, because
               // NetEnabled lives there.
               using (ManagementObject mo = GetNetworkAdapter())
               {
                  if (mo == null)
                     return false;
                  if (mo.GetPropertyValue("NetEnabled") != null)
                     return (bool)mo.GetPropertyValue("NetEnabled");
                  return false;
               }
            }
            catch (Exception)
            {
               trace.TraceEvent(TraceEventType.Error, 0, "Could not get state!");
               // A missing adapter, a null NetEnabled value, or any WMI error all read as
               // disabled.
               return false;
            }
         }
         set
         {
            bool state = value;
            // The first comparison goes through the getter, so WMI errors there count as disabled.
            // The adapter is then fetched again, and the state is checked again on that object
            // before Enable or Disable is called.
            bool currentState = AdapterEnabled;
            if (state == currentState)
               return;
            try
            {
               using (ManagementObject mo = GetNetworkAdapter())
               {
                  if (mo == null)
                     return;
                  if (mo.GetPropertyValue("NetEnabled") != null)
                  {
                     bool connct = (bool)mo.GetPropertyValue("NetEnabled");
                     if (state != connct)
                        mo.InvokeMethod(state ? "Enable" : "Disable", null);
                  }
               }
            }
            catch (Exception)
            {
               trace.TraceEvent(TraceEventType.Error, 0, "Could not set state!");
            }
         }
      }

      /// <summary>
      /// With printAll, every instance of both WMI adapter classes is printed in MOF text. Without
      /// it, only the main adapter's objects are printed, followed by a one-line summary of each
      /// interface from NetworkInterface.
      /// </summary>
      internal static void PrintState(bool printAll = false)
      {
         try
         {
            if (printAll)
            {
               using (ManagementObjectCollection moCollection = GetInstances("Win32_NetworkAdapterConfiguration"))
               {
                  IEnumerable<ManagementObject> PrintConfig = moCollection.Cast<ManagementObject>();
                  PrintConfig.ToList().ForEach(PrintConfiguration);
               }
               Console.WriteLine(@"************************************************");
               using (ManagementObjectCollection moCollection = GetInstances("Win32_NetworkAdapter"))
               {
                  IEnumerable<ManagementObject> adaptcfg = moCollection.Cast<ManagementObject>();
                  adaptcfg.ToList().ForEach(PrintAdapter);
               }
               // This early return skips the interface summary below, so that summary appears only
               // when printAll is false or an exception was caught.
               return;
            }
            else
            {
               using (ManagementObject moNetAdapter = GetNetworkAdapter())
               {
                  if (moNetAdapter != null)
                     Console.WriteLine("Properties:  {0}", moNetAdapter.GetText(TextFormat.Mof));
               }
               using (ManagementObject moNetAdapterCfg = GetAdapterConfiguration())
               {
                  if (moNetAdapterCfg != null)
                     Console.WriteLine("Config:  {0}", moNetAdapterCfg.GetText(TextFormat.Mof));
               }
            }
         }
         catch (Exception)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "PrintState error!");
         }
         // Runs outside the try, so an exception here reaches the caller.
         NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
         foreach (NetworkInterface network in networks)
            Console.WriteLine("{0}, {1}, {2}", network.NetworkInterfaceType, network.OperationalStatus, network.Description);
      }

      /// <summary>
      /// Returns the Win32_NetworkAdapterConfiguration instance whose MAC matches the main adapter,
      /// or null. The collection it came from is disposed before the object is used.
      /// </summary>
      private static ManagementObject GetAdapterConfiguration()
      {
         using (ManagementObjectCollection moCollection = GetInstances("Win32_NetworkAdapterConfiguration"))
         {
            return FindMainAdapter(moCollection);
         }
      }

      private static ManagementObject GetNetworkAdapter()
      {
         using (ManagementObjectCollection moCollection = GetInstances("Win32_NetworkAdapter"))
         {
            return FindMainAdapter(moCollection);
         }
      }

      /// <summary>
      /// Picks the first object that passes IsMainAdapter, so with duplicate MAC matches the one
      /// WMI lists first wins.
      /// </summary>
      private static ManagementObject FindMainAdapter(ManagementObjectCollection collection)
      {
         IEnumerable<ManagementObject> objNetAdapters = collection.Cast<ManagementObject>();
         ManagementObject objMO = objNetAdapters.FirstOrDefault(IsMainAdapter);
         return objMO;
      }

      /// <summary>
      /// Queries every instance of the named WMI class. Disposing the ManagementClass does not
      /// invalidate the returned collection, which the caller disposes.
      /// </summary>
      private static ManagementObjectCollection GetInstances(string className)
      {
         ManagementClass mgmtObj = null;
         ManagementObjectCollection moCollection;
         using (mgmtObj = new ManagementClass(className))
            moCollection = mgmtObj.GetInstances();
         return moCollection;
      }

      /// <summary>
      /// The handlers are attached before the MAC lookup and stay attached even if the lookup
      /// fails. Each call attaches them again, so calling twice raises NetworkChanged twice per OS
      /// event.
      /// </summary>
      public static void Initialize()
      {
         NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
         NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
         if (!FindMainEthernetInterface())
         {
            trace.TraceEvent(TraceEventType.Error, 0, "Error, cannot find the main ethernet interface!");
            return;
         }
         ConfigEnabled = true;
      }


      private static void OnNetworkAddressChanged(object sender, EventArgs e)
      {
         trace.TraceEvent(TraceEventType.Verbose, 0, "Network address changed.");
         trace.TraceEvent(TraceEventType.Verbose, 0, "Network address is {0}", IpAddress);

         // Copying the delegate to a local keeps a subscriber that detaches between the null check
         // and the call from causing a null reference.
         EventHandler<EventArgs> masterHandler = NetworkChanged;
         if (masterHandler != null)
            masterHandler(null, new EventArgs());
      }

      private static void OnNetworkAvailabilityChanged(object sender, EventArgs e)
      {
         trace.TraceEvent(TraceEventType.Verbose, 0, "Network availability changed.");
         // The null-conditional operator prints an empty status when no main interface is found.
         // AdapterEnabled makes a further WMI query on each event.
         trace.TraceEvent(TraceEventType.Verbose, 0, "Network is {0} {1}", GetNetworkInterface(MainEthMacAddr)?.OperationalStatus, AdapterEnabled);

         EventHandler<EventArgs> masterHandler = NetworkChanged;
         if (masterHandler != null)
            masterHandler(null, new EventArgs());
      }

      /// <summary>
      /// Only Ethernet-type interfaces are searched, so a matching MAC on a wireless or other
      /// interface is not found.
      /// </summary>
      public static NetworkInterface GetNetworkInterface(string macAddress)
      {
         if (macAddress == null)
            return null;
         NetworkInterface firstInterface = null;
         try
         {
            NetworkInterface[] netInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            IEnumerable<NetworkInterface> primary = netInterfaces.Where(IsEthernet);
            if (primary.Any())
               firstInterface = primary.First(x => x.GetPhysicalAddress().ToString() == macAddress.Replace(":", string.Empty));
         }
         catch (Exception)
         {
            firstInterface = null;
         }
         return firstInterface;
      }

      private static bool FindMainEthernetInterface()
      {
         try
         {
            // The main MAC comes from the HostNetworkInfo singleton. A blank result or an
            // exception makes Initialize leave ConfigEnabled false.
            MainEthMacAddr = Singleton<HostNetworkInfo>.Instance.GetMainMacAddress();
            return !string.IsNullOrWhiteSpace(MainEthMacAddr);
         }
         catch (Exception)
         {
            return false;
         }
      }

      /// <summary>
      /// An empty host name means the local machine. Results are filtered by family, which is IPv4
      /// by default, so a host with only IPv6 addresses gives an empty array, while a failed lookup
      /// gives null.
      /// </summary>
      public static IPAddress[] GetHostIPAddresses(string hostName = "", AddressFamily addressFamily = AddressFamily.InterNetwork)
      {
         IPAddress[] resolvedAddr = null;
         try
         {
            if (string.IsNullOrEmpty(hostName))
               hostName = Dns.GetHostName();
            resolvedAddr = Dns.GetHostEntry(hostName).AddressList;
            List<IPAddress> lstAddr = resolvedAddr.ToList();
            resolvedAddr = lstAddr.Where(x => x.AddressFamily == addressFamily).ToArray();
         }
         catch (Exception ex)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "GetHostIPAddresses: exception '{0}' when trying to get address for '{1}'", ex.Message, hostName);
            resolvedAddr = null;
         }
         return resolvedAddr;
      }

      public static bool IsValidIPv4Address(string address)
      {
         if (string.IsNullOrWhiteSpace(address))
            return false;
         string[] networkNumbers = address.Split('.');
         if (networkNumbers.Count() != 4)
            return false;
         foreach (string num in networkNumbers)
         {
            int intValue = 0;
            // int.TryParse with default settings also accepts surrounding whitespace, a leading
            // sign and leading zeros, so parts like " 7", "+7" and "007" pass.
            if (!int.TryParse(num, out intValue))
               return false;
            if (intValue < 0 || intValue > 255)
               return false;
         }
         return true;
      }

      // quick lambda helpers
      private static bool IsIPv4Unicast(UnicastIPAddressInformation info) { return info.Address.AddressFamily == AddressFamily.InterNetwork; }
      private static bool IsIPv4Gateway(GatewayIPAddressInformation info) { return info.Address.AddressFamily == AddressFamily.InterNetwork; }
      /// <summary>
      /// Same test as IsIPv4Unicast; used by the mask getter.
      /// </summary>
      private static bool IsIPv4MaskAddress(UnicastIPAddressInformation info) { return info.Address.AddressFamily == AddressFamily.InterNetwork; }
      private static bool IsIPv4Address(IPAddress address) { return address.AddressFamily == AddressFamily.InterNetwork; }
      private static void PrintConfiguration(ManagementObject mo) { Console.WriteLine(mo.GetText(TextFormat.Mof)); }
      private static void PrintAdapter(ManagementObject mo) { Console.WriteLine(mo.GetText(TextFormat.Mof)); }
      /// <summary>
      /// Strips colons from the WMI MACAddress and compares it with MainEthMacAddr as stored, so
      /// the match depends on MainEthMacAddr already being colon-free and in the same letter case.
      /// Adapters with no MAC never match.
      /// </summary>
      private static bool IsMainAdapter(ManagementObject mo) { return !string.IsNullOrWhiteSpace(mo.GetPropertyValue("MACAddress") as string) && ((string)mo.GetPropertyValue("MACAddress")).Replace(":", "") == MainEthMacAddr; }
      private static bool IsEthernet(NetworkInterface networkInterface) { return networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet; }
   }
}
