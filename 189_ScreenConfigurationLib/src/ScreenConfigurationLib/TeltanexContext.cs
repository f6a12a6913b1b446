/*
 * Wraps Windows display APIs in two groups. The DisplayConfig queries each fill a header with a
 * request type, the struct's marshaled size, an adapter LUID and an id, call one native function,
 * trace the outcome and return the struct. The DDC/CI methods share one path: enumerate display
 * monitors with FormatReference as callback to find the HMONITOR whose GDI device name matches,
 * count its physical monitors with InsertMenu, check the index against that count, fetch the
 * physical monitor handles, make one VCP or capabilities call, and destroy the handles in a
 * finally block. SelectToolbar reports a capabilities string length of the kind AllocateGroup
 * takes to size its buffer. All methods log through one shared trace source.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib.Win32API;
using static PRIRORA.ScreenConfigurationLib.Win32API.Win32Api;


namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// Wires to Windows APIs to get and set display attributes.
    /// </summary>
    internal static class TeltanexContext
    {
        /// <summary>
        /// Shared by every method below; it is created with SourceLevels.Warning, which in
        /// SourceLevels terms ranks above Information and Verbose.
        /// </summary>
        private static readonly SeverityTraceSource TraceOutput = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        #region DisplayConfig APIs

        /// <summary>
        /// Gets all properties related to a display source and packages them into a DisplayConfigSourceDeviceName structure.
        /// </summary>
        internal static DisplayConfigSourceDeviceName ShowPage(LUID wrapper, uint hGroup)
        {
            // The size field must match the marshaled size of the whole struct and the type field
            // picks the query, so the native call knows which reply layout the buffer holds.
            DisplayConfigSourceDeviceName request = new DisplayConfigSourceDeviceName()
            {
                header = new DisplayConfigDeviceInfoHeader()
                {
                    type = DisplayConfigDeviceInfoType.SourceName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName)),
                    adapterId = wrapper,
                    id = hGroup,
                }
            };

            // The struct is returned on both paths, so a caller cannot tell failure from the
            // return value; only the error trace records it.
            int error = DisplayConfigGetSourceDeviceName(ref request);
            if (ERROR_SUCCESS != error)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Error in GetSourceDeviceName error code {0}", error);
            }
            else
            {
                // Only the GDI device name is traced here, not the whole struct.
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", request.viewGdiDeviceName);
            }

            return request;
        }

        /// <summary>
        /// Gets a unique friendly monitor name, if any, else generic monitor name, and packages it into a DisplayConfigTargetDeviceName structure.
        /// </summary>
        internal static DisplayConfigTargetDeviceName JoinAction(LUID wrapper, uint hGroup)
        {
            // Same header pattern as ShowPage, but the TargetName type makes hGroup act as the
            // target id for this query.
            DisplayConfigTargetDeviceName request = new DisplayConfigTargetDeviceName()
            {
                header = new DisplayConfigDeviceInfoHeader()
                {
                    type = DisplayConfigDeviceInfoType.TargetName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName)),
                    adapterId = wrapper,
                    id = hGroup,
                }
            };

            // A failed call is only traced and the struct is returned anyway, as in ShowPage.
            int error = DisplayConfigGetTargetDeviceName(ref request);
            if (ERROR_SUCCESS != error)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Error in GetTargetDeviceName error code {0}", error);
            }
            else
            {
                // Passes the whole struct, so the trace shows whatever its ToString produces.
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", request);
            }

            return request;
        }

        /// <summary>
        /// Gets the driver device path and packages it into a DisplayConfigAdapterName structure.
        /// </summary>
        internal static DisplayConfigAdapterName ClosePlugin(LUID wrapper, uint hGroup)
        {
            // Same header pattern with the AdapterName type; the reply carries the adapter's
            // device path.
            DisplayConfigAdapterName request = new DisplayConfigAdapterName()
            {
                header = new DisplayConfigDeviceInfoHeader()
                {
                    type = DisplayConfigDeviceInfoType.AdapterName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName)),
                    adapterId = wrapper,
                    id = hGroup,
                }
            };

            // A failed call is only traced and the struct is still returned, as in the other
            // queries.
            int error = DisplayConfigGetAdapterName(ref request);
            if (ERROR_SUCCESS != error)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Error in GetAdapterName error code {0}", error);
            }
            else
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetAdapterName: {0}", request.adapterDevicePath);
            }

            return request;
        }

        /// <summary>
        /// Gets the target's preferred resolution and refresh rate and packages them into DisplayConfigTargetPreferredMode
        /// </summary>
        internal static DisplayConfigTargetPreferredMode SplitPackage(LUID wrapper, uint hGroup)
        {
            // Same header pattern with the preferred-mode type, whose reply holds the target's
            // preferred resolution and refresh rate.
            DisplayConfigTargetPreferredMode request = new DisplayConfigTargetPreferredMode()
            {
                header = new DisplayConfigDeviceInfoHeader()
                {
                    type = DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode)),
                    adapterId = wrapper,
                    id = hGroup,
                }
            };

            // As in the other queries, an error code here is only traced and the struct is
            // returned either way.
            int error = DisplayConfigGetTargetPreferredMode(ref request);
            if (ERROR_SUCCESS != error)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Error in GetPreferredMode error code {0}", error);
            }
            else
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPreferredMode: {0}", request);
            }

            return request;
        }

        #endregion

        #region User32 APIs

        /// <summary>
        /// Serves as a delegate method to EnumDisplayMonitors, enumerates monitors for specific name.
        /// </summary>
        internal static bool FormatReference(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, ref MonitorFindStruct data)
        {
            // The size must be set before GetMonitorInfo so the call fills the extended layout
            // that includes szDevice.
            Win32Api.MonitorInfoEx monitorInfo = new Win32Api.MonitorInfoEx();
            monitorInfo.size = (uint)Marshal.SizeOf(monitorInfo);

            // With no name to match, every monitor returns true, so the enumeration runs to the
            // end and hMonitor stays IntPtr.Zero for the caller.
            if (string.IsNullOrEmpty(data.deviceName)) // Used if adapter name is NOT provided.
            {
                return true;
            }

            if (Win32Api.GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // string.Equals here is an exact, case-sensitive ordinal comparison against the
                // monitor's GDI device name.
                if (data.deviceName.Equals(monitorInfo.szDevice))
                {
                    // data is passed by ref, so the handle written here is what the enumerating
                    // caller reads afterwards.
                    data.hMonitor = hMonitor;
                    TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", data.deviceName);
                    // Returning false stops EnumDisplayMonitors, so with duplicate names the first
                    // monitor enumerated wins.
                    return false; // No more hMonitor enumerations needed.
                }
            }
            else
            {
                // A GetMonitorInfo failure on one monitor is traced, but enumeration continues
                // with the next.
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}",
                    data.deviceName, Marshal.GetLastWin32Error());
            }

            // Continue enumerations
            return true;
        }

        #endregion

        #region DDCCI Win32 APIs (Monitor Configuration)
        /// <summary>
        /// Reads one VCP feature from the physical monitor at deviceIndex behind the named display;
        /// both out values stay 0 and the result is false on any failure, including an unmatched
        /// name, which is not traced here.
        /// </summary>
        internal static bool DeployXmlFile(string deviceName, uint deviceIndex, int dwVCPCode, out uint dwCurrentValue, out uint dwMaximumValue)
        {
            dwCurrentValue = 0;
            dwMaximumValue = 0;
            bool success = false;
            // hMonitor starts as IntPtr.Zero so that "not found" can be detected after
            // enumeration.
            Win32Api.MonitorFindStruct data = new Win32Api.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            // Get handle to monitor from device name.
            Win32Api.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, TeltanexContext.FormatReference, ref data);

            if (data.hMonitor != IntPtr.Zero)
            {
                // Physical monitor count for the handle; see InsertMenu for what it returns when
                // the count query fails.
                uint deviceCount = TeltanexContext.InsertMenu(data.hMonitor);

                // deviceIndex is unsigned, so this single check covers the whole range, and a
                // count of 0 rejects every index.
                if (deviceIndex >= deviceCount)
                {
                    TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, deviceCount);
                    return false;
                }

                // The array is sized to exactly the count, and that same count is passed to both
                // the get and destroy calls.
                Win32Api.PhysicalMonitor[] physicalMonitorArray = new Win32Api.PhysicalMonitor[deviceCount];
                try
                {
                    // If fetching the handles fails, nothing is traced and success stays false;
                    // the finally block still runs DestroyPhysicalMonitors.
                    if (Win32Api.GetPhysicalMonitorsFromHMONITOR(data.hMonitor, deviceCount, physicalMonitorArray))
                    {
                        Win32Api.PhysicalMonitor monitor = physicalMonitorArray[deviceIndex];
                        VirtualControlPanelType vcpType;
                        uint currentValue;
                        uint maximumValue;
                        // VCP codes are one byte, so the int is truncated to its low byte: 272
                        // (0x110) becomes 16 (0x10).
                        byte code = (byte)dwVCPCode;

                        // The VCP type reported by the monitor is read but not passed back to the
                        // caller.
                        if (Win32Api.GetVCPFeatureAndVCPFeatureReply(monitor.hPhysicalMonitor, code, out vcpType, out currentValue, out maximumValue))
                        {
                            dwCurrentValue = currentValue;
                            dwMaximumValue = maximumValue;
                            success = true;
                        }
                        else
                        {
                            TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // Runs on every exit from the try, including the early paths; a destroy
                    // failure is only traced and does not change the result.
                    if (!Win32Api.DestroyPhysicalMonitors(deviceCount, physicalMonitorArray))
                    {
                        TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Asks Windows how many physical monitors sit behind one HMONITOR, tracing success or
        /// failure.
        /// </summary>
        private static uint InsertMenu(IntPtr hMonitor)
        {
            uint physicalMonitorCount;
            if (Win32Api.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out physicalMonitorCount))
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicalMonitorCount, hMonitor);
            }
            else
            {
                int error = Marshal.GetLastWin32Error();
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, error);
            }

            // The count is returned on both paths, so on failure the caller gets whatever the
            // native call left in the out parameter.
            return physicalMonitorCount;
        }

        /// <summary>
        /// Writes dwNewValue to one VCP feature on the physical monitor at deviceIndex, returning
        /// true only if the handles were fetched and SetVCPFeature succeeded.
        /// </summary>
        internal static bool AttachDeployment(string deviceName, uint deviceIndex, int dwVCPCode, uint dwNewValue)
        {
            Win32Api.MonitorFindStruct data = new Win32Api.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            // Get handle to monitor from device name.
            Win32Api.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, TeltanexContext.FormatReference, ref data);

            // Unlike DeployXmlFile, an unmatched device name is traced before returning false.
            if (data.hMonitor == IntPtr.Zero)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            uint deviceCount = TeltanexContext.InsertMenu(data.hMonitor);

            TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}",
                deviceCount, deviceName, deviceIndex);

            // Same unsigned bounds check as in DeployXmlFile; a count of 0 rejects every index.
            if (deviceIndex >= deviceCount)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, deviceCount);
                return false;
            }

            Win32Api.PhysicalMonitor[] physicalMonitorArray = new Win32Api.PhysicalMonitor[deviceCount];
            try
            {
                if (!Win32Api.GetPhysicalMonitorsFromHMONITOR(data.hMonitor, deviceCount, physicalMonitorArray))
                {
                    int error = Marshal.GetLastWin32Error();
                    TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, error);
                    // Returning inside the try still runs the finally block, so handles are
                    // destroyed on this path too.
                    return false;
                }

                // Need a byte type for vcp code
                byte code = (byte)dwVCPCode;

                // Only the physical monitor at deviceIndex is written; any others behind the same
                // HMONITOR are untouched.
                if (!Win32Api.SetVCPFeature(physicalMonitorArray[deviceIndex].hPhysicalMonitor, code, dwNewValue))
                {
                    TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }

                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                if (!Win32Api.DestroyPhysicalMonitors(deviceCount, physicalMonitorArray))
                {
                    TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Reached only after the finally block on the success path, since every failure inside
            // the try has already returned false.
            TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", dwVCPCode, dwNewValue);

            return true;
        }

        /// <summary>
        /// Gets the length of the physical monitor's MCCS capabilities string as an out value,
        /// which stays 0 on failure; the string parameter is not read or written.
        /// </summary>
        internal static bool SelectToolbar(string deviceName, uint deviceIndex, string lpsMccsCapabilitiesString, out uint dwMccsCapabilitiesStringLength)
        {
            bool success = false;
            dwMccsCapabilitiesStringLength = 0;

            Win32Api.MonitorFindStruct data = new Win32Api.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            // Get handle to monitor from device name.
            Win32Api.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, TeltanexContext.FormatReference, ref data);

            if (data.hMonitor == IntPtr.Zero)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            uint deviceCount = TeltanexContext.InsertMenu(data.hMonitor);

            if (deviceIndex >= deviceCount)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, deviceCount);
                return false;
            }

            Win32Api.PhysicalMonitor[] physicalMonitorArray = new Win32Api.PhysicalMonitor[deviceCount];
            try
            {
                if (Win32Api.GetPhysicalMonitorsFromHMONITOR(data.hMonitor, deviceCount, physicalMonitorArray))
                {
                    // A failure here, or in fetching the handles, leaves success false without a
                    // trace entry.
                    if (Win32Api.GetCapabilitiesStringLength(physicalMonitorArray[deviceIndex].hPhysicalMonitor, out dwMccsCapabilitiesStringLength))
                    {
                        success = true;
                    }
                }
            }
            finally
            {
                // Handles are released whether or not the length query succeeded.
                if (!Win32Api.DestroyPhysicalMonitors(deviceCount, physicalMonitorArray))
                {
                    TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            return success;
        }

        /// <summary>
        /// Fills lpsMccsCapabilitiesString with the monitor's capabilities reply, using
        /// dwMccsCapabilitiesStringLength both as the builder's capacity and as the buffer length
        /// given to the native call.
        /// </summary>
        public static bool AllocateGroup(string deviceName, uint deviceIndex, uint dwMccsCapabilitiesStringLength, out string lpsMccsCapabilitiesString)
        {
            Win32Api.MonitorFindStruct data = new Win32Api.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            // Get handle to monitor from device name.
            Win32Api.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, TeltanexContext.FormatReference, ref data);

            if (data.hMonitor == IntPtr.Zero)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                // Out parameters must be assigned on every path, so each early return sets an
                // empty string.
                lpsMccsCapabilitiesString = string.Empty;
                return false;
            }

            uint deviceCount = TeltanexContext.InsertMenu(data.hMonitor);

            if (deviceIndex >= deviceCount)
            {
                TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, deviceCount);
                lpsMccsCapabilitiesString = string.Empty;
                return false;
            }

            bool success = false;
            Win32Api.PhysicalMonitor[] physicalMonitorArray = new Win32Api.PhysicalMonitor[deviceCount];

            StringBuilder capabilitiesStringBuilder = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for lengths above int.MaxValue; this
            // happens before any handles are fetched, so nothing needs releasing.
            capabilitiesStringBuilder.EnsureCapacity(Convert.ToInt32(dwMccsCapabilitiesStringLength));

            try
            {
                // If fetching the handles fails, success stays false and the builder is left as it
                // was.
                if (Win32Api.GetPhysicalMonitorsFromHMONITOR(data.hMonitor, deviceCount, physicalMonitorArray))
                {
                    if (Win32Api.CapabilitiesRequestAndCapabilitiesReply(physicalMonitorArray[deviceIndex].hPhysicalMonitor, capabilitiesStringBuilder,
                        dwMccsCapabilitiesStringLength))
                    {
                        success = true;
                    }
                    else
                    {
                        // This failure is written to the console rather than to the trace source.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!Win32Api.DestroyPhysicalMonitors(deviceCount, physicalMonitorArray))
                {
                    TraceOutput.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Built after the finally block, so on failure the caller still gets the builder's
            // contents, which are empty if nothing was written.
            lpsMccsCapabilitiesString = capabilitiesStringBuilder.ToString();
            return success;
        }
        #endregion

    }
}
