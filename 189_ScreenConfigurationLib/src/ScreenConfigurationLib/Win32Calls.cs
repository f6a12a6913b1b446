using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using PRIRORA.ScreenConfigurationLib;
using static PRIRORA.ScreenConfigurationLib.Win32API;
namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// Functions for enumeration of display.
    /// </summary>
    internal static class Win32Calls
    {
        /// <summary>
        /// The source level is Warning, so the Verbose and Information events below are dropped
        /// unless the level is raised in configuration; only Error events reach the log by default.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("Win32Calls", SourceLevels.Warning);
        /// <summary>
        /// DisplayConfigGetSourceDeviceName retrieves the adapter-specific source device name and GDI device name for the specified adapter and source identifier
        /// </summary>
        /// <param name="adapterId">adapter identifier</param>
        /// <param name="sourceId">source identifier obtained from a DisplayConfigPathSourceInfo structure.</param>
        /// <returns>DisplayConfigSourceDeviceName structure</returns>
        internal static DisplayConfigSourceDeviceName GetSourceDeviceName([In] LUID adapterId, uint sourceId)
        {
            // The header type and size tell DisplayConfigGetDeviceInfo which structure it was
            // given. The size must be the marshalled size of the whole structure, not just the
            // header, or the call fails.
            DisplayConfigSourceDeviceName output = new DisplayConfigSourceDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.SourceName,
                    size = (uint) Marshal.SizeOf(typeof (DisplayConfigSourceDeviceName)),
                    adapterId = adapterId,
                    id = sourceId
                }
            };

            // On failure the header is still filled in but the name fields are not, so the
            // returned value cannot be told apart from a real answer; only the trace log records
            // the error code.
            int result = DisplayConfigGetSourceDeviceName(ref output);

            if (Win32API.ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                // The struct is returned even on error, so callers get a zeroed name rather than
                // an exception.
                return output;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", output.viewGdiDeviceName);
            return output;
        }

        /// <summary>
        /// DisplayConfigGetTargetDeviceName retrieves the adapter-specific target device name for the specified adapter and target identifiers.
        /// </summary>
        /// <param name="adapterId">adapter identifier</param>
        /// <param name="targetId">target identifier obtained from <see cref="DisplayConfigPathTargetInfo"/> structure.</param>
        /// <returns><see cref="DisplayConfigTargetDeviceName"/></returns>
        internal static DisplayConfigTargetDeviceName GetTargetDeviceName([In] LUID adapterId, uint targetId)
        {
            // Same header rule as for the source name: type TargetName with the full marshalled
            // structure size.
            DisplayConfigTargetDeviceName output = new DisplayConfigTargetDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName)),
                    adapterId = adapterId,
                    id = targetId
                }
            };

            // On failure only the header holds data; the monitor names in the result stay at their
            // defaults.
            int result = DisplayConfigGetTargetDeviceName(ref output);

            if (Win32API.ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", result);
                return output;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", output);
            return output;
        }

        /// <summary>
        /// DisplayConfigGetAdapterName returns the adapter-specific device name for GPUs, such as Advanced Micro Devices (AMD) and NVIDIA, that are not supported by GDI.
        /// GDI is supported by only VGA and XPDM display miniport drivers that are not specific to certain GPU hardware.
        /// </summary>
        /// <param name="adapterId">adapter identifier</param>
        /// <param name="id">source or target identifier obtained from <see cref="DisplayConfigPathSourceInfo"/> for the source adapter or <see cref="DisplayConfigPathTargetInfo"/> for the target adapter.</param>
        /// <returns><see cref="DisplayConfigAdapterName"/></returns>
        internal static DisplayConfigAdapterName GetAdapterName([In] LUID adapterId, uint id)
        {
            // Type AdapterName with the full marshalled size; the id is passed through as given.
            DisplayConfigAdapterName output = new DisplayConfigAdapterName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.AdapterName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName)),
                    adapterId = adapterId,
                    id = id
                }
            };

            // On failure adapterDevicePath stays at its default and the caller still receives the
            // struct.
            int result = DisplayConfigGetAdapterName(ref output);

            if (Win32API.ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", result);
                return output;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", output.adapterDevicePath);
            return output;
        }

        /// <summary>
        /// DisplayConfigGetTargetPreferredMode retrieves the preferred mode associated with the specified device
        /// The mode is returned as a <see cref="DisplayConfigTargetPreferredMode"/> structure.
        /// </summary>
        /// <param name="adapterId">adapter identifier</param>
        /// <param name="targetId">target identifier obtained from a <see cref="DisplayConfigPathTargetInfo"/> structure.</param>
        /// <returns><see cref="DisplayConfigTargetPreferredMode"/></returns>
        internal static DisplayConfigTargetPreferredMode GetTargetPreferredMode([In] LUID adapterId, uint targetId)
        {
            // Type TargetPrefferedMode with the full marshalled size; a mismatched size makes the
            // call fail.
            DisplayConfigTargetPreferredMode output = new DisplayConfigTargetPreferredMode
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode)),
                    adapterId = adapterId,
                    id = targetId
                }
            };

            // On failure the mode fields stay zeroed and the struct is still returned.
            int result = DisplayConfigGetTargetPreferredMode(ref output);

            if (Win32API.ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", result);
                return output;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", output);
            return output;
        }

        /// <summary>
        /// <see cref="MonitorEnumDelegate"/> the prototype for the delegate to be used with EnumDisplayMonitors
        /// </summary>
        /// <param name="hMonitor">Handle to a display monitor</param>
        /// <param name="hdcMonitor">Handle to a device context</param>
        /// <param name="monitorRect">Pointer to a RECT structure</param>
        /// <param name="findStruct">device name to look for; receives the monitor handle when found</param>
        /// <returns><see cref="bool"/> true means continue enumeration</returns>
        internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect, ref MonitorFindStruct findStruct)
        {
            // we enumerate monitors until the we find the one we're after
            MonitorInfoEx mi = new MonitorInfoEx();
            // The size field must be set before GetMonitorInfo, so the call fills the extended
            // structure, including szDevice, instead of the shorter basic one.
            mi.size = (uint)Marshal.SizeOf(mi);
            // With no name to match, every monitor is skipped and hMonitor stays IntPtr.Zero, so
            // callers treat it as "monitor not found".
            if (string.IsNullOrEmpty(findStruct.deviceName))
            {
                return true;
            }

            // A GetMonitorInfo failure on one monitor does not stop the search; it is logged and
            // enumeration moves on.
            if (Win32API.GetMonitorInfo(hMonitor, ref mi))
            {
                // string.Equals(string) is an ordinal, case-sensitive comparison, so the name must
                // match szDevice exactly.
                if (findStruct.deviceName.Equals(mi.szDevice))
                {
                    findStruct.hMonitor = hMonitor;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findStruct.deviceName);

                    // Returning false stops EnumDisplayMonitors at the first match, so hMonitor
                    // holds the first monitor with this name.
                    return false;
                }
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findStruct.deviceName, Marshal.GetLastWin32Error());
            }
            return true;
        }

        /// <summary>
        /// get the monitor VCP parameter value.  This gets the current value as well as the maximum possible value.
        /// there are two ways to access: high-level and low-level access.  The high level is what most people want to use.
        /// Some mission-critical stuff may need low level access but that's rare.
        /// 
        /// c.f. http://msdn.microsoft.com/en-us/library/windows/desktop/dd692974(v=vs.85).aspx
        /// </summary>
        /// <param name="deviceName">display device name</param>
        /// <param name="deviceIndex">index of the physical monitor</param>
        /// <param name="vcpCode">VCP code to read</param>
        /// <param name="value">current VCP value</param>
        /// <param name="maximumValue">maximum possible VCP value</param>
        /// <returns>true if the value was read</returns>
        internal static bool GetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, out uint value, out uint maximumValue)
        {
            // The outputs start at zero, so on every failure path the caller sees value 0 and
            // maximum 0 and gets false.
            value = 0;
            maximumValue = 0;
            // This turns true only when the VCP read itself succeeds; every other path returns
            // false.
            bool changed = false;

            MonitorFindStruct findstruct = new MonitorFindStruct();
            findstruct.deviceName = deviceName;
            findstruct.hMonitor = IntPtr.Zero;

            // If no monitor matches, hMonitor stays IntPtr.Zero and the method returns false
            // without logging.
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, Win32Calls.MonitorEnumFindProc, ref findstruct);
            if (findstruct.hMonitor != IntPtr.Zero)
            {
                // call a quick query to figure out how many physical monitors there are
                uint physicalMonitorsCount = Win32Calls.GetPhysicalMonitorCount(findstruct.hMonitor);

                // check the index parameter for valid range
                if (deviceIndex >= physicalMonitorsCount)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                    return false;
                }

                // The array length must equal the count passed to both
                // GetPhysicalMonitorsFromHMONITOR and DestroyPhysicalMonitors.
                PhysicalMonitor[] monitors = new PhysicalMonitor[physicalMonitorsCount];
                try
                {
                    // If this call fails, no error is logged here, but the finally block below
                    // still runs.
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(findstruct.hMonitor, physicalMonitorsCount, monitors))
                    {
                        PhysicalMonitor m = monitors[deviceIndex];

                        Win32API.VirtualControlPanelType currentValue;
                        uint currentValueResult;
                        uint maxValueResult;
                        // Only the low 8 bits of vcpCode are kept. For example, 0x110 is sent as
                        // 0x10.
                        byte firstParam = (byte)vcpCode;
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(m.hPhysicalMonitor, firstParam, out currentValue, out currentValueResult, out maxValueResult))
                        {
                            // The reported VCP type is read but not used; only the current and
                            // maximum values are returned.
                            value = currentValueResult;
                            maximumValue = maxValueResult;
                            changed = true;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // always clean up
                    if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, monitors))
                    {
                        // A cleanup failure is only logged; it does not change the return value.
                        traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// The return value comes from whatever the API wrote to the out parameter. A count of zero
        /// makes every deviceIndex fail the range checks that follow.
        /// </summary>
        private static uint GetPhysicalMonitorCount(IntPtr hMonitor)
        {
            uint physicalMonitorsCount;
            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out physicalMonitorsCount))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicalMonitorsCount, hMonitor);
            }
            else
            {
                int lastWin32Error = Marshal.GetLastWin32Error();
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, lastWin32Error);
            }
            return physicalMonitorsCount;
        }

        /// <summary>
        /// This function will set a monitor VCP parameter 
        /// </summary>
        /// <param name="deviceName">display device name</param>
        /// <param name="deviceIndex">index of the physical monitor</param>
        /// <param name="vcpCode">VCP code to set</param>
        /// <param name="value">new VCP value</param>
        /// <returns>true if the value was set</returns>
        internal static bool SetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, uint value)
        {
            // Looks up the monitor handle with the same enumeration callback used by the getter.
            MonitorFindStruct findstruct = new MonitorFindStruct();
            findstruct.deviceName = deviceName;
            findstruct.hMonitor = IntPtr.Zero;

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, Win32Calls.MonitorEnumFindProc, ref findstruct);

            // no monitor - so return
            if (findstruct.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            // call a quick query to figure out how many physical monitors there are
            uint physicalMonitorsCount = Win32Calls.GetPhysicalMonitorCount(findstruct.hMonitor);

            // deviceIndex is zero-based: with 2 physical monitors, valid indexes are 0 and 1.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physicalMonitorsCount, deviceName, deviceIndex);

            // check the index parameter for valid range
            if (deviceIndex >= physicalMonitorsCount)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                return false;
            }
            
            // okay, create an array of given size and retrieve the monitors
            PhysicalMonitor[] monitors = new PhysicalMonitor[physicalMonitorsCount];
            // Every return inside this try still runs the finally block, so the physical monitor
            // handles are released on every exit path.
            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(findstruct.hMonitor, physicalMonitorsCount, monitors))
                {
                    int lastWin32Error = Marshal.GetLastWin32Error();
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, lastWin32Error);
                    return false;
                }

                // As with reads, only the low byte of vcpCode reaches the monitor.
                if (!Win32API.SetVCPFeature(monitors[deviceIndex].hPhysicalMonitor, (byte)vcpCode, value))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                // always clean up
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, monitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // This runs after cleanup, so the success event is logged even if
            // DestroyPhysicalMonitors failed.
            traceSource.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, value);
            return true;
        }

        /// <summary>
        /// This function returns the length of the capabilities string
        /// This function determines the current capabilities of the monitor and determines the required output buffer size
        /// </summary>
        /// <param name="deviceName">display device name</param>
        /// <param name="deviceIndex">index of the physical monitor</param>
        /// <param name="capabilities">not used</param>
        /// <param name="length">length of the capabilities string</param>
        /// <returns>true if the length was read</returns>
        internal static bool GetCapabilitiesStringLength(string deviceName, uint deviceIndex, string capabilities, out uint length)
        {
            // Stays false unless both the physical monitor lookup and the length query succeed; in
            // that case length is left at 0.
            bool status = false;
            length = 0;

            MonitorFindStruct findstruct = new MonitorFindStruct();
            findstruct.deviceName = deviceName;
            findstruct.hMonitor = IntPtr.Zero;

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, Win32Calls.MonitorEnumFindProc, ref findstruct);

            // no monitor - so return
            if (findstruct.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            // call a quick query to figure out how many physical monitors there are
            uint physicalMonitorsCount = Win32Calls.GetPhysicalMonitorCount(findstruct.hMonitor);

            // check the index parameter for valid range
            if (deviceIndex >= physicalMonitorsCount)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                return false;
            }

            // okay, create an array of given size and retrieve the monitors
            PhysicalMonitor[] monitors = new PhysicalMonitor[physicalMonitorsCount];
            // Neither a failed lookup nor a failed length query is logged here; the caller only
            // sees false.
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findstruct.hMonitor, physicalMonitorsCount, monitors))
                {
                    // The length from this call is meant as the buffer size to pass to
                    // GetCapabilitiesString.
                    if (Win32API.GetCapabilitiesStringLength(monitors[deviceIndex].hPhysicalMonitor, out length))
                    {
                        status = true;
                    }
                }
            }
            finally
            {
                // always clean up
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, monitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return status;
        }

        /// <summary>
        /// this function returns the monitor's capabilities string 
        /// </summary>
        /// <param name="deviceName">display identifier</param>
        /// <param name="deviceIndex">monitor number</param>
        /// <param name="length">size of the string</param>
        /// <param name="capabilities">capability string built by the DDC/CI protocol</param>
        /// <returns>true if the capabilities string was read</returns>
        public static bool GetCapabilitiesString(string deviceName, uint deviceIndex, uint length, out string capabilities)
        {
            // The lookup, index check and cleanup steps follow the same pattern as
            // SetVCPParameter.
            MonitorFindStruct findstruct = new MonitorFindStruct();
            findstruct.deviceName = deviceName;
            findstruct.hMonitor = IntPtr.Zero;

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, Win32Calls.MonitorEnumFindProc, ref findstruct);

            // no monitor - so return
            if (findstruct.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                // On the early returns, capabilities is set to an empty string rather than null.
                capabilities = string.Empty;
                return false;
            }

            // call a quick query to figure out how many physical monitors there are
            uint physicalMonitorsCount = Win32Calls.GetPhysicalMonitorCount(findstruct.hMonitor);

            // check the index parameter for valid range
            if (deviceIndex >= physicalMonitorsCount)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                capabilities = string.Empty;
                return false;
            }

            // okay, create an array of given size and retrieve the monitors
            bool status = false;
            PhysicalMonitor[] monitors = new PhysicalMonitor[physicalMonitorsCount];
            // The builder is the output buffer that CapabilitiesRequestAndCapabilitiesReply writes
            // into.
            StringBuilder stringBuilder = new StringBuilder();
            // The buffer capacity is reserved before the native call. Convert.ToInt32 throws
            // OverflowException if length is above int.MaxValue, and this happens before the try
            // block.
            stringBuilder.EnsureCapacity(Convert.ToInt32(length));
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findstruct.hMonitor, physicalMonitorsCount, monitors))
                {
                    // length tells the API how many characters the buffer may hold. It should be
                    // the value from GetCapabilitiesStringLength.
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(monitors[deviceIndex].hPhysicalMonitor, stringBuilder, length))
                    {
                        status = true;
                    }
                    else
                    {
                        // This failure is written to the console, not to the trace log.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                // always clean up
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, monitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Runs after cleanup. On failure the builder normally holds nothing, so capabilities
            // is usually empty while status is false.
            capabilities = stringBuilder.ToString();
            return status;
        }
    }
}
