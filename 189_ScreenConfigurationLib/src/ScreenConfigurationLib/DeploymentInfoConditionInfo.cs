using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using PRIRORA.ScreenConfigurationLib;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// External API's to capture information about display monitors.
    /// Documentation for these APIs can be found in
    /// Windows 10 Display Driver Support API's (https://msdn.microsoft.com/en-us/library/windows/hardware/ff549837(v=vs.85).aspx)
    /// </summary>
    internal static class DeploymentInfoConditionInfo
    {
        /// <summary>
        /// Only Warning and above are emitted by default, so the Verbose and Information traces
        /// below stay silent unless the switch level is lowered.
        /// </summary>
        static readonly PRIRORA.Severity.SeverityTraceSource s_traceSource = new PRIRORA.Severity.SeverityTraceSource("Win32Calls", SourceLevels.Warning);
        /// <summary>
        /// Get the source device name for a display adapter given an 'ADAPTER_LUID' and source id.
        /// </summary>
        /// <param name="adapterId">Adapter identifier.</param>
        /// <param name="sourceId">Source identifier.</param>
        /// <returns>The source device name structure.</returns>
        internal static Win32API.DisplayConfigSourceDeviceName DisconnectNetwork(Win32API.LUID adapterId, UInt32 sourceId)
        {
            // On failure the struct is still returned with the header filled in and the name
            // fields left as the API wrote them, so callers cannot tell success from failure by
            // the return alone.
            Win32API.DisplayConfigSourceDeviceName sourceName = new Win32API.DisplayConfigSourceDeviceName();
            sourceName.header.type = Win32API.DisplayConfigDeviceInfoType.SourceName;
            // The size must be that of the whole marshalled struct, header included; the display
            // configuration calls check it against the requested info type and reject a mismatch.
            sourceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName));
            sourceName.header.adapterId = adapterId;
            sourceName.header.id = sourceId;

            int result = Win32API.DisplayConfigGetSourceDeviceName(ref sourceName);
            if (Win32API.ERROR_SUCCESS != result)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return sourceName;
            }
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", sourceName.viewGdiDeviceName);
            return sourceName;
        }

        /// <summary>
        /// Get the target device name for a monitor given an 'ADAPTER_LUID' and target id.
        /// </summary>
        /// <param name="adapterId">Adapter identifier.</param>
        /// <param name="targetId">Target identifier.</param>
        /// <returns>The target device name structure.</returns>
        internal static Win32API.DisplayConfigTargetDeviceName ReplaceControl(Win32API.LUID adapterId, UInt32 targetId)
        {
            // As with the source name, a failed call still returns the struct, and only the trace
            // shows the error.
            Win32API.DisplayConfigTargetDeviceName targetName = new Win32API.DisplayConfigTargetDeviceName();
            targetName.header.type = Win32API.DisplayConfigDeviceInfoType.TargetName;
            // The header size covers the full target-name struct, not only the header.
            targetName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
            targetName.header.adapterId = adapterId;
            targetName.header.id = targetId;

            int result = Win32API.DisplayConfigGetTargetDeviceName(ref targetName);
            if (Win32API.ERROR_SUCCESS != result)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return targetName;
            }
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", targetName);
            return targetName;
        }

        /// <summary>
        /// Get the name of a display adapter given an 'ADAPTER_LUID' and specified id.
        /// </summary>
        /// <param name="adapterId">Adapter identifier.</param>
        /// <param name="id">Identifier.</param>
        /// <returns>The adapter name structure.</returns>
        internal static Win32API.DisplayConfigAdapterName LoadCondition(Win32API.LUID adapterId, UInt32 id)
        {
            // A failed call returns the struct with whatever the API left in it; callers get no
            // error code.
            Win32API.DisplayConfigAdapterName adapterName = new Win32API.DisplayConfigAdapterName();
            adapterName.header.type = Win32API.DisplayConfigDeviceInfoType.AdapterName;
            adapterName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName));
            adapterName.header.adapterId = adapterId;
            adapterName.header.id = id;

            int result = Win32API.DisplayConfigGetAdapterName(ref adapterName);
            if (Win32API.ERROR_SUCCESS != result)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return adapterName;
            }
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapterName.adapterDevicePath);
            return adapterName;
        }

        /// <summary>
        /// Get the preferred mode for a monitor identified with a 'ADAPTER_LUID' and specified id
        /// </summary>
        /// <param name="adapterId">Adapter identifier.</param>
        /// <param name="targetId">Target identifier.</param>
        /// <returns>The preferred mode structure.</returns>
        internal static Win32API.DisplayConfigTargetPreferredMode FormatLine(Win32API.LUID adapterId, UInt32 targetId)
        {
            Win32API.DisplayConfigTargetPreferredMode preferredMode = new Win32API.DisplayConfigTargetPreferredMode();
            // The enum member is used with its spelling as declared.
            preferredMode.header.type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode;
            // The size must match the preferred-mode struct exactly for the call to accept the
            // request type.
            preferredMode.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode));
            preferredMode.header.adapterId = adapterId;
            preferredMode.header.id = targetId;

            int result = Win32API.DisplayConfigGetTargetPreferredMode(ref preferredMode);
            if (Win32API.ERROR_SUCCESS != result)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return preferredMode;
            }
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);
            return preferredMode;
        }

        /// <summary>
        /// Monitor enumeration callback that stores the handle of the monitor whose device name matches.
        /// </summary>
        /// <param name="hMonitor">Handle of the enumerated monitor.</param>
        /// <param name="hdcMonitor">Device context of the enumerated monitor.</param>
        /// <param name="monitorRect">Monitor rectangle.</param>
        /// <param name="findData">Device name to look for and the found handle.</param>
        /// <returns>False to stop enumeration, true to continue.</returns>
        internal static bool CheckMenu(IntPtr hMonitor, IntPtr hdcMonitor, ref Win32API.RECT monitorRect, ref Win32API.MonitorFindStruct findData)
        {
            // The size field must be set before GetMonitorInfo, which uses it to decide whether to
            // fill the extended struct that carries szDevice.
            Win32API.MonitorInfoEx monitorInfo = new Win32API.MonitorInfoEx();
            monitorInfo.size = (uint)Marshal.SizeOf<Win32API.MonitorInfoEx>(monitorInfo);

            // If device name not set, then finished enumeration.
            if (String.IsNullOrEmpty(findData.deviceName))
            {
                // Returning true keeps enumeration going, so an empty or null name visits every
                // monitor and leaves hMonitor at zero.
                return true;
            }

            if (Win32API.GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // The comparison is ordinal and case-sensitive, so the name must match szDevice
                // exactly.
                if (findData.deviceName.Equals(monitorInfo.szDevice))
                {
                    // This is the monitor we're looking for, so store handle.
                    findData.hMonitor = hMonitor;
                    s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findData.deviceName);
                    return false; // Stop enumeration.
                }
            }
            else
            {
                // A failure on one monitor does not stop the search; enumeration moves on to the
                // next one.
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findData.deviceName, Marshal.GetLastWin32Error());
            }

            // Returning true lets EnumDisplayMonitors carry on, and when nothing matches,
            // findData.hMonitor keeps whatever the caller set.
            return true; // Continue enumeration
        }

        /// <summary>
        /// Given a monitor device name and parameter code, returns current parameter value.
        /// 
        /// 'vcpParam' and 'currentValue' can be looked up using DDC/CI or Virtual Control Panel SDK
        /// (DXVA2 custom parameter). A full list can be found at:
        /// http://msdn.microsoft.com/en-us/library/windows/hardware/ff562885(v=vs.85).aspx
        /// </summary>
        /// <param name="deviceName">Monitor device name</param>
        /// <param name="deviceIndex">Index of physical monitor, for monitors that support multiple physical monitors.</param>
        /// <param name="vcpParam">VCP parameter.</param>
        /// <param name="currentValue">Current value of the parameter.</param>
        /// <param name="maxValue">Maximum value of the parameter.</param>
        /// <returns>True if the value was read.</returns>
        internal static bool NavigateLine(string deviceName, uint deviceIndex, int vcpParam, out uint currentValue, out uint maxValue)
        {
            // The outputs are zeroed first so that every false return leaves them at 0.
            currentValue = 0;
            maxValue = 0;
            bool result = false;

            Win32API.MonitorFindStruct findData = new Win32API.MonitorFindStruct();
            findData.deviceName = deviceName;
            findData.hMonitor = IntPtr.Zero;

            // findData is passed by reference, so the callback's write to hMonitor is seen here
            // after enumeration ends.
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, CheckMenu, ref findData);

            // When no monitor matches, the method returns false without tracing the miss, unlike
            // the other lookups.
            if (findData.hMonitor != IntPtr.Zero)
            {
                // If the count query fails, the value returned may be 0, and then any deviceIndex
                // fails the check below.
                uint monitorCount = CheckSelection(findData.hMonitor);

                // Sanity check to make sure that deviceIndex is valid.
                if (deviceIndex >= monitorCount)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, monitorCount);
                    return false;
                }

                // The array length must equal monitorCount, since the same count is passed both to
                // fill the array and to destroy it.
                Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[monitorCount];
                // The handles are released in the finally block even when the query fails or
                // throws, which avoids leaking physical monitor handles.
                try
                {
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, monitorCount, physicalMonitors))
                    {
                        // deviceIndex has already been checked against monitorCount, so this index
                        // is in range.
                        Win32API.PhysicalMonitor physicalMonitor = physicalMonitors[deviceIndex];
                        Win32API.VirtualControlPanelType vcpType;
                        uint current; // Current value
                        uint max; // Max value

                        // Parameters are defined as single-byte values (http://msdn.microsoft.com/en-us/library/windows/hardware/ff559153(v=vs.85).aspx)
                        byte vcpCode = (byte)vcpParam;
                        // vcpType is read but not passed back to the caller.
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, vcpCode, out vcpType, out current, out max))
                        {
                            currentValue = current;
                            maxValue = max;
                            result = true;
                        }
                        else
                        {
                            s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // Close all the physical monitors
                    if (!Win32API.DestroyPhysicalMonitors(monitorCount, physicalMonitors))
                    {
                        s_traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get the number of physical monitors bound to a monitor handle
        /// </summary>
        /// <param name="hMonitor">Monitor handle.</param>
        /// <returns>Number of physical monitors.</returns>
        private static uint CheckSelection(IntPtr hMonitor)
        {
            // The out value is used whether or not the call succeeded, so on failure the returned
            // count is whatever the API left in it.
            uint monitorCount;
            // Number of physical monitors are bound to source monitor
            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out monitorCount))
            {
                s_traceSource.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", monitorCount, hMonitor);
            }
            else
            {
                int error = Marshal.GetLastWin32Error();
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, error);
            }
            return monitorCount;
        }

        /// <summary>
        /// Update VCP value for a device. This method performs a lookup on the open display handles to
        /// determine if a screen exists (via HMONITOR) that matches the supplied deviceName.
        ///
        /// 'vcpValue' can be looked up using DDC/CI or Virtual Control Panel SDK
        /// (DXVA2 custom parameter). A full list can be found at:
        /// http://msdn.microsoft.com/en-us/library/windows/hardware/ff562885(v=vs.85).aspx
        /// </summary>
        /// <param name="deviceName">Monitor device name.</param>
        /// <param name="deviceIndex">Index of physical monitor, for monitors that support multiple physical monitors.</param>
        /// <param name="vcpParam">VCP parameter.</param>
        /// <param name="vcpValue">VCP value to set.</param>
        /// <returns>True if the value was set.</returns>
        internal static bool ListPane(string deviceName, uint deviceIndex, int vcpParam, uint vcpValue)
        {
            Win32API.MonitorFindStruct findData = new Win32API.MonitorFindStruct();
            findData.deviceName = deviceName;
            findData.hMonitor = IntPtr.Zero;

            // This is the same lookup as the getter; an empty deviceName never matches and ends in
            // the false return below.
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, CheckMenu, ref findData);

            if (findData.hMonitor == IntPtr.Zero)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            uint monitorCount = CheckSelection(findData.hMonitor);
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", monitorCount, deviceName, deviceIndex);

            // Sanity check to make sure that deviceIndex is valid.
            if (deviceIndex >= monitorCount)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, monitorCount);
                return false;
            }

            // The length must stay equal to monitorCount, which is passed again to
            // DestroyPhysicalMonitors.
            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[monitorCount];

            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, monitorCount, physicalMonitors))
                {
                    int error = Marshal.GetLastWin32Error();
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, error);
                    return false;
                }

                // Casting to byte keeps only the low 8 bits, so for example 0x110 becomes VCP code
                // 0x10.
                if (!Win32API.SetVCPFeature(physicalMonitors[deviceIndex].hPhysicalMonitor, (byte)vcpParam, vcpValue))
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    // The return inside the try still runs the finally block, so the handles are
                    // destroyed on every path.
                    return false;
                }

                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                // Close all the physical monitors
                if (!Win32API.DestroyPhysicalMonitors(monitorCount, physicalMonitors))
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // This is reached only after a successful set, because every failure returns earlier.
            s_traceSource.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpParam, vcpValue);
            return true;
        }

        /// <summary>
        /// Get capability length for monitor
        /// </summary>
        /// <param name="deviceName">Monitor device name.</param>
        /// <param name="deviceIndex">Index of physical monitor.</param>
        /// <param name="capabilities">Not used.</param>
        /// <param name="capabilitiesLength">Length of the capabilities string.</param>
        /// <returns>True if the length was read.</returns>
        internal static bool AddMenu(string deviceName, uint deviceIndex, string capabilities, out uint capabilitiesLength)
        {
            bool result = false;
            // The length stays 0 on every failure path.
            capabilitiesLength = 0;

            Win32API.MonitorFindStruct findData = new Win32API.MonitorFindStruct();
            findData.deviceName = deviceName;
            findData.hMonitor = IntPtr.Zero;

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, CheckMenu, ref findData);

            if (findData.hMonitor == IntPtr.Zero)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            uint monitorCount = CheckSelection(findData.hMonitor);

            // Sanity check to make sure that deviceIndex is valid.
            if (deviceIndex >= monitorCount)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, monitorCount);
                return false;
            }

            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[monitorCount];

            try
            {
                // Get array of structs that contains physical monitor handles.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, monitorCount, physicalMonitors))
                {
                    // A failure here leaves result false without logging the Win32 error.
                    if (Win32API.GetCapabilitiesStringLength(physicalMonitors[deviceIndex].hPhysicalMonitor, out capabilitiesLength))
                    {
                        result = true;
                    }
                }
            }
            finally
            {
                // Close all the physical monitors
                if (!Win32API.DestroyPhysicalMonitors(monitorCount, physicalMonitors))
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return result;
        }

        /// <summary>
        /// Get capabilities data from monitor
        /// </summary>
        /// <param name="deviceName">Monitor device name.</param>
        /// <param name="deviceIndex">Index of physical monitor.</param>
        /// <param name="capabilitiesLength">Length of the capabilities string.</param>
        /// <param name="capabilities">Capabilities string read from the monitor.</param>
        /// <returns>True if the capabilities were read.</returns>
        public static bool CloseAspect(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilities)
        {
            Win32API.MonitorFindStruct findData = new Win32API.MonitorFindStruct();
            findData.deviceName = deviceName;
            findData.hMonitor = IntPtr.Zero;

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, CheckMenu, ref findData);

            if (findData.hMonitor == IntPtr.Zero)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                capabilities = String.Empty;
                return false;
            }

            uint monitorCount = CheckSelection(findData.hMonitor);

            // Sanity check to make sure that deviceIndex is valid.
            if (deviceIndex >= monitorCount)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, monitorCount);
                capabilities = String.Empty;
                return false;
            }

            bool result = false;
            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[monitorCount];
            // The buffer is sized from the caller's length, which is normally the value read by
            // AddMenu for the same monitor and index.
            StringBuilder buffer = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for a length above int.MaxValue, and it
            // does so before any handle is opened.
            buffer.EnsureCapacity(Convert.ToInt32(capabilitiesLength));

            try
            {
                // Get array of structs that contains physical monitor handles.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, monitorCount, physicalMonitors))
                {
                    // The caller's length is passed as the buffer size, so a length larger than
                    // the buffer's capacity could let the API write beyond what was reserved.
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalMonitors[deviceIndex].hPhysicalMonitor, buffer, capabilitiesLength))
                    {
                        result = true;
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
                // Close all the physical monitors
                if (!Win32API.DestroyPhysicalMonitors(monitorCount, physicalMonitors))
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // The buffer's contents are returned even when the call failed, which then is usually
            // an empty string.
            capabilities = buffer.ToString();
            return result;
        }
    }
}
