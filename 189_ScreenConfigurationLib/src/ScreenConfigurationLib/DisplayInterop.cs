/*
 * Wraps Win32 display-configuration and monitor-control calls behind small static helpers. Four
 * getters each fill a request header with a request type, the full struct size, the adapter LUID
 * and an id. Each then passes a copy of the struct by ref to a Win32API wrapper and returns that
 * copy. The VCP and capability methods share one sequence: enumerate monitors with
 * MonitorEnumFindProc to turn a device name into an HMONITOR, count its physical monitors, and
 * bounds-check deviceIndex. They then fetch the physical monitor handles, make one query or write
 * on the chosen handle, and release the handles in a finally block.
 */
namespace PRIRORA.ScreenConfigurationLib
{
    using System;
    using System.Diagnostics;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using PRIRORA.ScreenConfigurationLib;
    using static PRIRORA.ScreenConfigurationLib.Win32API;
    using PRIRORA.Severity;

    /// <summary>
    /// Windows display configuration and monitor control helper functions
    /// </summary>
    internal static class DisplayInterop
    {
        /// <summary>
        /// Shared by every method here; its Error events record each failed Win32 call together
        /// with the returned error code or the value of Marshal.GetLastWin32Error.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        /// <summary>
        /// Get the GDI source device name of a display configuration source
        /// </summary>
        /// <param name="adapterId">adapter identifier of the source</param>
        /// <param name="id">source identifier on the adapter</param>
        /// <returns>DisplayConfigSourceDeviceName holding the GDI device name</returns>
        internal static DisplayConfigSourceDeviceName GetSourceDeviceName(LUID adapterId, uint id)
        {
            // default() zeroes every field, so only the header needs filling before the call and
            // the output fields start empty.
            var request = default(DisplayConfigSourceDeviceName);

            request.header.type = DisplayConfigDeviceInfoType.SourceName;
            // The size is that of the whole struct, not just the header, so the call knows how
            // much room it may fill; a change to the struct layout changes this value with it.
            request.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName));
            request.header.adapterId = adapterId;
            request.header.id = id;

            // Because the struct is a value type, mode is a separate copy, and that copy is what
            // the call fills and the method returns.
            var mode = request;
            int errorCode = Win32API.DisplayConfigGetSourceDeviceName(ref mode);
            // On a non-zero code the struct is still returned, so the failure is reported only
            // through the trace.
            if (Win32API.ERROR_SUCCESS != errorCode)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", errorCode);
                return mode;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", mode.viewGdiDeviceName);
            return mode;
        }

        /// <summary>
        /// Same request pattern as GetSourceDeviceName, but with the TargetName request type,
        /// filling a DisplayConfigTargetDeviceName for the given target id on the adapter; failure
        /// also returns the struct.
        /// </summary>
        internal static DisplayConfigTargetDeviceName GetTargetDeviceName(LUID adapterId, uint id)
        {
            var request = default(DisplayConfigTargetDeviceName);

            request.header.type = DisplayConfigDeviceInfoType.TargetName;
            request.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName));
            request.header.adapterId = adapterId;
            request.header.id = id;

            var mode = request;
            int errorCode = Win32API.DisplayConfigGetTargetDeviceName(ref mode);
            if (Win32API.ERROR_SUCCESS != errorCode)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", errorCode);
                return mode;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", mode);
            return mode;
        }

        /// <summary>
        /// Same pattern with the AdapterName request type; the id is copied into the header like
        /// the others, and the verbose trace logs the adapterDevicePath that the call filled.
        /// </summary>
        internal static DisplayConfigAdapterName GetAdapterName(LUID adapterId, uint id)
        {
            var request = default(DisplayConfigAdapterName);

            request.header.type = DisplayConfigDeviceInfoType.AdapterName;
            request.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName));
            request.header.adapterId = adapterId;
            request.header.id = id;

            var mode = request;
            int errorCode = Win32API.DisplayConfigGetAdapterName(ref mode);
            if (Win32API.ERROR_SUCCESS != errorCode)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", errorCode);
                return mode;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", mode.adapterDevicePath);
            return mode;
        }

        /// <summary>
        /// Same pattern with the TargetPrefferedMode request type, spelled as the enum declares it,
        /// to read the preferred mode of a target.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode GetTargetPreferredMode(LUID adapterId, uint id)
        {
            var request = default(DisplayConfigTargetPreferredMode);

            request.header.type = DisplayConfigDeviceInfoType.TargetPrefferedMode;
            request.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode));
            request.header.adapterId = adapterId;
            request.header.id = id;

            var mode = request;
            int errorCode = Win32API.DisplayConfigGetTargetPreferredMode(ref mode);
            if (Win32API.ERROR_SUCCESS != errorCode)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", errorCode);
                return mode;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", mode);
            return mode;
        }
        
        /// <summary>
        /// Callback for EnumDisplayMonitors: search is the caller's MonitorFindStruct passed by
        /// ref, so setting hMonitor here is what the caller reads afterwards. Returning true
        /// continues the enumeration and false stops it at the first match, so when names repeat,
        /// the first monitor enumerated wins.
        /// </summary>
        internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect, ref MonitorFindStruct search)
        {
            var monitorInfo = default(MonitorInfoEx);
            // GetMonitorInfo needs the size field set to the MonitorInfoEx size so that it fills
            // the extended form, which carries szDevice.
            monitorInfo.size = (uint)Marshal.SizeOf<MonitorInfoEx>(monitorInfo);

            // if no device name is given, keep enumerating without storing anything
            if (string.IsNullOrEmpty(search.deviceName))
            {
                return true;
            }

            if (Win32API.GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // string.Equals here is ordinal and case-sensitive, so a name that differs from
                // szDevice only in letter case does not match.
                if (search.deviceName.Equals(monitorInfo.szDevice))
                {
                    search.hMonitor = hMonitor;
                    trace.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", search.deviceName);
                    return false;
                }
            }
            else
            {
                // A failed GetMonitorInfo on one monitor is logged and the enumeration moves on to
                // the next, so one unreadable monitor does not end the search.
                trace.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", search.deviceName, Marshal.GetLastWin32Error());
            }

            return true;
        }

        /// <summary>
        /// Read a Monitor Configuration Utility setting
        /// </summary>
        /// <param name="deviceName">unique display name of the monitor to read from</param>
        /// <param name="deviceIndex">Monitor Configuration Utility device index</param>
        /// <param name="vcpCode">Monitor Configuration Utility specific code to refer to virtual control</param>
        /// <param name="currentValue">current value of the virtual control</param>
        /// <param name="maximumValue">maximum value of the virtual control</param>
        /// <returns>true = success, false - interogatation failed</returns>
        internal static bool GetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, out uint currentValue, out uint maximumValue)
        {
            // Both outputs start at zero, so every failure path leaves 0 in each.
            currentValue = 0;
            maximumValue = 0;
            // This flag is set to true only when the VCP reply succeeds, and it is what the method
            // returns, so a true result means the two values were read.
            bool failed = false;
                        
            var findstruct = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findstruct);  
            // If no monitor matched deviceName, hMonitor is still IntPtr.Zero and the method
            // returns false with both outputs at zero.
            if (findstruct.hMonitor != IntPtr.Zero)
            {
                // we need to turn the display handle into a physical monitor handle before we can extract identifier
                var numPhysicalMonitors = GetPhysicalMonitorCount(findstruct.hMonitor);

                // deviceIndex is zero-based: with 2 physical monitors, indexes 0 and 1 pass and 2
                // is rejected, while a count of 0 rejects every index. This return comes before
                // any handles are fetched, so nothing needs destroying.
                if (deviceIndex >= numPhysicalMonitors)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, numPhysicalMonitors);
                    return false;
                }

                var monitors = new PhysicalMonitor[numPhysicalMonitors];
                try
                {
                    // If fetching the handles fails, the method returns false, and the finally
                    // block still calls DestroyPhysicalMonitors on the array.
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(findstruct.hMonitor, numPhysicalMonitors, monitors))
                    {
                        var device = monitors[deviceIndex];
                        VirtualControlPanelType type;
                        uint paramIdentifier, paramValue;

                        // The VCP code is narrowed to a byte; in the default unchecked context a
                        // value above 255 keeps only its low 8 bits, for example 0x110 becomes
                        // 0x10.
                        var modecode = (byte)vcpCode;
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(device.hPhysicalMonitor, modecode, out type, out paramIdentifier, out paramValue))
                        {
                            // currentValue takes paramIdentifier and maximumValue takes
                            // paramValue, the wrapper's second and third out values; the returned
                            // type is read but not passed on.
                            currentValue = paramIdentifier;
                            maximumValue = paramValue;
                            failed = true;
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // Close all the monitors we found
                    if (!Win32API.DestroyPhysicalMonitors(numPhysicalMonitors, monitors))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }

            return failed;
        }

        // Required for all monitor queries :( 
        private static uint GetPhysicalMonitorCount(IntPtr hMonitor)
        {
            // we need to turn the display handle into a physical monitor handle before we can extract identifier
            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out var numberOfPhysicalMonitors))
            {
                // Logged at Information level on every successful count, so each VCP or capability
                // call adds one such entry.
                trace.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", numberOfPhysicalMonitors, hMonitor);
            }
            else
            {
                var errorCode = Marshal.GetLastWin32Error();
                trace.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, errorCode);
            }

            // The count is returned whether or not the call succeeded; callers rely on their own
            // deviceIndex bounds check, which rejects every index when the count is 0.
            return numberOfPhysicalMonitors;
        }

        /// <summary>
        /// Set a Monitor Configuration Utility setting - this does indeed change the monitor setting
        /// </summary>
        /// <param name="deviceName">unique display name</param>
        /// <param name="deviceIndex">Monitor Configuration Utility specific device index</param>
        /// <param name="vcpCode">Monitor Configuration Utility specific field to write</param>
        /// <param name="value">Monitor Configuration Utility specific value to write to field</param>
        /// <returns>true = success, false - interogatation failed</returns>
        internal static bool SetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, uint value)
        {
            // Writes value to one VCP control on the named monitor, following the same lookup,
            // count, bounds-check and fetch sequence as GetVCPParameter, with a trace entry for
            // each failure.
            var findstruct = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findstruct);
            // The missing-monitor case is checked before counting, so GetPhysicalMonitorCount is
            // never called with a zero handle here.
            if (findstruct.hMonitor == IntPtr.Zero)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            // we need to turn the display handle into a physical monitor handle before we can extract identifier
            var numberOfPhysicalMonitors = GetPhysicalMonitorCount(findstruct.hMonitor);

            trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", numberOfPhysicalMonitors, deviceName, deviceIndex);

            // For example, deviceIndex 1 on a monitor handle with only 1 physical monitor is
            // rejected here, before any handle is fetched.
            if (deviceIndex >= numberOfPhysicalMonitors)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, numberOfPhysicalMonitors);
                return false;
            }

            var monitors = new PhysicalMonitor[numberOfPhysicalMonitors];
            try
            {
                // once we have the physical monitor handle then we can query the device information
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findstruct.hMonitor, numberOfPhysicalMonitors, monitors))
                {                    
                    // The write goes only to the physical monitor at deviceIndex, and the byte
                    // narrowing of vcpCode wraps values above 255 as in GetVCPParameter.
                    if (!Win32API.SetVCPFeature(monitors[deviceIndex].hPhysicalMonitor, (byte)vcpCode, value))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                        // Returning from inside try still runs the finally block, so the handles
                        // are released on this path too.
                        return false;
                    }

                    trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);            
                }
                else
                {
                    var errorCode = Marshal.GetLastWin32Error();
                    trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, errorCode);
                    return false;
                }
            }
            finally
            {
                // Close all the monitors we found
                if (!Win32API.DestroyPhysicalMonitors(numberOfPhysicalMonitors, monitors))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Reached only when the write succeeded, because every failure inside try returns
            // early; the finally block has already released the handles by the time this logs.
            trace.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, value);
            return true;
        }

        /// <summary>
        /// Retrieve the Monitor Configuration Utility capability string length
        /// </summary>
        /// <param name="deviceName">found by string matching from LUID</param>
        /// <param name="deviceIndex">index to reference sub monitors</param>
        /// <param name="capabilities">not used</param>
        /// <param name="length">capability string length from Monitor Configuration Utility device</param>
        /// <returns>True success false if failed</returns>
        internal static bool GetCapabilitiesStringLength(string deviceName, uint deviceIndex, string capabilities, out uint length)
        {
            // Reads the capabilities string length of the chosen physical monitor using the same
            // lookup sequence; length stays 0 on each early failure.
            bool success = false;
            length = 0;
            var findstruct = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findstruct);
            if (findstruct.hMonitor == IntPtr.Zero)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            var numPhysicalMonitors = GetPhysicalMonitorCount(findstruct.hMonitor);
            if (deviceIndex >= numPhysicalMonitors)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, numPhysicalMonitors);
                return false;
            }

            var monitors = new PhysicalMonitor[numPhysicalMonitors];
            try
            {
                // && short-circuits, so the length query runs only after the handles were fetched;
                // if either call fails, success stays false and nothing is logged, and length
                // stays 0 if the length call never ran.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findstruct.hMonitor, numPhysicalMonitors, monitors) &&
                    Win32API.GetCapabilitiesStringLength(monitors[deviceIndex].hPhysicalMonitor, out length))
                {
                    success = true;                    
                }
            }
            finally
            {
                // Close all the monitors we found
                if (!Win32API.DestroyPhysicalMonitors(numPhysicalMonitors, monitors))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            return success;
        }

        /// <summary>
        /// Retrieve a given Monitor Configuration Utility string from the display interface
        /// </summary>
        /// <param name="deviceName">string representation of display device name</param>
        /// <param name="deviceIndex">numeric index to express the index of the sub-monitor</param>
        /// <param name="bufferLength">suggested lpszASCIICapabilitiesString buffer</param>
        /// <param name="capabilities">Capability string result</param>
        /// <returns>
        /// success indication
        /// </returns>
        /// <remarks>
        /// Callers must test for empty results.
        /// </remarks>
        public static bool GetCapabilitiesString(string deviceName, uint deviceIndex, uint bufferLength, out string capabilities)
        {
            // Reads the capabilities string of the chosen physical monitor into a StringBuilder;
            // bufferLength sets both the builder's capacity and the buffer size passed to the
            // request.
            var findstruct = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findstruct);
            if (findstruct.hMonitor == IntPtr.Zero)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                // capabilities is an out parameter and must be assigned on every path, so early
                // failures give an empty string.
                capabilities = string.Empty;
                return false;
            }

            var physicalmonitors = GetPhysicalMonitorCount(findstruct.hMonitor);
            if (deviceIndex >= physicalmonitors)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalmonitors);
                capabilities = string.Empty;
                return false;
            }

            bool success = false;
            var physicaldevice = new PhysicalMonitor[physicalmonitors];
            var capabilitystring = new StringBuilder();

            // Convert.ToInt32 throws OverflowException for a bufferLength above int.MaxValue; this
            // happens before any handles are fetched, so no cleanup is skipped.
            capabilitystring.EnsureCapacity(Convert.ToInt32(bufferLength));
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findstruct.hMonitor, physicalmonitors, physicaldevice))
                {
                    // The builder serves as the output buffer and bufferLength as its stated size,
                    // for the physical monitor at deviceIndex only.
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicaldevice[deviceIndex].hPhysicalMonitor, capabilitystring, bufferLength))
                    {
                        success = true;
                    }
                    else
                    {
                        // This failure goes to the console rather than to the trace source.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                // Close all the monitors we found
                if (!Win32API.DestroyPhysicalMonitors(physicalmonitors, physicaldevice))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // The builder's text is returned even when the request failed, and it can then be
            // empty; per the remarks, callers check for that.
            capabilities = capabilitystring.ToString();
            return success;
        }
    }
}
