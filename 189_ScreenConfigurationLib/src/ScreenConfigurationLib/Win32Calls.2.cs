/*
 * Wraps Win32 display-configuration and monitor-control calls behind static helpers that log
 * through one shared trace source and report failure by return value rather than by exception. The
 * first four helpers fill a request header (request kind, the struct's marshalled size, adapter
 * LUID, id), pass the struct by ref to the native query, and return it whether or not the query
 * succeeded. The VCP and capabilities helpers all follow one path. They enumerate display monitors
 * with MonitorEnumFindProc to turn a GDI device name into a monitor handle, then count and fetch
 * that handle's physical monitors. They act on the entry at deviceIndex and release the fetched
 * array in a finally block. The TRACE define keeps conditional System.Diagnostics trace calls
 * compiled in.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using static PRIRORA.ScreenConfigurationLib.Win32API;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// Stateless apart from the trace field, so every method can be called independently; each VCP
    /// or capabilities call re-enumerates monitors and re-acquires physical monitor handles rather
    /// than caching them.
    /// </summary>
    internal static class Win32Calls
    {
        /// <summary>
        /// Shared by every method here; errors, verbose results and informational counts all go to
        /// this one source, which is created with a Warning source level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);
        /// <summary>
        /// Asks for the GDI device name of a display source identified by adapter LUID and source
        /// id.
        /// </summary>
        internal static DisplayConfigSourceDeviceName GetSourceDeviceName(LUID adapterId, uint id)
        {
            // The header names which device-info request this is and how large the buffer is, so
            // the native call knows how to read and fill the struct; size is taken from the
            // marshalled layout, not the managed one.
            DisplayConfigSourceDeviceName config = new DisplayConfigSourceDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.SourceName,
                    size = (uint) Marshal.SizeOf(typeof (DisplayConfigSourceDeviceName)),
                    adapterId = adapterId,
                    id = id
                }
            };
            int resultStatus = Win32API.DisplayConfigGetSourceDeviceName(ref config);
            if (Win32API.ERROR_SUCCESS != resultStatus)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                "Error in GetSourceDeviceName error code {0}", resultStatus);
                // On failure the struct is still returned with its header set and its result
                // fields at their default values, so callers get no exception and must rely on
                // those fields or the trace output.
                return config;
            }
            trace.TraceEvent(TraceEventType.Verbose, 0,
                "GetSourceDeviceName = {0}", config.viewGdiDeviceName);
            return config;
        }

        /// <summary>
        /// Same request pattern as GetSourceDeviceName, but for a target (monitor connector) and
        /// its friendly and device-path names.
        /// </summary>
        internal static DisplayConfigTargetDeviceName GetTargetDeviceName(LUID adapterId, uint id)
        {
            DisplayConfigTargetDeviceName config = new DisplayConfigTargetDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName)),
                    adapterId = adapterId,
                    id = id
                }
            };
            int resultStatus = Win32API.DisplayConfigGetTargetDeviceName(ref config);
            if (Win32API.ERROR_SUCCESS != resultStatus)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                "Error in GetTargetDeviceName error code {0}", resultStatus);
                return config;
            }
            // The whole struct is passed as the format argument, so the logged text is whatever
            // its ToString produces.
            trace.TraceEvent(TraceEventType.Verbose, 0,
                "GetTargetDeviceName: {0}", config);
            return config;
        }

        /// <summary>
        /// Same request pattern, returning the adapter device path for the given LUID.
        /// </summary>
        internal static DisplayConfigAdapterName GetAdapterName(LUID adapterId, uint id)
        {
            // Adapter name
            DisplayConfigAdapterName config = new DisplayConfigAdapterName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.AdapterName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName)),
                    adapterId = adapterId,
                    id = id
                }
            };
            int resultStatus = Win32API.DisplayConfigGetAdapterName(ref config);
            if (Win32API.ERROR_SUCCESS != resultStatus)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                "Error in GetAdapterName error code {0}", resultStatus);
                return config;
            }
            trace.TraceEvent(TraceEventType.Verbose, 0,
                "GetAdapterName: {0}", config.adapterDevicePath);
            return config;
        }

        /// <summary>
        /// Same request pattern, returning the target's preferred display mode.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode GetTargetPreferredMode(LUID adapterId, uint id)
        {
            // Preferred mode
            DisplayConfigTargetPreferredMode config = new DisplayConfigTargetPreferredMode
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode)),
                    adapterId = adapterId,
                    id = id
                }
            };
            int resultStatus = Win32API.DisplayConfigGetTargetPreferredMode(ref config);
            if (Win32API.ERROR_SUCCESS != resultStatus)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", resultStatus);
                return config;
            }
            trace.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", config);
            return config;
        }

        /// <summary>
        /// EnumDisplayMonitors callback: returning true continues the enumeration and returning
        /// false stops it. The find struct is passed by ref, carrying the wanted device name in and
        /// the matching monitor handle out.
        /// </summary>
        internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect, ref MonitorFindStruct find)
        {
            MonitorInfoEx monitorInfo = new MonitorInfoEx();
            // The size must be set before GetMonitorInfo, because the API uses it to decide
            // whether to fill the extended fields, including szDevice.
            monitorInfo.size = (uint)Marshal.SizeOf<MonitorInfoEx>(monitorInfo);
            
            // An empty or null name can never match, so every monitor is skipped and hMonitor
            // stays IntPtr.Zero.
            if (string.IsNullOrEmpty(find.deviceName))
                return true;
            if (Win32API.GetMonitorInfo(hMonitor, ref monitorInfo))
            { // found monitor
                // Ordinal, case-sensitive comparison against the GDI name reported for this
                // monitor.
                if (find.deviceName.Equals(monitorInfo.szDevice))
                { // found
                    find.hMonitor = hMonitor;
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        "MonitorEnumFindProc found monitor: {0}", find.deviceName);
                    // Stops enumeration at the first match, so with duplicate names the earliest
                    // enumerated monitor wins.
                    return false;
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                        "MonitorEnumFindProc failed to find screen {0}: code {1}", find.deviceName, Marshal.GetLastWin32Error());
            }
            return true;
        }

        /// <summary>
        /// Reads one VCP feature from the physical monitor at deviceIndex behind the named display.
        /// Both out values stay 0 on every failure path, and a device name that matches no monitor
        /// returns false without a trace entry.
        /// </summary>
        internal static bool GetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, out uint maximumValue, out uint currentValue)
        {
            bool retVal = false;
            maximumValue = 0;
            currentValue = 0;
            MonitorFindStruct find = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero, };
            // find the monitor to use
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref find);
            if (IntPtr.Zero != find.hMonitor)
            {   // get the HANDLE for the monitor
                uint physicalMonitorsCount = GetNumberOfPhysicalMonitors(find.hMonitor);
                // The index is bounds-checked against the reported count: with 2 physical
                // monitors, indices 0 and 1 pass and 2 is rejected. A count of 0 rejects every
                // index.
                if (deviceIndex >= physicalMonitorsCount)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                    return false;
                }
                // Sized to the exact count so the native fill and the later destroy agree on the
                // array length.
                PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicalMonitorsCount];
                try
                {
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(find.hMonitor, physicalMonitorsCount, physicalMonitors))
                    {
                        PhysicalMonitor pm = physicalMonitors[deviceIndex];

                        // Read main monitor parameters 
                        byte bEnabled = (byte)vcpCode;
                        // The VCP code is narrowed to one byte for the call, so only its low 8
                        // bits reach the monitor; for example 0x110 is sent as 0x10.
                        VirtualControlPanelType pvct;
                        uint maximum, current;
                        // The reported VCP type goes into pvct and is not passed back to the
                        // caller.
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(pm.hPhysicalMonitor, bEnabled, out pvct, out maximum, out current))
                        {
                            maximumValue = maximum;
                            currentValue = current;
                            retVal = true;
                            // Returning from inside the try still runs the finally block, so the
                            // physical monitor handles are released on success too.
                            return retVal;
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // Runs whenever the array was allocated, including when fetching the physical
                    // monitors failed or the feature read failed.
                    if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, physicalMonitors))
                        trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns how many physical monitors sit behind one display handle; on failure it logs the
        /// Win32 error and returns whatever the native call left in count.
        /// </summary>
        private static uint GetNumberOfPhysicalMonitors(IntPtr hMonitor)
        {
            uint count;
            if (!Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out count))
            {
                int error = Marshal.GetLastWin32Error();
                trace.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, error);
                return count;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", count, hMonitor);
            return count;
        }

        /// <summary>
        /// Writes one VCP feature value to the physical monitor at deviceIndex. It returns true
        /// only if the monitor lookup, the index check, the physical monitor fetch and
        /// SetVCPFeature all succeed.
        /// </summary>
        internal static bool SetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, uint value)
        {
            MonitorFindStruct find = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero, };
            // find the monitor to use
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref find);
            if (IntPtr.Zero == find.hMonitor)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }
            uint physicalMonitorsCount = GetNumberOfPhysicalMonitors(find.hMonitor);
            trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physicalMonitorsCount, deviceName, deviceIndex);
            // Same bounds rule as in GetVCPParameter: the index must be below the physical monitor
            // count.
            if (deviceIndex >= physicalMonitorsCount)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                return false;
            }
            PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicalMonitorsCount];
            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(find.hMonitor, physicalMonitorsCount, physicalMonitors))
                {
                    int error = Marshal.GetLastWin32Error();
                    trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, error);
                    return false;
                }

                // As with the read, only the low byte of vcpCode is sent, while value is passed as
                // a full uint.
                if (!Win32API.SetVCPFeature(physicalMonitors[deviceIndex].hPhysicalMonitor, (byte)vcpCode, value))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, physicalMonitors))
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
            }
            // Reached only when no early return happened inside the try, so this line marks a
            // completed write.
            trace.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, value);
            return true;
        }

        /// <summary>
        /// First half of the capabilities read: returns the capabilities string length used to size
        /// the buffer for CapabilitiesRequestAndCapabilitiesReply. Result is false if the monitor,
        /// the index, the physical monitor fetch or the length query fails.
        /// </summary>
        internal static bool GetCapabilitiesStringLength(string deviceName, uint deviceIndex, string capabilityName, out uint length)
        {
            bool result = false;
            length = 0;
            MonitorFindStruct find = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero, };
            // find the monitor to use
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref find);
            if (IntPtr.Zero == find.hMonitor)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }
            uint physicalMonitorsCount = GetNumberOfPhysicalMonitors(find.hMonitor);
            if (deviceIndex >= physicalMonitorsCount)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);
                return false;
            }
            PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicalMonitorsCount];
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(find.hMonitor, physicalMonitorsCount, physicalMonitors))
                {
                    // length is written directly by the native call; result only turns true when
                    // that call reports success.
                    if (Win32API.GetCapabilitiesStringLength(physicalMonitors[deviceIndex].hPhysicalMonitor, out length))
                        result = true;
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, physicalMonitors))
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
            }
            return result;
        }

        /// <summary>
        /// Second half of the capabilities read: fetches the capabilities string into a buffer
        /// sized from length, normally the value from GetCapabilitiesStringLength for the same
        /// device and index. It returns an empty string when the monitor or index is invalid.
        /// </summary>
        public static bool CapabilitiesRequestAndCapabilitiesReply(string deviceName, uint deviceIndex, uint length, out string capabilities)
        {
            MonitorFindStruct find = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero, };
            // find the monitor to use
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref find);
            if (IntPtr.Zero == find.hMonitor)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);

                capabilities = string.Empty;
                return false;
            }
            uint physicalMonitorsCount = GetNumberOfPhysicalMonitors(find.hMonitor);
            if (deviceIndex >= physicalMonitorsCount)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsCount);

                capabilities = string.Empty;
                return false;
            }

            bool result = false;
            PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicalMonitorsCount];
            StringBuilder stringBuilder = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for a length above int.MaxValue. That would
            // happen here, before any physical monitor handles are acquired.
            stringBuilder.EnsureCapacity(Convert.ToInt32(length));
            try
            {
                // The StringBuilder serves as the native output buffer, and its capacity is what
                // the length argument describes.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(find.hMonitor, physicalMonitorsCount, physicalMonitors))
                {
                    // check capabilities
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalMonitors[deviceIndex].hPhysicalMonitor, stringBuilder, length))
                    {
                        result = true;
                    }
                    else
                    {
                        // This failure goes to console output rather than the trace source, so it
                        // does not appear in the trace.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorsCount, physicalMonitors))
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
            }
            // Assigned after cleanup on every path past the index check. On failure the result is
            // whatever the builder holds, usually an empty string.
            capabilities = stringBuilder.ToString();
            return result;
        }
    }
}
