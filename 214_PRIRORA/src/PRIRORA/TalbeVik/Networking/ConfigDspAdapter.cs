namespace PRIRORA.TalbeVik.Networking
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Management;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary> 
    /// Helper class to config the network adapter used by DSP device.
    /// </summary>
    public static class ConfigDspAdapter
    {
        // FixedStaticIP used by DSP.
        public const string DSP_IP_ADDR = "198.51.100.1";


        //Workaround. The PIW can ping successfully.
        public const string OWN_IP_ADDR = "198.51.100.0";
        /// <summary>
        /// The /16 mask places both this address and the device address in one subnet.
        /// </summary>
        public const string OWN_SUB_NET_MASK = "255.255.0.0";

        /// <summary> The network adapter name that DSP connects to.</summary>
        private const string DspAdapterName = "Intel(R) 82579LM";

        /// <summary>Logger instance.</summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("ConfigDspAdapter", SourceLevels.Information, true, false);

        /// <summary>
        /// Configures the network adapter used by DSP.
        /// </summary>
        public static void Config()
        {
            // The adapter is configured only on embedded Windows; elsewhere Config does nothing.
            if (ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                // Obtain the error code of the network adapter, the error code is set if the device is 
                // disabled or not properly installed. 
                uint deviceError = GetDeviceErrorCode(DspAdapterName);
                // A nonzero code includes uint.MaxValue, which means the adapter was not found; a
                // restart is still attempted and then logs its own failure.
                if (deviceError != 0)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Dsp adapter error code: {0}", deviceError);
                    RestartAdapter(DspAdapterName);
                    // Gives the restarted device time to come back before its connection id is
                    // queried.
                    Thread.Sleep(5000);
                }

                string netConnectionId = GetNetConnectionId(DspAdapterName);
                // Without a connection id neither binding nor addressing can target the adapter,
                // so setup stops here.
                if (netConnectionId == null)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to get adapter name");
                    return;
                }

                // Unbind other adapter except the TCP/IPv4 one.
                // Keep enable IPv6 will break the adapter.
                // https://stackoverflow.com/questions/5227449/disabling-tcp-ipv6-adapter-bindings-using-exe-nvspbind-or-devcon
                BindIpv4Only(netConnectionId);

                // Setting static IP address.
                SetStaticIp(DspAdapterName, OWN_IP_ADDR, OWN_SUB_NET_MASK);
            }
        }

        /// <summary>
        /// Gets the instances of a management class.
        /// </summary>
        /// <param name="className">The class name.</param>
        /// <returns>Instances of the class.</returns>
        private static ManagementObjectCollection GetInstances(string className)
        {
            ManagementClass managementClass = null;
            ManagementObjectCollection managementObjcollection;

            using (managementClass = new ManagementClass(className))
            {
                // The collection is returned after the class is disposed; its items are fetched
                // only when enumerated.
                managementObjcollection = managementClass.GetInstances();
            }

            return managementObjcollection;
        }

        /// <summary>
        /// Searches the network adapter object.
        /// </summary>
        /// <param name="adapterName">The adapter name to be searched for.</param>
        /// <returns>Management Object.</returns>
        private static ManagementObject FindNetworkAdapter(string adapterName)
        {
            ManagementObjectCollection managementObjcollection = GetInstances("Win32_NetworkAdapter");
            foreach (ManagementObject currAdapter in managementObjcollection)
            {
                string description = (string)currAdapter.GetPropertyValue("Description");
                // Matches on a description prefix, so the first adapter whose description starts
                // with the name is used, and driver suffixes are allowed.
                if (!string.IsNullOrWhiteSpace(description) && description.StartsWith(adapterName))
                {
                    return currAdapter;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a values indicating if the specified device is enabled.
        /// </summary>
        /// <param name="adapterName">The network adapter description</param>
        /// <returns>0 to indicate the device is enabled otherwise will be the error code.</returns>
        private static uint GetDeviceErrorCode(string adapterName)
        {
            ManagementObject networkAdapance = FindNetworkAdapter(adapterName);
            if (networkAdapance == null)
            {
                // uint.MaxValue marks a missing adapter so it cannot be taken for 0, the enabled
                // state.
                return uint.MaxValue;
            }

            // The cast assumes WMI returns this property as uint32; any other type throws.
            return (uint)networkAdapance.GetPropertyValue("ConfigManagerErrorCode");
        }

        /// <summary>
        /// Gets a values indicating the netconnectionID.
        /// </summary>
        /// <param name="adapterName">The network adapter description</param>
        /// <returns>NetConnectionID if found, otherwise returns null.</returns> 
        private static string GetNetConnectionId(string adapterName)
        {
            ManagementObject networkAdapance = FindNetworkAdapter(adapterName);
            if (networkAdapance == null)
            {
                return null;
            }

            string pnpDeviceID = (string)networkAdapance.GetPropertyValue("NetConnectionID");
            if (string.IsNullOrWhiteSpace(pnpDeviceID))
            {
                return null;
            }

            return pnpDeviceID;
        }

        /// <summary>
        /// Gets the address of pnp device id.
        /// </summary>
        /// <param name="adapterName">The network adapter description</param>
        /// <returns>The address of pnp device id.</returns>
        private static string GetPnpDeviceId(string adapterName)
        {
            ManagementObject networkAdapance = FindNetworkAdapter(adapterName);
            if (networkAdapance == null)
            {
                return null;
            }

            string pnpDeviceID = (string)networkAdapance.GetPropertyValue("PNPDeviceID");
            if (string.IsNullOrWhiteSpace(pnpDeviceID))
            {
                return null;
            }

            return pnpDeviceID;
        }

        /// <summary>
        /// Restart the network adapter.
        /// </summary>
        /// <param name="adapterName">The network adapter name</param>
        /// <remarks>
        /// https://docs.microsoft.com/en-us/windows-hardware/drivers/devtest/devcon
        /// </remarks>
        private static void RestartAdapter(string adapterName)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "RestartAdapter");
            string pnpDeviceId = GetPnpDeviceId(adapterName);
            if (pnpDeviceId == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to get pnp device id");
                return;
            }

            // Drops the last path segment of the device id; with no backslash LastIndexOf gives -1
            // and Substring throws outside the try.
            pnpDeviceId = pnpDeviceId.Substring(0, pnpDeviceId.LastIndexOf("\\"));
            try
            {
                // Restart network adapter.
                Process process = new Process();
                process.StartInfo.FileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\Utils\Tools\devcon.exe";
                // The trailing "*" makes devcon match every device whose id starts with the
                // trimmed prefix.
                process.StartInfo.Arguments = "restart " + pnpDeviceId + "*";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.RedirectStandardError = false;
                process.Start();
                // Blocks the caller until devcon exits, with no timeout.
                while (!process.HasExited)
                {
                    Thread.Sleep(1000);
                }

                process.Close();
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
            }
        }

        /// <summary>
        /// Bind tcp/ipv4 only.
        /// </summary>
        /// <param name="netConnectionId">The network connection id</param>
        private static void BindIpv4Only(string netConnectionId)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\Utils\Tools\nvspbind.exe";
                // Embedded quotes are escaped so a connection name containing quotes stays one
                // argument; "/--" with ms_tcpip leaves only the IPv4 binding.
                process.StartInfo.Arguments = "/-- " + "\"" + netConnectionId.Replace("\"", "\\\"") + "\" ms_tcpip";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.RedirectStandardError = false;
                process.Start();
                while (!process.HasExited)
                {
                    Thread.Sleep(1000);
                }

                process.Close();
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
            }
        }

        // https://en.wikibooks.org/wiki/WMI_Information_for_Scripting_with_VBScript/WMI_Tasks/Network_Adapters

        /// <summary>
        /// Returns the Network Adapter Configuration.
        /// </summary>
        /// <param name="naDescription">A string that matches the start of the Network Description.</param>
        /// <returns>
        /// Network Adapter Configuration Management object.
        /// </returns>
        private static ManagementObject GetNetworkAdapterConfiguration(string naDescription)
        {
            // get list of Network Adapters configurations
            ManagementObjectCollection objCol = GetInstances("Win32_NetworkAdapterConfiguration");

            // enumerate the network adapters
            foreach (ManagementObject objNa in objCol)
            {
                // get the description
                string description = (string)objNa.GetPropertyValue("Description");

                // The same prefix match as for Win32_NetworkAdapter; the configuration list is
                // separate, so it could resolve to a different adapter if several share the
                // prefix.
                if (!string.IsNullOrWhiteSpace(description) && description.StartsWith(naDescription))
                {
                    return objNa;
                }
            }

            return null;
        }

        private static void SetStaticIp(string adapterName, string ipAddress, string subnetMask)
        {
            // Obtain in-parameters for the method
            ManagementObject objNA = GetNetworkAdapterConfiguration(adapterName);
            if (objNA == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to get adapter configuration");
                return;
            }

            try
            {
                using (ManagementBaseObject objSIP = objNA.GetMethodParameters("EnableStatic"))
                {
                    // Configure IPv4 address for given network adapter
                    objSIP["IPAddress"] = new string[] { ipAddress };
                    // EnableStatic takes parallel arrays, so the address and mask must stay the
                    // same length.
                    objSIP["SubnetMask"] = new string[] { subnetMask };

                    // The method's return value is ignored, so a refused configuration is not
                    // logged; only exceptions are.
                    objNA.InvokeMethod("EnableStatic", objSIP, null);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
            }
        }
    }
}
