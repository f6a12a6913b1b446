/*
 * Wraps native display-configuration and monitor-control calls, and returns results through
 * structs, out parameters and bool flags while logging to one shared trace source. Four query
 * methods fill a request header with the info type, the struct size, the adapter LUID and an id.
 * Each passes the struct by reference and hands it back whatever the native result. The VCP and
 * capabilities methods all follow one sequence: enumerate display monitors with
 * MonitorEnumFindProc to turn a GDI device name into a monitor handle, count its physical
 * monitors, check deviceIndex against that count, fetch the physical monitor handles into an
 * array, call the chosen one, and release the handles in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using PRIRORA.ScreenConfigurationLib;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// Static wrapper class for User32
    /// </summary>
    internal static class Win32Calls
    {
        /// <summary>
        /// Shared by every method in the class; all errors and progress messages go through it
        /// except one failure in CapabilitiesRequestAndCapabilitiesReply, which is written to the
        /// console.
        /// </summary>
        static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("Win32Calls", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        /// Get source name of a display device.
        /// </summary>
        /// <param name="adapterId">Current LUID for graphics rendering</param>
        /// <param name="id">Target ID used by GDI to get source info regarding target</param>
        /// <returns>Source name of a displayDevice</returns>
        internal static Win32API.DisplayConfigSourceDeviceName GetSourceDeviceName(Win32API.LUID adapterId, uint id)
        {
            // The header tells the native call which information to return and for which adapter
            // and id, so all four header fields are set before the call.
            Win32API.DisplayConfigSourceDeviceName deviceName = new Win32API.DisplayConfigSourceDeviceName();
            deviceName.header.type = Win32API.DisplayConfigDeviceInfoType.SourceName;
            // The size is the marshalled size of the whole struct, not just the header, so the
            // native side knows how large a buffer it may fill.
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName));
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = id;

            // Passed by reference so the native call writes the name fields into this same struct.
            int ret = Win32API.DisplayConfigGetSourceDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != ret)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", ret);
                // On failure the caller still gets the struct, with the header set and the name
                // fields at their defaults, and no error code, so the failure is visible only in
                // the trace.
                return deviceName;
            }

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", deviceName.viewGdiDeviceName);
            return deviceName;
        }

        /// <summary>
        /// Get target name of a display device.
        /// </summary>
        /// <param name="adapterId">Current LUID for graphics rendering</param>
        /// <param name="id">Source ID used by GDI to get target info for source</param>
        /// <returns>Target name of a displayDevice</returns>
        internal static Win32API.DisplayConfigTargetDeviceName GetTargetDeviceName(Win32API.LUID adapterId, uint id)
        {
            // Same request pattern as GetSourceDeviceName, but with the TargetName info type and
            // the target name struct's own size.
            Win32API.DisplayConfigTargetDeviceName deviceName = new Win32API.DisplayConfigTargetDeviceName();
            deviceName.header.type = Win32API.DisplayConfigDeviceInfoType.TargetName;
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = id;

            int ret = Win32API.DisplayConfigGetTargetDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != ret)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", ret);
                // The partly filled struct is returned on failure as well, just as on success.
                return deviceName;
            }

            // The whole struct is passed as the format argument, so what gets logged depends on
            // that struct's ToString.
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", deviceName);
            return deviceName;
        }

        /// <summary>
        /// Get adapter name of a display device.
        /// </summary>
        /// <param name="adapterId">Current LUID for graphics rendering</param>
        /// <param name="id">Source ID used by GDI to get target info for source</param>
        /// <returns>Adapter name of a displayDevice</returns>
        internal static Win32API.DisplayConfigAdapterName GetAdapterName(Win32API.LUID adapterId, uint id)
        {
            // Same header setup again, here with the AdapterName info type; the adapter path comes
            // back in the struct.
            Win32API.DisplayConfigAdapterName adapterName = new Win32API.DisplayConfigAdapterName();
            adapterName.header.type = Win32API.DisplayConfigDeviceInfoType.AdapterName;
            adapterName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName));
            adapterName.header.adapterId = adapterId;
            adapterName.header.id = id;

            // The result is an error code, not a bool, and only ERROR_SUCCESS counts as success.
            int ret = Win32API.DisplayConfigGetAdapterName(ref adapterName);
            if (Win32API.ERROR_SUCCESS != ret)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", ret);
                return adapterName;
            }

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapterName.adapterDevicePath);
            return adapterName;
        }

        /// <summary>
        /// Get target preferred mode
        /// </summary>
        /// <param name="adapterId">Current LUID for graphics rendering</param>
        /// <param name="id">The unique ID of the target. </param>
        /// <returns>Target preferred mode</returns>
        internal static Win32API.DisplayConfigTargetPreferredMode GetTargetPreferredMode(Win32API.LUID adapterId, uint id)
        {
            // Same request pattern, with the preferred-mode info type; on success the native call
            // writes the mode into the struct in place.
            Win32API.DisplayConfigTargetPreferredMode targetMode = new Win32API.DisplayConfigTargetPreferredMode();
            targetMode.header.type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode;
            targetMode.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode));
            targetMode.header.adapterId = adapterId;
            targetMode.header.id = id;

            int ret = Win32API.DisplayConfigGetTargetPreferredMode(ref targetMode);
            if (Win32API.ERROR_SUCCESS != ret)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", ret);
                // On failure the mode fields stay at their defaults, so they cannot be told apart
                // from a real mode except through the trace.
                return targetMode;
            }

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPreferredMode: {0}", targetMode);
            return targetMode;
        }

        /// <summary>
        /// Monitor enumeration callback method.
        /// </summary>
        /// <param name="hMonitor">Handle to a display monitor.</param>
        /// <param name="hdc">Handle to a device context (DC).</param>
        /// <param name="rect">Pointer to a RECT structure.</param>
        /// <param name="findStruct">Application-defined data that EnumDisplayMonitors passes directly to the enumeration function.</param>
        /// <returns>To continue the enumeration, return TRUE.</returns>
        internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdc, ref Win32API.RECT rect, ref Win32API.MonitorFindStruct findStruct)
        {
            // The size must be set before GetMonitorInfo so the call fills the extended struct
            // that carries the device name.
            Win32API.MonitorInfoEx monitorInfo = new Win32API.MonitorInfoEx();
            monitorInfo.size = (uint)Marshal.SizeOf<Win32API.MonitorInfoEx>(monitorInfo);

            // With no name to match, each monitor is skipped and enumeration runs to the end, so
            // hMonitor keeps its starting value, IntPtr.Zero in every caller here.
            if (string.IsNullOrEmpty(findStruct.deviceName))
            {
                return true;
            }

            if (Win32API.GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // String.Equals(string) is an exact, case-sensitive ordinal comparison against the
                // GDI device name returned by GetMonitorInfo.
                if (findStruct.deviceName.Equals(monitorInfo.szDevice))
                {
                    findStruct.hMonitor = hMonitor;
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findStruct.deviceName);
                    // Returning false stops EnumDisplayMonitors, so the first matching monitor
                    // wins and findStruct, passed by ref from the caller, now carries its handle.
                    return false;
                }
            }
            else
            {
                // A failed GetMonitorInfo is logged but does not stop the search; the true
                // returned below moves on to the next monitor.
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findStruct.deviceName, Marshal.GetLastWin32Error());
            }

            return true;
        }

        /// <summary>
        /// Reads one VCP feature from the physical monitor at deviceIndex behind the display named
        /// deviceName. It returns true only when the feature reply succeeds, and otherwise leaves
        /// both out values at 0.
        /// </summary>
        internal static bool GetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, out uint currentValue, out uint maximumValue)
        {
            // The out values are zeroed first so every early return leaves them defined.
            currentValue = 0;
            maximumValue = 0;
            var retVal = false;

            Win32API.MonitorFindStruct findCtx = new Win32API.MonitorFindStruct()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };

            // enum monitors finds our target and fills in the handle
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findCtx);


            // If no monitor matched, the method returns false without a trace entry.
            if (findCtx.hMonitor != IntPtr.Zero)
            {
                uint physicalMonitorCount = GetNumberOfPhysicalMonitors(findCtx.hMonitor);

                // Guards the array index below: a count of 2 allows indexes 0 and 1, and index 2
                // returns false here. With a count of 0 every index fails, so no empty array is
                // ever fetched.
                if (deviceIndex >= physicalMonitorCount)
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                    return false;
                }

                // Sized to the reported count so GetPhysicalMonitorsFromHMONITOR can fill one
                // entry per physical monitor.
                Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];
                try
                {
                    // If fetching the handles fails, nothing is logged and retVal stays false, but
                    // the finally block still runs.
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(findCtx.hMonitor, physicalMonitorCount, physicalMonitors))
                    {
                        Win32API.PhysicalMonitor physMon = physicalMonitors[deviceIndex];
                        Win32API.VirtualControlPanelType vcpType;
                        uint current;
                        uint max;

                        // Only the low eight bits of vcpCode are sent, so 0x110 goes out as 0x10.
                        byte physVal = (byte)vcpCode;
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(physMon.hPhysicalMonitor, physVal,  out vcpType, out current, out max))
                        {
                            currentValue = current;
                            maximumValue = max;
                            retVal = true;
                        }
                        else
                        {
                            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // Runs whether or not the handles were fetched or the read succeeded. A
                    // failure to release is only logged and does not change retVal.
                    if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                    {
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the count from the native call; on failure it logs the error and returns
        /// whatever the out parameter holds, which callers then use as the count.
        /// </summary>
        private static uint GetNumberOfPhysicalMonitors(IntPtr hMonitor)
        {
            uint physicalMonitorCount;
            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out physicalMonitorCount))
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicalMonitorCount, hMonitor);
            }
            else
            {
                // Read straight after the failed call, before another call can overwrite the last
                // error.
                int code = Marshal.GetLastWin32Error();
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, code);
            }
            return physicalMonitorCount;
        }

        /// <summary>
        /// Writes newValue to one VCP feature on the physical monitor at deviceIndex; true means
        /// SetVCPFeature succeeded and the handles were fetched.
        /// </summary>
        internal static bool SetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, uint newValue)
        {
            Win32API.MonitorFindStruct findStructRef = new Win32API.MonitorFindStruct()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStructRef);

            // Unlike GetVCPParameter, a missing monitor is logged before returning false.
            if (findStructRef.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            #region Get Physical Monitor handle

            //  get the number of physical monitors 
            uint physicalMonitorCount = GetNumberOfPhysicalMonitors(findStructRef.hMonitor);
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physicalMonitorCount, deviceName, deviceIndex);

            // Same index guard as in GetVCPParameter: the index must be below the count, so a
            // count of 0 always returns false here.
            if (deviceIndex >= physicalMonitorCount)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false;
            }

            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];
            #endregion

            try
            {
                // Returning false from inside try still runs the finally block, so the array is
                // passed to DestroyPhysicalMonitors even though the fetch failed.
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(findStructRef.hMonitor, physicalMonitorCount, physicalMonitors))
                {
                    int code = Marshal.GetLastWin32Error();
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, code);
                    return false;
                }

                // The VCP code is truncated to a byte here too, so 0x110 and 0x10 write the same
                // feature.
                if (!Win32API.SetVCPFeature(physicalMonitors[deviceIndex].hPhysicalMonitor, (byte)vcpCode, newValue))
                {
                    // this will only fail if the physical monitor corresponding to deviceIndex cannot handle VCP codes 
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }

                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                // Releases the physical monitor handles on every exit from the try block,
                // including both early returns.
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Reached only when the try block ends without returning, so this line logs only
            // successful writes.
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, newValue);
            return true;
        }

        /// <summary>
        /// Gets the capabilities-string length reported by the physical monitor at deviceIndex, the
        /// kind of value CapabilitiesRequestAndCapabilitiesReply takes as capabilitiesLength.
        /// </summary>
        internal static bool GetCapabilitiesStringLength(string deviceName, uint deviceIndex, string reserved, out uint capabilitiesLength)
        {
            var retVal = false;
            // Set before any early return so the out value is defined on every path.
            capabilitiesLength = 0;
            Win32API.MonitorFindStruct findStructRef = new Win32API.MonitorFindStruct()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };

            // enum monitors finds our target and fills in the handle
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStructRef);
            if (findStructRef.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            uint physicalMonitorCount = GetNumberOfPhysicalMonitors(findStructRef.hMonitor);
            if (deviceIndex >= physicalMonitorCount)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false;
            }

            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];

            try
            {
                // A failed handle fetch or length query leaves retVal false with no trace entry,
                // and the finally block still releases the handles.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStructRef.hMonitor, physicalMonitorCount, physicalMonitors))
                {
                    // this call can fail if the monitor doesn't support DDC/CI
                    // for example laptop built in displays typically dont speak DDC/CI
                    if (Win32API.GetCapabilitiesStringLength(physicalMonitors[deviceIndex].hPhysicalMonitor, out capabilitiesLength))
                    {
                        retVal = true;
                    }
                }
            }
            finally
            {
                // Release failures are logged only; the returned length and result are unaffected.
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return retVal;
        }

        /// <summary>
        /// Fetches the capabilities string from the physical monitor at deviceIndex into a buffer
        /// of capabilitiesLength characters. The capabilities value is assigned on every path and
        /// is empty on the early failures.
        /// </summary>
        public static bool CapabilitiesRequestAndCapabilitiesReply(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilities)
        {
            Win32API.MonitorFindStruct findStructRef = new Win32API.MonitorFindStruct()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };

            // enum monitors finds our target and fills in the handle
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStructRef);

            if (findStructRef.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                // The out string must be assigned before returning, so the failure paths set it to
                // empty.
                capabilities = string.Empty;
                return false;
            }

            uint physicalMonitorCount = GetNumberOfPhysicalMonitors(findStructRef.hMonitor);

            if (deviceIndex >= physicalMonitorCount)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                capabilities = string.Empty;
                return false;
            }

            bool retVal = false;
            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];


            System.Text.StringBuilder capabilitiesRequestBuilder = new System.Text.StringBuilder();
            // Convert.ToInt32 throws OverflowException for a length above int.MaxValue, before any
            // handles are fetched. The builder needs this much room because the same number is
            // passed to the native call as the buffer size.
            capabilitiesRequestBuilder.EnsureCapacity(Convert.ToInt32(capabilitiesLength));

            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStructRef.hMonitor, physicalMonitorCount, physicalMonitors))
                {
                    // The native call writes the reply into the builder, bounded by
                    // capabilitiesLength.
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalMonitors[deviceIndex].hPhysicalMonitor, capabilitiesRequestBuilder, capabilitiesLength))
                    {
                        retVal = true;
                    }
                    else
                    {
                        // This failure goes to the console, not to the trace source.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }


            // Assigned after the finally block on every path that gets here, so a failed request
            // still returns the builder's contents alongside false.
            capabilities = capabilitiesRequestBuilder.ToString();

            return retVal;
        }
    }
}
