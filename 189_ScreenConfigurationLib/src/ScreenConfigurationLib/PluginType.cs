/*
 * Wraps Win32 display-configuration and monitor-control calls for a given display adapter and
 * monitor. Four methods fill a request header with an adapter LUID and a source, target or other
 * id, call a DisplayConfig query and return the struct. The remaining public entry points find a
 * monitor handle by its GDI device name through EnumDisplayMonitors with FreeFile as the callback.
 * They then fetch the monitor's physical monitor handles, read or write a VCP feature or the
 * capabilities string on one of them, and release every handle in a finally block. All methods log
 * through one shared trace source.
 */
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using static PRIRORA.ScreenConfigurationLib.Win32API;

#pragma warning disable CA1401, 1591

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// Stateless apart from the trace source, so every method can be called on its own; each
    /// monitor-access call repeats the full lookup rather than caching handles.
    /// </summary>
    internal static class PluginType
    {
        /// <summary>
        /// Shared by every method; created with the "Win32Calls" name and a Warning level, and
        /// receives Error, Information and Verbose events from the calls below.
        /// </summary>
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        /// <summary>
        /// Queries the source (GDI) device name for an adapter LUID and source id; the struct is
        /// returned whether or not the call succeeded, and a failure is only traced, so callers
        /// cannot tell the outcome from the return value alone.
        /// </summary>
        internal static DisplayConfigSourceDeviceName ChangeCondition(LUID adapterId, uint sourceId)
        {
            DisplayConfigSourceDeviceName result = new DisplayConfigSourceDeviceName();
            result.header.type = DisplayConfigDeviceInfoType.SourceName;
            // The size must cover the whole struct, and the type selects which request the API
            // answers; both must agree with the struct passed by ref.
            result.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName));
            result.header.adapterId = adapterId;
            result.header.id = sourceId;

            Int32 errorCode = DisplayConfigGetSourceDeviceName(ref result);
            if (ERROR_SUCCESS != errorCode)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", errorCode);
                return result;
            }

            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", result.viewGdiDeviceName);
            return result;
        }
        /// <summary>
        /// Same pattern as ChangeCondition, but asks for the target (monitor) name for a target id;
        /// on failure the struct still comes back with its header filled in.
        /// </summary>
        internal static DisplayConfigTargetDeviceName ClearAssembly(LUID adapterId, uint targetId)
        {
            DisplayConfigTargetDeviceName result = new DisplayConfigTargetDeviceName();
            result.header.type = DisplayConfigDeviceInfoType.TargetName;
            result.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName));
            result.header.adapterId = adapterId;
            result.header.id = targetId;

            Int32 errorCode = DisplayConfigGetTargetDeviceName(ref result);
            if (ERROR_SUCCESS != errorCode)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", errorCode);
            }
            else
            {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", result);
            }
            return result;
        }
        /// <summary>
        /// Same header pattern, asking for the adapter name; only adapterId and the given id
        /// identify the request, and adapterDevicePath is traced on success.
        /// </summary>
        internal static DisplayConfigAdapterName AttachPartition(LUID adapterId, uint id)
        {
            DisplayConfigAdapterName result = new DisplayConfigAdapterName();
            result.header.type = DisplayConfigDeviceInfoType.AdapterName;
            result.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName));
            result.header.adapterId = adapterId;
            result.header.id = id;

            Int32 errorCode = DisplayConfigGetAdapterName(ref result);
            if (ERROR_SUCCESS != errorCode)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", errorCode);
            }
            else
            {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", result.adapterDevicePath);
            }
            return result;
        }
        /// <summary>
        /// Same header pattern, asking for the target's preferred mode; the whole result struct is
        /// passed to the trace on success.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode PublishView(LUID adapterId, uint targetId)
        {
            DisplayConfigTargetPreferredMode result = new DisplayConfigTargetPreferredMode();
            result.header.type = DisplayConfigDeviceInfoType.TargetPrefferedMode;
            result.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode));
            result.header.adapterId = adapterId;
            result.header.id = targetId;

            Int32 errorCode = DisplayConfigGetTargetPreferredMode(ref result);
            if (ERROR_SUCCESS != errorCode)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", errorCode);
            }
            else
            {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", result);
            }
            return result;
        }
        /// <summary>
        /// Callback for EnumDisplayMonitors: returning true lets enumeration continue to the next
        /// monitor, and returning false stops it once the matching monitor is stored in findData.
        /// </summary>
        internal static bool FreeFile(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect,
                                       ref MonitorFindStruct findData)
        {
            var info = new MonitorInfoEx();
            // GetMonitorInfo reads the size field to decide how much to fill, so it must be set to
            // the extended struct's size before the call for szDevice to be available.
            info.size = (uint)Marshal.SizeOf(info);

            // With no name to match, every monitor is skipped and hMonitor stays IntPtr.Zero,
            // which callers treat as "not found".
            if (string.IsNullOrEmpty(findData.deviceName))
            {
                return true;
            }

            if (GetMonitorInfo(hMonitor, ref info))
            {
                // An ordinal, case-sensitive comparison against the GDI device name reported for
                // this monitor.
                if (findData.deviceName.Equals(info.szDevice))
                {
                    findData.hMonitor = hMonitor;
                    s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}",
                                             findData.deviceName);
                    return false; // stop looking
                }
            }
            else
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0,
                                         "MonitorEnumFindProc failed to find screen {0}: code {1}",
                                         findData.deviceName, Marshal.GetLastWin32Error());
            }
            return true; // Keep going
        }
        /// <summary>
        /// Reads one VCP feature from the physical monitor at deviceIndex under the GDI device
        /// deviceName; returns true only when the feature reply succeeds, with currentValue and
        /// maximumValue set from it.
        /// </summary>
        internal static bool ViewReference(string deviceName, uint deviceIndex, int parameter,
                                            out uint currentValue, out uint maximumValue)
        {
            // Outputs start at zero so every false return, including when no monitor matches,
            // leaves them defined.
            currentValue = 0;
            maximumValue = 0;
            var returnValue = false;

            MonitorFindStruct search = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };
            // The search struct is passed by ref so FreeFile can write the found handle back into
            // it.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, FreeFile, ref search);
            if (search.hMonitor != IntPtr.Zero)
            {
                uint numberOfPmsForMonitor = GetPhysicalMonitorCount(search.hMonitor);

                // Indices are zero-based: with 2 physical monitors only 0 and 1 pass, and 2 is
                // rejected before any handles are fetched, so nothing needs destroying on this
                // path.
                if (deviceIndex >= numberOfPmsForMonitor)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, numberOfPmsForMonitor);
                    return false;
                }

                // We have a pysical monitor to ask
                PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[numberOfPmsForMonitor];
                try
                {
                    if (GetPhysicalMonitorsFromHMONITOR(search.hMonitor, numberOfPmsForMonitor, physicalMonitors))
                    {
                        // deviceIndex was checked against the count used to size this array, so
                        // the index is within bounds.
                        PhysicalMonitor targetedPm = physicalMonitors[deviceIndex]; // Get the index of the PM we want to set
                        VirtualControlPanelType vcpType;
                        uint current, maximum;
                        // Only the low byte of parameter is used as the VCP code.
                        byte vcpCode = (byte)parameter;
                        if (GetVCPFeatureAndVCPFeatureReply(targetedPm.hPhysicalMonitor, vcpCode, out vcpType,
                                                           out current, out maximum))
                        {
                            currentValue = current;
                            maximumValue = maximum;
                            returnValue = true;
                        }
                        else // failed
                        {
                            s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally // does not return yet, just records the error 
                {
                    // Runs on every path after the array was created, so the physical monitor
                    // handles are released even when a query fails.
                    if (!DestroyPhysicalMonitors(numberOfPmsForMonitor, physicalMonitors))
                    {
                        s_traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Returns the number of physical monitors behind a monitor handle; on failure the error is
        /// traced and whatever value the API left in the out parameter is returned.
        /// </summary>
        private static uint GetPhysicalMonitorCount(IntPtr monitorHandle)
        {
            uint physicalMonitorsForMonitor;
            if (GetNumberOfPhysicalMonitorsFromHMONITOR(monitorHandle, out physicalMonitorsForMonitor))
            {
                s_traceSource.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicalMonitorsForMonitor, monitorHandle);
            }
            else
            {
                int errorCode = Marshal.GetLastWin32Error();
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", monitorHandle, errorCode);
            }
            return physicalMonitorsForMonitor;
        }
        /// <summary>
        /// Writes value to the VCP feature parameter on the physical monitor at deviceIndex;
        /// returns false as soon as any step fails, each with its own trace message.
        /// </summary>
        internal static bool DeleteResource(string deviceName, uint deviceIndex, int parameter, uint value)
        {
            MonitorFindStruct search = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, FreeFile, ref search);
            // Unlike ViewReference, a missing monitor is traced here before returning false.
            if (search.hMonitor == IntPtr.Zero) // Check out handle
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }
            uint physicalMonitorsForMonitor = GetPhysicalMonitorCount(search.hMonitor);
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physicalMonitorsForMonitor, deviceName, deviceIndex);

            // Same zero-based bound as the read path: a count of 1 accepts only index 0.
            if (deviceIndex >= physicalMonitorsForMonitor)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsForMonitor);
                return false;
            }

            // We have a pysical monitor to set
            PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicalMonitorsForMonitor];
            try
            {
                // An early return here still runs the finally block below.
                if (!GetPhysicalMonitorsFromHMONITOR(search.hMonitor, physicalMonitorsForMonitor, physicalMonitors))
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, errorCode);
                    return false;
                }

                // The parameter is narrowed to one byte as the VCP code; a false result means the
                // monitor did not accept the command.
                if (!SetVCPFeature(physicalMonitors[deviceIndex].hPhysicalMonitor, (byte)parameter, value))
                { // send command to the monitor.
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);

            }
            finally // Does not return yet, just records the error
            {
                // Handle release failures are only traced; they never change the return value, so
                // a successful set still returns true.
                if (!DestroyPhysicalMonitors(physicalMonitorsForMonitor, physicalMonitors))
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}",
                                             Marshal.GetLastWin32Error());
                }
            }
            // Reached only when both the fetch and SetVCPFeature succeeded, because every failure
            // returned inside the try.
            s_traceSource.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", parameter, value);
            return true;
        }
        /// <summary>
        /// Gets the capabilities string length for the physical monitor at deviceIndex; that length
        /// is what ProcessXmlFile expects as its length argument.
        /// </summary>
        internal static bool PrintStream(string deviceName, uint deviceIndex, string capabilities, out uint length)
        {
            var returnValue = false;
            // length stays 0 on every false return, including a failed GetCapabilitiesStringLength
            // call, which is not traced.
            length = 0;

            var search = new MonitorFindStruct();
            search.deviceName = deviceName;
            search.hMonitor = IntPtr.Zero;
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, FreeFile, ref search);
            if (search.hMonitor == IntPtr.Zero) // Check out handle
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }
            var physicalMonitorsForMonitor = GetPhysicalMonitorCount(search.hMonitor);
            if (deviceIndex >= physicalMonitorsForMonitor)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsForMonitor);
                return false;
            }
            PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicalMonitorsForMonitor];
            try
            {
                if (GetPhysicalMonitorsFromHMONITOR(search.hMonitor, physicalMonitorsForMonitor, physicalMonitors))
                {
                    // On success the API writes the length straight into the out parameter.
                    if (GetCapabilitiesStringLength(physicalMonitors[deviceIndex].hPhysicalMonitor,
                                                    out length))
                    {
                        returnValue = true;
                    }
                }
            }
            finally // does not return yet, just records the error 
            {
                // Handles are released whether or not the length query succeeded.
                if (DestroyPhysicalMonitors(physicalMonitorsForMonitor, physicalMonitors) == false)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}",
                                             Marshal.GetLastWin32Error());
                }
            }
            return returnValue;
        }

        /// <summary>
        /// See the MCCS standard for the xml capabilities string found on most 
        /// late model monitors.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="deviceIndex"></param>
        /// <param name="length"></param>
        /// <param name="capabilities"></param>
        /// <returns></returns>
        public static bool ProcessXmlFile(string deviceName, uint deviceIndex, uint length, out string capabilities)
        {
            // Reads the capabilities string itself, using the same lookup and bound check as the
            // other monitor calls; capabilities is always assigned, empty on the early failures.
            MonitorFindStruct search = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, FreeFile, ref search);
            if (search.hMonitor == IntPtr.Zero) // Check out handle
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                // Assigned before each early return because the out parameter must be set on every
                // path.
                capabilities = string.Empty;
                return false;
            }
            var physicalMonitorsForMonitor = GetPhysicalMonitorCount(search.hMonitor);
            if (deviceIndex >= physicalMonitorsForMonitor)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorsForMonitor);
                capabilities = string.Empty;
                return false;
            }
            var returnValue = false;
            PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicalMonitorsForMonitor];
            StringBuilder capStr = new StringBuilder();
            // Convert.ToInt32 throws for a length above int.MaxValue; that happens before the try,
            // while no physical monitor handles are held yet.
            capStr.EnsureCapacity(Convert.ToInt32(length));
            try
            {
                if (GetPhysicalMonitorsFromHMONITOR(search.hMonitor, physicalMonitorsForMonitor, physicalMonitors))
                {
                    // The builder receives the reply, and length tells the API how large the
                    // buffer is; the builder's capacity was set to the same value just above.
                    if (CapabilitiesRequestAndCapabilitiesReply(physicalMonitors[deviceIndex].hPhysicalMonitor, capStr, length))
                    {
                        returnValue = true;
                    }
                    else // failed 
                    {
                        // This failure goes to the console instead of the trace source, so it does
                        // not appear in the Win32Calls trace.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally // does not return yet, just records the error 
            {
                if (DestroyPhysicalMonitors(physicalMonitorsForMonitor, physicalMonitors) == false)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}",
                        Marshal.GetLastWin32Error());
                }
            }
            // The builder is read after the finally block, so capabilities holds whatever the
            // reply wrote, or an empty string when the request failed or never ran.
            capabilities = capStr.ToString();
            return returnValue;
        }
    }
}
