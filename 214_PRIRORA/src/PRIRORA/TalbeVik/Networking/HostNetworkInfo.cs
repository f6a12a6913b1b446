/*
 * Works out the host's main IPv4 and MAC address, caches both under one lock, and refreshes them
 * whenever Windows reports a network address change. Refreshing first asks WMI for an adapter
 * whose description starts with a fixed prefix. If one is found, its MAC picks the connected
 * interface whose first external IPv4 becomes the main address. If none is found, the first DNS
 * IPv4 for the machine name is mapped back to an interface's MAC. Either path falls back to
 * loopback and a fixed MAC string. The main-address event fires only when the IP actually changes,
 * and an optional step renames the machine in the registry from the MAC.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.Networking
{
    public class HostNetworkInfo : Singleton<HostNetworkInfo>, ConnectionInfo
    {
        public event EventHandler MainIpAddressChange;

        /// <summary>
        /// Refreshes lazily. Every refresh path assigns an address, at least loopback, so later
        /// calls return the cache until a network change refreshes it.
        /// </summary>
        public string GetMainIpAddress()
        {
            lock (syncRoot)
            {
                if (string.IsNullOrWhiteSpace(mainIpAddress))
                {
                    UpdateMainAddresses();
                }

                return mainIpAddress;
            }
        }

        public bool MacAddressIsLocal(string macAddress) 
        {
            return  MacAddressHelper.IsMacAddressPresent(macAddress);
        }

        /// <summary>
        /// Runs only on Windows Embedded when the machine name equals "L500", ignoring case. For
        /// example, the MAC "001B21AABBCC" keeps its last four characters and becomes "LIVE-BBCC".
        /// </summary>
        public void SetHostName() 
        {
            if (ProcessUtil.IsRunningOnWindowsEmbedded && Environment.MachineName.Equals("L500", StringComparison.InvariantCultureIgnoreCase))
            {
                string mainMacAddress = GetMainMacAddress();
                if (mainMacAddress == null)
                {
                    log.TraceEvent(TraceEventType.Error,0, "Failed to get mac address");
                    return;
                }

                mainMacAddress = mainMacAddress.Substring(mainMacAddress.Length - 4, 4);
                mainMacAddress = "LIVE-" + mainMacAddress;

               log.TraceEvent(TraceEventType.Information, 0, "New name: {0}", mainMacAddress);
                WriteHostName(mainMacAddress);
            }
        }

        public string GetMainMacAddress()
        {
            lock (syncRoot)
            {
                if (string.IsNullOrWhiteSpace(mainMacAddress))
                {
                    UpdateMainAddresses();
                }

                return mainMacAddress;
            }
        }

        /// <summary>
        /// The same literal that UpdateNonEmbeddedMainIpAddress assigns as its default MAC.
        /// </summary>
        public string GetFallbackMacAddress() 
        {
            return "00bad0add000";
        }

        /// <summary>
        /// Compared as a prefix of the WMI Description property, so model suffixes still match.
        /// </summary>
        private const string EmbeddedAdapterDescription = "Intel(R) 82574L";  
        private string mainMacAddress;
        private string mainIpAddress;
        private readonly Object syncRoot = new Object();
        private static readonly SeverityTraceSource log = new SeverityTraceSource("HostNetworkInfo",SourceLevels.Information,true,false);

        public HostNetworkInfo()
        {
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        /// <summary>
        /// Callers must hold syncRoot. All three callers (the two getters and the change handler)
        /// take it before calling. A WMI match selects the embedded path and stores its MAC first,
        /// because that path looks up the interface by mainMacAddress.
        /// </summary>
        private void UpdateMainAddresses()
        {
            var macAddress = GetMacAddress();
            if (macAddress != null)
            {
                this.mainMacAddress = macAddress;
                UpdateEmbeddedMainIpAddress();
            }
            else
            {
                UpdateNonEmbeddedMainIpAddress();
            }
        }

        private void UpdateEmbeddedMainIpAddress()
        {
            try
            {
                // Loopback is assigned before the search, so it remains the result when no
                // interface matches or none has a suitable IPv4 address.
                mainIpAddress = IPAddress.Loopback.ToString();
                var validInterfaces = MacAddressHelper.GetConnectedInterfaces();
                var nic = validInterfaces.ToList().Find(HasMainMacAddress);
                if (nic != null)
                {
                    var ips = nic.GetIPProperties().UnicastAddresses;
                    // Takes the first unicast IPv4 address that is not 127.0.0.1. Other
                    // loopback-range or link-local addresses are not excluded.
                    var main = ips.Select(GetAddress).FirstOrDefault(IsExternalIpV4);
                    if (main != null)
                    {
                        mainIpAddress = main.ToString();
                    }
                }
            }
            catch (Exception e)
            {
               log.TraceEvent(TraceEventType.Error,0, "UpdateEmbeddedMainIpAddress exception {0}", e);
                mainIpAddress = IPAddress.Loopback.ToString();
            }
        }

        private void UpdateNonEmbeddedMainIpAddress()
        {
            // The defaults are set before the try block, so an exception anywhere below leaves
            // loopback and the fallback MAC in place.
            mainIpAddress = IPAddress.Loopback.ToString();
            mainMacAddress = "00bad0add000";
            try
             {
                // Uses the first IPv4 address DNS returns for the machine name. If there is none,
                // loopback is looked up instead.
                var ip = GetHostIpV4Addresses().FirstOrDefault() ?? IPAddress.Loopback;
                var physicalAddress = GetMacAddressForIp(ip);

                // When no connected interface holds the address, the IP stays loopback and only
                // the MAC comes from the helper.
                if (physicalAddress == null)
                {
                    log.TraceEvent(TraceEventType.Information,0, "UpdateNonEmbeddedMainIpAddress did not find a MAC for IP address {0}", ip);
                    mainMacAddress = MacAddressHelper.GetMacAddress();
                }
                else
                {
                    mainIpAddress = ip.ToString();
                    mainMacAddress = physicalAddress.ToString();
                }
            }
            catch (Exception e)
            {
               log.TraceEvent(TraceEventType.Error,0, "UpdateNonEmbeddedMainIpAddress exception {0}", e);
            }
        }

        /// <summary>
        /// Returns the MAC of the first connected interface that lists the address among its
        /// unicast addresses, or null.
        /// </summary>
        private PhysicalAddress GetMacAddressForIp(IPAddress ipAddress)
        {
            var nics = MacAddressHelper.GetConnectedInterfaces().ToList();

            foreach (var nic in nics)
            {
                var ips = nic.GetIPProperties().UnicastAddresses;

                var rightAddress = ips.Where(w => w.Address.Equals(ipAddress));
                if (rightAddress.Any())
                {
                    return nic.GetPhysicalAddress();
                }
            }

            return null;
        }

        private IEnumerable<IPAddress> GetHostIpV4Addresses()
        {
            var host = Dns.GetHostEntry(Environment.MachineName);

            var result = host.AddressList.Where(IsIpV4).ToList();
            return result;
        }

        private bool HasMacAddress(NetworkInterface networkInterface, string macAddress) 
        {
            // PhysicalAddress.ToString gives hex digits with no separators. That is why
            // GetMacAddress strips colons from the WMI value before storing it.
            return networkInterface.GetPhysicalAddress().ToString() == macAddress;
        }

        /// <summary>
        /// Returns null when no adapter matches or WMI throws. If several adapters match, the last
        /// one with a non-empty MAC wins, because the loop does not stop at the first.
        /// </summary>
        private string GetMacAddress() 
        {
            String result = null;
            try 
            {
                var adDetails = GetManagementInstances("Win32_NetworkAdapter");

                foreach (var mo in adDetails)
                {
                    String networkName = mo.GetPropertyValue("Description") as String;
                    if (string.IsNullOrWhiteSpace(networkName) || !networkName.StartsWith(EmbeddedAdapterDescription))
                    {
                        continue;
                    }

                    String macAddress = mo.GetPropertyValue("MACAddress") as String;
                    if (!string.IsNullOrWhiteSpace(macAddress)) 
                    {
                        result = macAddress.Replace(":","");
                    }
                }
            }
            catch (Exception e)
            {
               log.TraceEvent(TraceEventType.Error, 0, "GetMacAddress exception {0}", e);
            }

            return result;
        }

        private ManagementObjectCollection GetManagementInstances(string className) 
        {
            ManagementClass managementClass = null; 

            using (managementClass = new ManagementClass(className))
            {
                return managementClass.GetInstances();
            }
        }

        private void WriteHostName(string hostName) 
        {
            try
            {
                RegistryKey myRegistry = Registry.LocalMachine;
                // CreateSubKey opens an existing key or creates it. If writing fails partway, for
                // example without rights to HKLM, keys already written keep the new name and the
                // exception is only logged.
                RegistryKey myActiveComputerName = myRegistry.CreateSubKey("SYSTEM\\CurrentControlSet\\Control\\ComputerName\\ActiveComputerName");
                myActiveComputerName.SetValue("ComputerName", hostName);
                myActiveComputerName.Close();

                RegistryKey myComputerName = myRegistry.CreateSubKey("SYSTEM\\CurrentControlSet\\Control\\ComputerName\\ComputerName");
                myComputerName.SetValue("ComputerName", hostName);
                myComputerName.Close();

                RegistryKey myHostName = myRegistry.CreateSubKey("SYSTEM\\CurrentControlSet\\services\\Tcpip\\Parameters\\");
                myHostName.SetValue("Hostname", hostName);
                myHostName.SetValue("NV Hostname", hostName);
                myHostName.Close();
            }
            catch (Exception e)
            {
               log.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
            }
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            string originalAddress;
            string latestAddress;

            // The before and after values are read under the same lock as the refresh, so a
            // concurrent getter cannot slip in between them.
            lock (syncRoot)
            {
                originalAddress = mainIpAddress;
                UpdateMainAddresses();
                latestAddress = mainIpAddress;
            }

            // Only an IP change is reported. A MAC change alone raises no event.
            if (latestAddress == originalAddress)
            {
                return;
            }

           log.TraceEvent(TraceEventType.Verbose,0, "AddressChangedCallback {0} {1}", originalAddress, latestAddress);
            // The delegate is copied before the null check, so a handler removed on another thread
            // cannot cause a null call. Handlers run after the lock is released.
            var allObservers = MainIpAddressChange;

            if (allObservers != null)
            {
                allObservers(this, new EventArgs());
            }
        }

        private bool HasMainMacAddress(NetworkInterface networkInterface)
        {
            return HasMacAddress(networkInterface, mainMacAddress);
        }

        private static IPAddress GetAddress(UnicastIPAddressInformation addressInformation)
        {
            return addressInformation.Address;
        }

        private static bool IsExternalIpV4(IPAddress address)
        {
            return address.AddressFamily == AddressFamily.InterNetwork && !address.Equals(IPAddress.Loopback);
        }

        private static bool IsIpV4(IPAddress address)
        {
            return address.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
