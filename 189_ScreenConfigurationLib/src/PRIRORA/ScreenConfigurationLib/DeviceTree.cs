using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using PRIRORA.Severity;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// A static class used to call API functions. 
    /// Adapted from examples at: http://pinvoke.net/
    /// </summary>
    internal static class DeviceTree
    {
        #region Static Variables
        /// <summary>
        /// A severity trace source for monitoring status information.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);
        #endregion

        #region Public Methods

        /// <summary>
        /// A call to Win32 API functions to get the source device name for the passed in device id.
        /// </summary>
        /// <param name="adapterId">The adapter id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        internal static Win32API.DisplayConfigSourceDeviceName CloneDevice(Win32API.LUID adapterId, uint id)
        {
            Win32API.DisplayConfigSourceDeviceName deviceName = new Win32API.DisplayConfigSourceDeviceName();
            deviceName.header.type = Win32API.DisplayConfigDeviceInfoType.SourceName;
            // The size field must be the marshalled size of the whole request struct, header
            // included, or the call rejects the request. The type field decides which kind of
            // request the header describes.
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName));
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = id;

            // When the call fails, the struct is returned with the header still filled and the
            // name fields as the call left them. Callers cannot tell success from failure by the
            // return value alone.
            int result = Win32API.DisplayConfigGetSourceDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return deviceName;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", deviceName.viewGdiDeviceName);

            return deviceName;
        }

        /// <summary>
        /// A call to Win32 API functions to get the monitor name for the passed in device id.
        /// </summary>
        /// <param name="adapterId">The adapter id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        internal static Win32API.DisplayConfigTargetDeviceName SelectPartition(Win32API.LUID adapterId, uint id)
        {
            Win32API.DisplayConfigTargetDeviceName deviceName = new Win32API.DisplayConfigTargetDeviceName();
            deviceName.header.type = Win32API.DisplayConfigDeviceInfoType.TargetName;
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = id;

            // A failure is logged with the GetSourceDeviceName text even though the call is for
            // the target name. The struct is returned either way, as in CloneDevice.
            int result = Win32API.DisplayConfigGetTargetDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return deviceName;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}",
                                     deviceName);

            return deviceName;
        }

        /// <summary>
        /// A call to Win32 API functions to get the adapter name for the passed in device id.
        /// </summary>
        /// <param name="adapterId">The adapter id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        internal static Win32API.DisplayConfigAdapterName CheckPartition(Win32API.LUID adapterId, uint id)
        {
            Win32API.DisplayConfigAdapterName adapterName = new Win32API.DisplayConfigAdapterName();
            adapterName.header.type = Win32API.DisplayConfigDeviceInfoType.AdapterName;
            adapterName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName));
            adapterName.header.adapterId = adapterId;
            adapterName.header.id = id;

            // The same failure handling applies: the error is logged, and the partly filled struct
            // is returned with no separate status.
            int result = Win32API.DisplayConfigGetAdapterName(ref adapterName);
            if (Win32API.ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return adapterName;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapterName.adapterDevicePath);

            return adapterName;
        }

        /// <summary>
        /// A call to Win32 API functions to get the preferred mode for the passed in device id.
        /// </summary>
        /// <param name="adapterId">The adapter id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        internal static Win32API.DisplayConfigTargetPreferredMode DeployAddin(Win32API.LUID adapterId, uint id)
        {
            Win32API.DisplayConfigTargetPreferredMode preferredMode = new Win32API.DisplayConfigTargetPreferredMode();
            preferredMode.header.type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode;
            preferredMode.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode));
            preferredMode.header.adapterId = adapterId;
            preferredMode.header.id = id;

            // The same failure handling applies here: the struct comes back whether or not the
            // call succeeded.
            int result = Win32API.DisplayConfigGetTargetPreferredMode(ref preferredMode);
            if (Win32API.ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return preferredMode;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);

            return preferredMode;
        }

        /// <summary>
        /// A finder for monitors.
        /// </summary>
        /// <param name="hMonitor">The Monitor Handle.</param>
        /// <param name="hdcmonitor">The hdcmonitor.</param>
        /// <param name="lprcMonitor">The Monitor rect.</param>
        /// <param name="dwData">MonitorFindStruct: The MonitorEnumFindProc.</param>
        /// <returns></returns>
        internal static bool CloneOptions(IntPtr hMonitor,
                                                 IntPtr hdcmonitor,
                                                 ref Win32API.RECT lprcMonitor,
                                                 ref Win32API.MonitorFindStruct dwData)
        {
            Win32API.MonitorInfoEx info = new Win32API.MonitorInfoEx();
            // GetMonitorInfo reads the size field to tell MONITORINFOEX from MONITORINFO, so it
            // must be set before the call or szDevice is not filled.
            info.size = (uint)Marshal.SizeOf(info);
            // A null or empty device name can never match, so enumeration goes on and the caller's
            // handle stays IntPtr.Zero.
            if (String.IsNullOrEmpty(dwData.deviceName))
            {
                return true;
            }

            if (Win32API.GetMonitorInfo(hMonitor, ref info))
            {
                if (dwData.deviceName.Equals(info.szDevice))
                {
                    dwData.hMonitor = hMonitor;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}",
                                             dwData.deviceName);
                    // Returning false stops EnumDisplayMonitors, so dwData.hMonitor holds the
                    // first monitor whose szDevice equals the requested name exactly; the
                    // comparison is case-sensitive.
                    return false;
                }
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}",
                                       dwData.deviceName,
                                       Marshal.GetLastWin32Error());
            }

            // Returning true lets enumeration go on to the next monitor, including after
            // GetMonitorInfo fails for this one.
            return true;
        }

        /// <summary>
        /// A call to the Win32 API functions to get the VCP feature for the given deviceName at the given display index.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="deviceIndex">The desired Physical Monitor Display Index.</param>
        /// <param name="vcpParameter">The VCP Code for which to request the Feature.</param>
        /// <param name="paramValue">The returned param.</param>
        /// <param name="maxParamValue">The returned max param.</param>
        /// <returns><b>ture</b> if successful.</returns>
        internal static bool CopyComponent(string deviceName,
                                                    uint deviceIndex,
                                                    int vcpParameter,
                                                    out uint paramValue,
                                                    out uint maxParamValue)
        {
            paramValue = 0;
            maxParamValue = 0;
            bool result = false;

            Win32API.MonitorFindStruct p = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            // EnumDisplayMonitors calls CloneOptions for each monitor until it returns false. When
            // no monitor's device name matches, p.hMonitor stays IntPtr.Zero and the method
            // returns false with both outputs left at 0.
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, CloneOptions, ref p);

            if (p.hMonitor != IntPtr.Zero)
            {
                uint physicalMonitorsCount = GetPhysicalMonitorCount(p.hMonitor);

                // This check has to come before the array is indexed, because
                // physicalMonitors[deviceIndex] would throw IndexOutOfRangeException for an index
                // equal to or past the count. Example: with 2 physical monitors on one handle,
                // valid indices are 0 and 1.
                if (deviceIndex >= physicalMonitorsCount) // double check device index
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                    return false;
                }

                Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorsCount];
                try
                { 
                    // If this call fails, nothing is logged and the method returns false.
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(p.hMonitor, physicalMonitorsCount, physicalMonitors))
                    {
                        // Get the desired physical monitor handle.
                        Win32API.PhysicalMonitor physicalMonitor = physicalMonitors[deviceIndex];
                        Win32API.VirtualControlPanelType vcpType;
                        uint maxValue;
                        uint curValue;
                        // The cast keeps only the low 8 bits of vcpParameter, because VCP codes
                        // are single bytes. For example, 0x110 becomes 0x10.
                        byte paramCode = (byte)vcpParameter;

                        // The reply type is read but not used. maxValue and curValue are copied
                        // out only when the call succeeds, so on failure the callers see 0 and 0.
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, paramCode, out vcpType, out curValue, out maxValue))
                        {
                            result = true;
                            maxParamValue = maxValue;
                            paramValue = curValue;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // The finally block runs after every successful array allocation, even when
                    // GetPhysicalMonitorsFromHMONITOR failed and the array still holds zero
                    // handles. The whole array is released, not only the entry that was used.
                    if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, physicalMonitors))
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A helper function to retrieve the monitor count for the passed in Monitor Handle.
        /// </summary>
        /// <param name="hMonitor">The Monitor Handle.</param>
        /// <returns>The number of physical monitors found.</returns>
        private static uint GetPhysicalMonitorCount(IntPtr hMonitor)
        {
            uint physicalMonitorsCount;
            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out physicalMonitorsCount))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicalMonitorsCount, hMonitor);
            }
            else
            {
                int errorCode = Marshal.GetLastWin32Error();
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, errorCode);
            }
            // On failure the out value is returned unchanged, and the callers then treat it as a
            // count. A count of 0 makes every deviceIndex fail the range check, so no array is
            // built and nothing is destroyed.
            return physicalMonitorsCount;
        }

        /// <summary>
        /// Sets the VCP Paremeter on the passed in monitor at the given physical display index.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="deviceIndex">The desired Physical Monitor Display Index.</param>
        /// <param name="vcpParameter">The VCP Code to be set.</param>
        /// <param name="vcpValue">The value to be set for that VCP Code.</param>
        /// <returns><b>true</b> if successful.</returns>
        internal static bool SelectDomain(string deviceName,
                                                   uint deviceIndex,
                                                   int vcpParameter,
                                                   uint vcpValue)
        {
            Win32API.MonitorFindStruct p = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, CloneOptions, ref p);

            if (p.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            uint physicalMonitorsCount = GetPhysicalMonitorCount(p.hMonitor);
            // This log is written before the index check, so it also records requests with an
            // out-of-range index.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physicalMonitorsCount, deviceName, deviceIndex);

            if (deviceIndex >= physicalMonitorsCount) // double check device index
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                return false;
            }

            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorsCount];

            try
            {
                // This is the only early return inside the try. The finally block still releases
                // the array, and the later success log is skipped.
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(p.hMonitor, physicalMonitorsCount, physicalMonitors))
                {
                    // can't get monitors on handle
                    int errorCode = Marshal.GetLastWin32Error();
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, errorCode);
                    return false;
                }
                    
                // Get the desired physical monitor handle.
                Win32API.PhysicalMonitor physicalMonitor = physicalMonitors[deviceIndex];

                // Set the new vcp value on the given device.
                if (!Win32API.SetVCPFeature(physicalMonitor.hPhysicalMonitor, (byte)vcpParameter, vcpValue))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                // release physical monitors
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, physicalMonitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // success
            traceSource.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpParameter, vcpValue);

            return true;
        }

        /// <summary>
        /// A call to the Win32 API functions to determine the length of the capabilities string for the given deviceName at the given display index.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="deviceIndex">The desired Physical Monitor Display Index.</param>
        /// <param name="description">Not used.</param>
        /// <param name="capabilitiesStringLength">The returned length.</param>
        /// <returns><b>true</b> if successful.</returns>
        internal static bool TestNetwork(string deviceName,
                                                    uint deviceIndex,
                                                    string description,
                                                    out uint capabilitiesStringLength)
        {
            bool result = false;
            capabilitiesStringLength = 0;

            Win32API.MonitorFindStruct p = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, CloneOptions, ref p);
            if (p.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            uint physicalMonitorsCount = GetPhysicalMonitorCount(p.hMonitor);

            if (deviceIndex >= physicalMonitorsCount) // double check device index
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                return false;
            }

            // Create physical monitor array.
            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorsCount];

            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(p.hMonitor, physicalMonitorsCount, physicalMonitors))
                {
                    // capabilitiesStringLength is an out argument of the native call, so after a
                    // failed call it holds whatever the call left in it. The method's return
                    // value, not the length, shows success.
                    if (Win32API.GetCapabilitiesStringLength(physicalMonitors[deviceIndex].hPhysicalMonitor, out capabilitiesStringLength))
                    {
                        result = true;
                    }
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, physicalMonitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return result;
        }

        /// <summary>
        /// A call to the Win32 API functions to get the capabilities string for the given deviceName at the given display index.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="deviceIndex">The desired Physical Monitor Display Index.</param>
        /// <param name="capabilitiesStringLength">The capabilities string length.</param>
        /// <param name="capabilitiesString">The returned capabilities string.</param>
        /// <returns><b>true</b> if successful.</returns>
        public static bool UnregisterResource(string deviceName,
                                              uint deviceIndex,
                                              uint capabilitiesStringLength,
                                              out string capabilitiesString)
        {
            Win32API.MonitorFindStruct p = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, CloneOptions, ref p);
            if (p.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                capabilitiesString = string.Empty;
                return false;
            }

            uint physicalMonitorsCount = GetPhysicalMonitorCount(p.hMonitor);

            if (deviceIndex >= physicalMonitorsCount) // double check device index
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                capabilitiesString = string.Empty;
                return false;
            }

            bool result = false;
            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorsCount];
            StringBuilder ss = new StringBuilder();
            // Convert.ToInt32 throws OverflowException when the length is above int.MaxValue. This
            // happens before the try, so no physical monitors are yet acquired or left to release.
            // The capacity also limits how much the marshaller can receive into ss. The length is
            // normally the value TestNetwork returned for the same device and index.
            ss.EnsureCapacity(Convert.ToInt32(capabilitiesStringLength));

            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(p.hMonitor, physicalMonitorsCount, physicalMonitors))
                {
                    // capabilitiesStringLength is passed as the buffer size, so it has to be no
                    // greater than the capacity reserved above.
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalMonitors[deviceIndex].hPhysicalMonitor, ss, capabilitiesStringLength))
                    {
                        result = true;
                    }
                    else
                    {
                        // Unlike the other failures in this class, this one goes to the console
                        // rather than the trace source.
                        Console.WriteLine(@"CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, physicalMonitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // This runs after the finally block on every path that got this far, so
            // capabilitiesString is set even on failure, to whatever ss holds, possibly an empty
            // string.
            capabilitiesString = ss.ToString();
            return result;
        }
        #endregion
    }
}
