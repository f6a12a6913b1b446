using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using static PRIRORA.ScreenConfigurationLib.Win32API;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// The NodeScope Class provides calls into Win32 API.
    /// It makes calls into P/Invoke from within defined calls.
    /// It also provides a trace log
    /// for the calls made so that they can be analyzed for bugs.
    /// </summary>
    internal static class NodeScope
    {
        // Tracing
        private static readonly SeverityTraceSource userDataMap = 
            new SeverityTraceSource( "Win32Calls", SourceLevels.Warning );

        /// <summary>
        /// Gets the source name of the display configuration.
        /// This is a parameter function for getting the name.
        /// </summary>
        /// <param name="pthLUID">The configuration LUID to query.</param>
        /// <param name="dword">The DWORD Id to query.</param>
        /// <returns></returns>
        internal static DisplayConfigSourceDeviceName CleanEditor(LUID pthLUID, uint dword)
        {
            // The header size is taken from the managed layout, so the marshalled struct must
            // match the native DISPLAYCONFIG layout or the call rejects it.
            DisplayConfigSourceDeviceName sourceName = new DisplayConfigSourceDeviceName
            {
                header = {
                        type = DisplayConfigDeviceInfoType.SourceName,
                        size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName)),
                        adapterId = pthLUID,
                        id = dword
                    }
            };

            int status = Win32API.DisplayConfigGetSourceDeviceName(ref sourceName);
            if (Win32API.ERROR_SUCCESS != status)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", status);
            }
            else
            {
                userDataMap.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", 
                    sourceName.viewGdiDeviceName);
            }
            // The struct is returned even when the call failed. In that case only the header is
            // filled in, and the caller cannot see the status.
            return sourceName;
        }

        /// <summary>
        /// Gets the target name of the display configuration.
        /// This is a parameter function for getting the name.
        /// </summary>
        /// <param name="pthLUID">The configuration LUID to query.</param>
        /// <param name="dword">The DWORD Id to query.</param>
        /// <returns></returns>
        internal static DisplayConfigTargetDeviceName PublishProject(LUID pthLUID, uint dword)
        {
            DisplayConfigTargetDeviceName targetName = new DisplayConfigTargetDeviceName
            {
                header = {
                        type = DisplayConfigDeviceInfoType.TargetName,
                        size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName)),
                        adapterId = pthLUID,
                        id = dword
                    }
            };

            // The header built above tells DisplayConfigGetDeviceInfo which query this is. The
            // type and size must agree with the struct passed in.
            int status = Win32API.DisplayConfigGetTargetDeviceName(ref targetName);
            if (Win32API.ERROR_SUCCESS != status)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", status);
            }
            else
            {
                userDataMap.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", targetName);
            }
            // On failure the returned struct holds only the request header. The name fields stay
            // at their defaults.
            return targetName;
        }

        /// <summary>
        /// Gets the Name of the Adapter being used for display configuration.
        /// </summary>
        /// <param name="pthLUID"> The LUID of the Path.</param>
        /// <param name="dword"> The Id of the Adapter.</param>
        /// <returns></returns>
        internal static DisplayConfigAdapterName ListView(LUID pthLUID, uint dword)
        {
            DisplayConfigAdapterName adapterName = new DisplayConfigAdapterName
            {
                header = {
                        type = DisplayConfigDeviceInfoType.AdapterName,
                        size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName)),
                        adapterId = pthLUID,
                        id = dword
                    }
            };

            // The adapter name query uses the same header pattern. The id is passed through
            // unchanged, and the LUID selects the adapter.
            int status = Win32API.DisplayConfigGetAdapterName(ref adapterName);
            if (Win32API.ERROR_SUCCESS != status)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", status);
            }
            else
            {
                userDataMap.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapterName.adapterDevicePath);
            }
            // On failure adapterDevicePath keeps its default, so callers that need the name cannot
            // tell failure from an empty path.
            return adapterName;
        }

        /// <summary>
        /// Gets the preferred mode of a target on the display.
        /// </summary>
        /// <param name="pthLUID">The LUID of the path.</param>
        /// <param name="dword">The ID of the Adapter on the Display.</param>
        /// <returns></returns>
        internal static DisplayConfigTargetPreferredMode CleanFunction(LUID pthLUID, uint dword)
        {
            DisplayConfigTargetPreferredMode targetPreferredMode = new DisplayConfigTargetPreferredMode
            {
                header = {
                        type = DisplayConfigDeviceInfoType.TargetPrefferedMode,
                        size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode)),
                        adapterId = pthLUID,
                        id = dword
                    }
            };

            // The preferred mode is filled in by the driver for the given target. The header type
            // has to be the preferred-mode value for this struct.
            int status = Win32API.DisplayConfigGetTargetPreferredMode(ref targetPreferredMode);
            if (Win32API.ERROR_SUCCESS != status)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", status);
            }
            else
            {
                userDataMap.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", targetPreferredMode);
            }
            // On failure the mode fields stay at their defaults, and only the error trace records
            // the status.
            return targetPreferredMode;
        }

        /// <summary>
        /// Callback delegate for find display monitor.
        /// Gets the display monitor information for the delegate.
        /// </summary>
        /// <param name="hMonitor">The handle of the monitor.</param>
        /// <param name="hdcMonitor">The device context of the monitor.</param>
        /// <param name="lprcMonitor">An area of the screen.</param>
        /// <param name="dwData">The search data holding the wanted device name and the found handle.</param>
        /// <returns></returns>
        internal static Boolean JoinMemory(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, ref MonitorFindStruct dwData)
        {
            // Create and initialize the MONITORINFOEX structure.
            MonitorInfoEx miex = new MonitorInfoEx
            {
                size = (uint)Marshal.SizeOf(typeof(MonitorInfoEx))
            };
            // With no device name the callback keeps the enumeration going and never records a
            // handle, so the callers' later IntPtr.Zero check treats an empty or null name as
            // "monitor not found".
            if (string.IsNullOrEmpty(dwData.deviceName))
            {
                // if not device name probably checking for the existance of ANY monitor
                // this will return true that there is a monitor
                return true;
            }
            else if (Win32API.GetMonitorInfo(hMonitor, ref miex))
            {
                // The match is an exact, case-sensitive ordinal comparison against the GDI device
                // name, so the caller's name must match that spelling exactly.
                if (dwData.deviceName.Equals(miex.szDevice))
                {
                    // dwData is passed by ref, so this write is how the found handle gets back to
                    // the caller of EnumDisplayMonitors.
                    dwData.hMonitor = hMonitor;
                    // Returning false stops EnumDisplayMonitors, so the first monitor whose name
                    // matches wins and later monitors are never examined.
                    userDataMap.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", dwData.deviceName);
                    // found monitor - terminate
                    return false;
                }
            }
            else
            {
                // display various errors for debugging
                userDataMap.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", dwData.deviceName, Marshal.GetLastWin32Error());
            }
            // if nothing match continue with next
            return true;
        }

        /// <summary>
        /// Reads a VCP feature of a physical monitor.
        /// Gets the physical monitors by mask and a integer matching.
        /// This also destroys the memory used by the physical monitors.
        /// </summary>
        /// <param name="deviceName">The monitor to look in</param>
        /// <param name="deviceIndex">The physical monitor to check</param>
        /// <param name="vcpCode">The mask to look for</param>
        /// <param name="currentValue">The current value found</param>
        /// <param name="maximumValue">The maximum value found.</param>
        /// <returns>True unless there is an error.</returns>
        internal static Boolean UpdateDirectory(String deviceName, uint deviceIndex, Int32 vcpCode, out uint currentValue, out uint maximumValue)
        {
            // defaults
            currentValue = 0;
            maximumValue = 0;
            // The read succeeds only when a monitor matches, the index is in range, the physical
            // handles are obtained, and the VCP reply arrives.
            Boolean success = false;

            // find current model
            MonitorFindStruct dwData = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            // EnumDisplayMonitors runs the callback synchronously, so dwData.hMonitor is final
            // once this call returns. It stays IntPtr.Zero when no monitor matched.
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, JoinMemory, ref dwData);
            if (dwData.hMonitor != IntPtr.Zero)
            {
                uint physicalMonitorCount = EnableDisk(dwData.hMonitor);
                // This check runs before the array is sized and before any physical handle is
                // opened, so an out-of-range index returns without anything to destroy. A count of
                // 0 rejects every index, including 0.
                if (deviceIndex >= physicalMonitorCount)
                {
                    userDataMap.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                    return success;
                }
                // The array length has to equal the count passed to both
                // GetPhysicalMonitorsFromHMONITOR and DestroyPhysicalMonitors so that every opened
                // handle is released.
                var physicalMonitorArray = new PhysicalMonitor[physicalMonitorCount];
                try
                {
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(dwData.hMonitor, physicalMonitorCount, physicalMonitorArray))
                    {
                        PhysicalMonitor monitor = physicalMonitorArray[deviceIndex];
                        VirtualControlPanelType pvct;
                        uint current;
                        uint maximum;
                        // Only the low byte of vcpCode reaches the monitor, because the cast to
                        // Byte drops the upper bits. For example, 0x110 is sent as 0x10.
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(
                            monitor.hPhysicalMonitor,
                            (Byte)vcpCode,
                            out pvct,
                            out current,
                            out maximum))
                        {
                            currentValue = current;
                            maximumValue = maximum;
                            success = true;
                            // Returning from inside try still runs the finally block, so the
                            // physical handles are destroyed before the caller sees true.
                            return success;
                        }
                        else
                        {
                            userDataMap.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // This runs on every path that reaches the try, even when
                    // GetPhysicalMonitorsFromHMONITOR failed and the array may hold only default
                    // entries. A failure here is traced but does not change the result.
                    if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitorArray))
                    {
                        userDataMap.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            // False covers three cases: no matching monitor, a failed physical monitor lookup, and
            // a failed VCP read. In each of these both out values stay 0.
            return success;
        }

        /// <summary>
        /// Gets the number of physical monitors behind a monitor handle.
        /// </summary>
        /// <param name="hMonitor"></param>
        /// <returns></returns>
        private static uint EnableDisk(IntPtr hMonitor)
        {
            // Get the number of physical monitors.
            uint physicalMonitorCount;

            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out physicalMonitorCount))
            {
                userDataMap.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicalMonitorCount, hMonitor);
            }
            else
            {
                // The error code is read straight away, before the trace call can make other Win32
                // calls that overwrite the last error.
                int errorCode = Marshal.GetLastWin32Error();
                userDataMap.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, errorCode);
            }
            // When the count query fails, the value returned is whatever the API left in the out
            // parameter, and callers only guard it through their index check.
            return physicalMonitorCount;
        }

        /// <summary>
        /// Apply a physical monitor's value for a given mask.
        /// This calls Win32 API for Set.
        /// </summary>
        /// <param name="deviceName">The name of the monitor.</param>
        /// <param name="deviceIndex">The physical device to query</param>
        /// <param name="vcpCode64">the mask to check</param>
        /// <param name="value">the value to set</param>
        /// <returns></returns>
        internal static Boolean AddOutline(String deviceName, uint deviceIndex, Int32 vcpCode64, uint value)
        {
            MonitorFindStruct dwData = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            // Lookup by name works the same way as in UpdateDirectory. An empty name never yields
            // a handle, so it fails at the check below.
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, JoinMemory, ref dwData);

            if (dwData.hMonitor == IntPtr.Zero)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            // The count is read again on each call instead of being cached, so a monitor connected
            // or removed between calls is reflected.
            uint physicalMonitorCount = EnableDisk(dwData.hMonitor);

            userDataMap.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physicalMonitorCount, deviceName, deviceIndex);

            if (deviceIndex >= physicalMonitorCount)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false;
            }

            var physicalMonitorArray = new PhysicalMonitor[physicalMonitorCount];
            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(dwData.hMonitor, physicalMonitorCount, physicalMonitorArray))
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    userDataMap.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, errorCode);
                    return false;
                }

                // vcpCode64 is truncated to its low byte by the cast, just as in UpdateDirectory.
                // The value is passed through unchanged.
                if (!Win32API.SetVCPFeature(physicalMonitorArray[deviceIndex].hPhysicalMonitor, (Byte)vcpCode64, value))
                {
                    userDataMap.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    // This return, like the one above, still goes through finally, so the handles
                    // are released before false reaches the caller.
                    return false;
                }
                else
                {
                    userDataMap.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitorArray))
                {
                    userDataMap.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // This is reached only after the finally block has run on the success path. Every
            // failure path returns earlier, so this trace marks a completed set.
            userDataMap.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode64, value);

            return true;
        }

        /// <summary>
        /// Gets the length of the capabilities string of a physical monitor.
        /// </summary>
        /// <param name="deviceName">A unique identifier for the device in the system.</param>
        /// <param name="deviceIndex">The physical device on a display</param>
        /// <param name="strCapabilities">the capabilities string (not used)</param>
        /// <param name="CharLengthPhysicalMonitor">The length of the capabilities string.</param>
        /// <returns>True if the length could be read.</returns>
        internal static Boolean AddDockingPane(String deviceName, uint deviceIndex, String strCapabilities, out uint CharLengthPhysicalMonitor)
        {
            Boolean result = false;
            // The length stays 0 on every failure path, so callers should rely on the Boolean
            // result and not on a zero length.
            CharLengthPhysicalMonitor = 0;
            MonitorFindStruct dwData = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, JoinMemory, ref dwData);

            // A missing handle returns before any physical handles exist, so there is nothing to
            // destroy.
            if (dwData.hMonitor == IntPtr.Zero)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            uint physicalMonitorCount = EnableDisk(dwData.hMonitor);

            if (deviceIndex >= physicalMonitorCount)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false;
            }

            var physicalMonitorArray = new PhysicalMonitor[physicalMonitorCount];
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(dwData.hMonitor, physicalMonitorCount, physicalMonitorArray))
                {
                    // A failure here leaves result false without a trace of its own. Only the
                    // DestroyPhysicalMonitors failure below is logged.
                    if (Win32API.GetCapabilitiesStringLength(physicalMonitorArray[deviceIndex].hPhysicalMonitor, out CharLengthPhysicalMonitor))
                    {
                        result = true;
                    }
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitorArray))
                {
                    userDataMap.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return result;
        }

        /// <summary>
        /// Requests the capabilities string of a physical monitor.
        /// </summary>
        /// <param name="deviceName">A unique identifier for the device in the system.</param>
        /// <param name="deviceIndex">The physical device on a display</param>
        /// <param name="capabilitiesStringLength">the length of the capabilities string.</param>
        /// <param name="capabilitiesString">The capabilities string of the display.</param>
        /// <returns></returns>
        public static bool UpdateTreeNode(String deviceName, uint deviceIndex, UInt32 capabilitiesStringLength, out string capabilitiesString)
        {
            // This performs the same name lookup as the other methods, and each call enumerates
            // the monitors again.
            MonitorFindStruct dwData = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, JoinMemory, ref dwData);

            if (dwData.hMonitor == IntPtr.Zero)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                capabilitiesString = String.Empty;
                return false;
            }

            uint physicalMonitorCount = EnableDisk(dwData.hMonitor);

            if (deviceIndex >= physicalMonitorCount)
            {
                userDataMap.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                capabilitiesString = String.Empty;
                return false;
            }

            Boolean success = false;
            var physicalMonitorArray = new PhysicalMonitor[physicalMonitorCount];
            StringBuilder sbCapabilities = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for lengths above Int32.MaxValue. That
            // happens before the try block, while no physical handles are open yet.
            sbCapabilities.EnsureCapacity(Convert.ToInt32(capabilitiesStringLength));

            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(dwData.hMonitor, physicalMonitorCount, physicalMonitorArray))
                {
                    // The buffer length passed here is the caller's value, so it should come from
                    // AddDockingPane for the same device name and index.
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalMonitorArray[deviceIndex].hPhysicalMonitor, sbCapabilities,
                        capabilitiesStringLength))
                    {
                        success = true;
                        capabilitiesString = sbCapabilities.ToString();
                        return success;
                    }

                    // This failure is written to the console rather than to the trace source, so
                    // it does not appear in the Win32Calls trace.
                    Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // Close the monitor handles.
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitorArray))
                {
                    userDataMap.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // On failure the caller receives whatever the builder holds, which is usually an empty
            // string. Success must be judged from the return value.
            capabilitiesString = sbCapabilities.ToString();
            return success;
        }
    }
}
