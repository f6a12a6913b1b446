/*
 * Reads display-configuration names and modes, and reads or writes monitor control settings, by
 * wrapping the calls imported from Win32API. Four methods fill a request header with the query
 * kind, the marshalled struct size, the adapter LUID and a source or target id, make one call,
 * trace the outcome and hand back the struct. The other four first find a monitor handle by its
 * device name, passing CloseDirectory as the callback to EnumDisplayMonitors, which writes the
 * match into a MonitorFindStruct. They then count and fetch that handle's physical monitors, check
 * the index, run one DDC/CI call and release the monitors in a finally block. The only state they
 * share is the trace source.
 */
namespace PRIRORA.ScreenConfigurationLib {
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text;
    using PRIRORA.Severity;
    using static PRIRORA.ScreenConfigurationLib.Win32API;
    internal static class ToolbarLoader {
        /// <summary>
        /// Every method here logs to this one source, which is created at Warning level, so the
        /// Verbose and Information events below appear only if that source's switch lets them
        /// through.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);
        /// <summary>
        /// Looks up the source device name for one adapter and source id pair, and returns the
        /// filled struct whether or not the call succeeded.
        /// </summary>
        internal static DisplayConfigSourceDeviceName ChangeCondition(LUID adapterId, uint sourceId) {
            DisplayConfigSourceDeviceName getDisplay;
            int funcResult;
            // The header is built in a separate default struct and copied before the call, so
            // every field not set here starts zeroed.
            var getAdapterResult = default(DisplayConfigSourceDeviceName);
            getAdapterResult.header.type =
                                    DisplayConfigDeviceInfoType.SourceName;
            // The size comes from the marshalled layout rather than sizeof, so it matches what the
            // native side receives for this struct with its embedded strings.
            getAdapterResult.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName));
            getAdapterResult.header.adapterId = adapterId;
            getAdapterResult.header.id = sourceId;
            // This is a struct assignment, so the call below fills getDisplay, and
            // getAdapterResult keeps only the request header.
            getDisplay = getAdapterResult;
            funcResult = DisplayConfigGetSourceDeviceName(ref getDisplay);
            // On failure the error code goes only to the trace; the caller gets the struct back
            // with the header it sent and whatever the call wrote, and has no return code to
            // check.
            if (ERROR_SUCCESS != funcResult) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error in GetSourceDeviceName error code {0}",
                    funcResult);
                return getDisplay;
            }
            ((TraceSource)traceSource).TraceEvent(
                TraceEventType.Verbose,
                0,
                "GetSourceDeviceName = {0}",
                getDisplay.viewGdiDeviceName);
            return getDisplay;
        }

        /// <summary>
        /// Same pattern as ChangeCondition, but the header asks for the target device name for a
        /// target id, and the success trace formats the whole struct rather than one field.
        /// </summary>
        internal static DisplayConfigTargetDeviceName SaveStore(LUID adapterId, uint targetId) {
            DisplayConfigTargetDeviceName sourceDeviceName;
            int funcResult;
            DisplayConfigTargetDeviceName getAdapterResult =
                                  default(DisplayConfigTargetDeviceName);
            getAdapterResult.header.type =
                                    DisplayConfigDeviceInfoType.TargetName;
            getAdapterResult.header.size =
                                          (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName));
            getAdapterResult.header.adapterId = adapterId;
            getAdapterResult.header.id = targetId;
            sourceDeviceName = getAdapterResult;
            funcResult = DisplayConfigGetTargetDeviceName(ref sourceDeviceName);
            // A failed target lookup is reported only through the Error trace, and the struct is
            // still returned.
            if (ERROR_SUCCESS != funcResult) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error in GetTargetDeviceName error code {0}",
                    funcResult);
                return sourceDeviceName;
            }
            ((TraceSource)traceSource).TraceEvent(TraceEventType.Verbose,
                0,
                "GetTargetDeviceName: {0}",
                sourceDeviceName);
            return sourceDeviceName;
        }

        /// <summary>
        /// Asks for the adapter name; the id is copied into the header unchanged, and the success
        /// trace logs the adapter device path.
        /// </summary>
        internal static DisplayConfigAdapterName ExitContext(LUID adapterId, uint id) {
            DisplayConfigAdapterName sourceDeviceName;
            int funcResult;
            DisplayConfigAdapterName adapterName = default(DisplayConfigAdapterName);
            adapterName.header.type = DisplayConfigDeviceInfoType.AdapterName;
            adapterName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName));
            adapterName.header.adapterId = adapterId;
            adapterName.header.id = id;
            sourceDeviceName = adapterName;
            funcResult = DisplayConfigGetAdapterName(ref sourceDeviceName);
            // As in the other lookups, a non-success code is traced and the partly filled struct
            // is returned anyway.
            if (ERROR_SUCCESS != funcResult) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error in GetAdapterName error code {0}",
                    funcResult);
                return sourceDeviceName;
            }
            ((TraceSource)traceSource).TraceEvent(TraceEventType.Verbose,
                0,
                "GetAdapterName: {0}",
                sourceDeviceName.adapterDevicePath);
            return sourceDeviceName;
        }

        /// <summary>
        /// Gets the target's preferred mode using the same header-then-call sequence, with
        /// TargetPrefferedMode as the request kind.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode ClearComponent(LUID adapterId, uint targetId) {
            DisplayConfigTargetPreferredMode sourceDeviceName;
            int funcResult;
            DisplayConfigTargetPreferredMode prefOutInfo = default(DisplayConfigTargetPreferredMode);
            prefOutInfo.header.type = DisplayConfigDeviceInfoType.TargetPrefferedMode;
            prefOutInfo.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode));
            prefOutInfo.header.adapterId = adapterId;
            prefOutInfo.header.id = targetId;
            sourceDeviceName = prefOutInfo;
            funcResult = DisplayConfigGetTargetPreferredMode(ref sourceDeviceName);
            // The error text says GetPreferredMode, so search the trace for that wording rather
            // than the method name.
            if (ERROR_SUCCESS != funcResult) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error in GetPreferredMode error code {0}",
                    funcResult);
                return sourceDeviceName;
            }
            ((TraceSource)traceSource).TraceEvent(TraceEventType.Verbose,
                0,
                "GetPreferredMode: {0}",
                sourceDeviceName);
            return sourceDeviceName;
        }

        /// <summary>
        /// Callback for EnumDisplayMonitors: returning true lets the enumeration go on to the next
        /// monitor, and returning false stops it. findData is passed by ref so that a match written
        /// here is visible to the caller after enumeration ends.
        /// </summary>
        internal static bool CloseDirectory(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect, ref MonitorFindStruct findData) {
            MonitorInfoEx monitorInfoEx;
            monitorInfoEx = default(MonitorInfoEx);
            // GetMonitorInfo reads size to know it was given the extended struct that carries
            // szDevice, so the size has to be set before the call.
            monitorInfoEx.size = (uint)Marshal.SizeOf(monitorInfoEx);
            // With no name to match, every monitor is skipped and enumeration runs to the end,
            // leaving hMonitor at zero, so callers see "not found".
            if (String.IsNullOrEmpty(findData.deviceName)) {
                return true;
            }
            if (GetMonitorInfo(hMonitor,
                ref monitorInfoEx)) {
                // String.Equals is an ordinal, case-sensitive comparison, so the requested name
                // must match szDevice exactly.
                if (findData.deviceName.Equals(monitorInfoEx.szDevice)) {
                    findData.hMonitor = hMonitor;
                    ((TraceSource)traceSource).TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "MonitorEnumFindProc found monitor: {0}",
                        findData.deviceName);
                    // Stopping here means the first monitor whose name matches wins, and the
                    // handle stored above is not overwritten later.
                    return false;
                }
            }
            else {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "MonitorEnumFindProc failed to find screen {0}: code {1}",
                    findData.deviceName,
                    Marshal.GetLastWin32Error());
            }
            // Reached both when the name differs and when GetMonitorInfo failed; enumeration
            // continues in either case.
            return true;
        }

        /// <summary>
        /// Reads one VCP feature from the physical monitor at deviceIndex under the named display.
        /// It returns true only when the feature read succeeds, and value and maxValue stay 0
        /// otherwise.
        /// </summary>
        internal static bool ViewAction(string deviceName, uint deviceIndex, int vcpCode, out uint value, out uint maxValue) {
            value = 0;
            maxValue = 0;
            var result = false;
            var monitorFind = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            // The return value of EnumDisplayMonitors is ignored; success is judged only by
            // whether the callback stored a handle.
            EnumDisplayMonitors(
                        IntPtr.Zero,
                        IntPtr.Zero,
                        CloseDirectory,
                        ref monitorFind);
            // If no monitor matched, the method returns false with nothing traced, unlike the
            // other three DDC/CI methods.
            if (monitorFind.hMonitor != IntPtr.Zero) {
                var pdwNumberOfPhysicalMonitors = GetPhysicalMonitorCount(monitorFind.hMonitor);
                // The index is zero-based: with 2 physical monitors, indices 0 and 1 pass and 2 is
                // rejected. A count of 0 rejects every index.
                if (deviceIndex >= pdwNumberOfPhysicalMonitors) {
                    ((TraceSource)traceSource).TraceEvent(
                        TraceEventType.Error,
                        0,
                        "GetVCPParameter has invalid deviceIndex {0} {1}",
                        deviceIndex,
                        pdwNumberOfPhysicalMonitors);
                    return false;
                }
                // The array is sized to the reported count, and the same count is passed to both
                // the fetch and the destroy calls so the two stay in step.
                var physMonitorArray = new PhysicalMonitor[pdwNumberOfPhysicalMonitors];
                try {
                    if (GetPhysicalMonitorsFromHMONITOR(
                        monitorFind.hMonitor,
                        pdwNumberOfPhysicalMonitors,
                        physMonitorArray)) {
                        // Safe to index because deviceIndex was checked against the same count
                        // used to size the array.
                        PhysicalMonitor physicalMonitor = physMonitorArray[deviceIndex];
                        VirtualControlPanelType parameterType;
                        uint currentValue, maximumValue;
                        // VCP codes are one byte, so the int is truncated. For example, 0x110
                        // becomes 0x10, and a negative code such as -1 becomes 0xFF.
                        var uiCode = (byte)vcpCode;
                        if (GetVCPFeatureAndVCPFeatureReply(
                            physicalMonitor.hPhysicalMonitor,
                            uiCode,
                            out parameterType,
                            out currentValue,
                            out maximumValue)) {
                            // The outputs are copied only after a successful reply, so a failed
                            // read leaves both at 0.
                            value = currentValue;
                            maxValue = maximumValue;
                            result = true;
                        }
                        else {
                            ((TraceSource)traceSource).TraceEvent(
                                TraceEventType.Error,
                                0,
                                "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}",
                                Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally {
                    // The finally block releases the physical monitor handles even when fetching
                    // them or reading the feature failed. A failed release is only traced, and
                    // result is not changed.
                    if (!DestroyPhysicalMonitors(
                        pdwNumberOfPhysicalMonitors,
                        physMonitorArray)) {
                        ((TraceSource)traceSource).TraceEvent(
                            TraceEventType.Error,
                            0,
                            "DestroyPhysicalMonitors failed : error code: {0}",
                            Marshal.GetLastWin32Error());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns whatever the count call produced. On failure this is traced at Error but not
        /// signalled otherwise, so callers rely on the index check against this value.
        /// </summary>
        private static uint GetPhysicalMonitorCount(IntPtr hMonitor) {
            uint pdwNumberOfPhysicalMonitors;
            if (GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out pdwNumberOfPhysicalMonitors)) {
                ((TraceSource)traceSource).TraceEvent(
                   TraceEventType.Information,
                   0,
                   "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.",
                   pdwNumberOfPhysicalMonitors,
                   hMonitor);
            }
            else {
                // The last Win32 error is read straight after the failed call, before tracing, so
                // no later call can replace it.
                int errorCode = Marshal.GetLastWin32Error();
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}",
                    hMonitor,
                    errorCode);
            }
            return pdwNumberOfPhysicalMonitors;
        }

        /// <summary>
        /// Writes value to one VCP feature on the physical monitor at deviceIndex. It returns false
        /// at each failed step, and true only after SetVCPFeature succeeds and the handles have
        /// been released.
        /// </summary>
        internal static bool ExitMethod(string deviceName, uint deviceIndex, int vcpCode, uint value) {
            var monitorFind = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            EnumDisplayMonitors(
                        IntPtr.Zero,
                        IntPtr.Zero,
                        CloseDirectory,
                        ref monitorFind);
            // Unlike ViewAction, a missing monitor is traced at Error before returning false.
            if (monitorFind.hMonitor == IntPtr.Zero) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "SetVCPParameter failed: Unable to get handle to monitor for {0}",
                    deviceName);
                return false;
            }
            var pdwNumberOfPhysicalMonitors = GetPhysicalMonitorCount(monitorFind.hMonitor);
            ((TraceSource)traceSource).TraceEvent(
                TraceEventType.Verbose,
                0,
                "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}",
                pdwNumberOfPhysicalMonitors,
                deviceName,
                deviceIndex);
            // Same zero-based bounds rule as in ViewAction: an index equal to or above the count
            // is rejected before any handles are fetched.
            if (deviceIndex >= pdwNumberOfPhysicalMonitors) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "SetVCPParameter has invalid deviceIndex {0} {1}",
                    deviceIndex,
                    pdwNumberOfPhysicalMonitors);
                return false;
            }
            var pPhysicalMonitorArray = new PhysicalMonitor[pdwNumberOfPhysicalMonitors];
            try {
                // A failed fetch returns false from inside try, so the finally block below still
                // calls DestroyPhysicalMonitors on the array.
                if (!GetPhysicalMonitorsFromHMONITOR(
                    monitorFind.hMonitor,
                    pdwNumberOfPhysicalMonitors,
                    pPhysicalMonitorArray)) {
                    int errorCode = Marshal.GetLastWin32Error();
                    ((TraceSource)traceSource).TraceEvent(
                        TraceEventType.Error,
                        0,
                        "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}",
                        deviceName,
                        errorCode);
                    return false;
                }
                // The VCP code is narrowed to a byte here as well, while value is passed through
                // unchanged as a uint.
                if (!SetVCPFeature(
                    pPhysicalMonitorArray[deviceIndex].hPhysicalMonitor,
                    (byte)vcpCode,
                    value)) {
                    ((TraceSource)traceSource).TraceEvent(
                        TraceEventType.Error,
                        0,
                        "SetVCPParameter failed: SetVCPFeature error code: {0}",
                        Marshal.GetLastWin32Error());
                    return false;
                }
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "SetVCPParameter success for device {0} index {1}",
                    deviceName,
                    deviceIndex);
            }
            finally {
                // A failure to release is traced but does not change the method's true or false
                // result.
                if (!DestroyPhysicalMonitors(
                    pdwNumberOfPhysicalMonitors,
                    pPhysicalMonitorArray)) {
                    ((TraceSource)traceSource).TraceEvent(TraceEventType.Error,
                        0,
                        "DestroyPhysicalMonitors failed : error code: {0}",
                        Marshal.GetLastWin32Error());
                }
            }
            ((TraceSource)traceSource).TraceEvent(
                TraceEventType.Information,
                0,
                "SetVCPParameter success: set param {0} to {1}",
                vcpCode,
                value);
            // Reached only when no early return was taken in try, so the Information trace is
            // written only for a completed write.
            return true;
        }

        /// <summary>
        /// Gets the length of the capabilities string for one physical monitor, which is the size
        /// SelectForm needs. It returns true only when that length query succeeds.
        /// </summary>
        internal static bool SortForm(string deviceName, uint deviceIndex, string capabilities, out uint length) {
            var result = false;
            length = 0;
            var monitorFind = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            EnumDisplayMonitors(
                        IntPtr.Zero,
                        IntPtr.Zero,
                        CloseDirectory,
                        ref monitorFind);
            // A missing monitor or a bad index returns false with length still 0.
            if (monitorFind.hMonitor == IntPtr.Zero) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "GetCapabilitiesStringLength has invalid monitor handle for {0}",
                    deviceName);
                return false;
            }
            var pdwNumberOfPhysicalMonitors = GetPhysicalMonitorCount(monitorFind.hMonitor);
            if (deviceIndex >= pdwNumberOfPhysicalMonitors) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}",
                    deviceIndex,
                    pdwNumberOfPhysicalMonitors);
                return false;
            }
            var pPhysicalMonitorArray = new PhysicalMonitor[pdwNumberOfPhysicalMonitors];
            try {
                // If fetching the monitors or querying the length fails, result stays false and
                // nothing is traced here; only a failed release is logged.
                if (GetPhysicalMonitorsFromHMONITOR(
                    monitorFind.hMonitor,
                    pdwNumberOfPhysicalMonitors,
                    pPhysicalMonitorArray)) {
                    if (GetCapabilitiesStringLength(
                        pPhysicalMonitorArray[deviceIndex].hPhysicalMonitor,
                        out length)) {
                        result = true;
                    }
                }
            }
            finally {
                if (!DestroyPhysicalMonitors(
                    pdwNumberOfPhysicalMonitors,
                    pPhysicalMonitorArray)) {
                    ((TraceSource)traceSource).TraceEvent(
                        TraceEventType.Error,
                        0,
                        "DestroyPhysicalMonitors failed : error code: {0}",
                        Marshal.GetLastWin32Error());
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the capabilities string for one physical monitor into a buffer of the given
        /// length, normally the value from SortForm. capabilities is always assigned, as an empty
        /// string on the early exits.
        /// </summary>
        public static bool SelectForm(string deviceName, uint deviceIndex, uint length, out string capabilities) {
            var monitorFind = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            EnumDisplayMonitors(
                        IntPtr.Zero,
                        IntPtr.Zero,
                        CloseDirectory,
                        ref monitorFind);
            if (monitorFind.hMonitor == IntPtr.Zero) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}",
                    deviceName);
                // The out parameter must be set before every return, hence the explicit empty
                // string on each early exit.
                capabilities = String.Empty;
                return false;
            }
            var pdwNumberOfPhysicalMonitors = GetPhysicalMonitorCount(monitorFind.hMonitor);
            if (deviceIndex >= pdwNumberOfPhysicalMonitors) {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Error,
                    0,
                    "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}",
                    deviceIndex,
                    pdwNumberOfPhysicalMonitors);
                capabilities = String.Empty;
                return false;
            }
            var result = false;
            var pPhysicalMonitorArray = new PhysicalMonitor[pdwNumberOfPhysicalMonitors];
            StringBuilder sb = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for a length above int.MaxValue, and this
            // happens before the try, so no physical monitor handles exist yet. The capacity lets
            // the native call write up to length characters.
            sb.EnsureCapacity(Convert.ToInt32(length));
            try {
                if (GetPhysicalMonitorsFromHMONITOR(
                    monitorFind.hMonitor,
                    pdwNumberOfPhysicalMonitors,
                    pPhysicalMonitorArray)) {
                    // The builder and length act as the output buffer and its size, so a length
                    // smaller than the real string can make the call fail.
                    if (CapabilitiesRequestAndCapabilitiesReply(
                        pPhysicalMonitorArray[deviceIndex].hPhysicalMonitor,
                        sb,
                        length)) {
                        result = true;
                    }
					else {
						// This failure goes to the console, not to the trace source, so it is
						// missing from the Win32Calls trace.
						Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
					}
                }
            }
            finally {
                if (!DestroyPhysicalMonitors(
                    pdwNumberOfPhysicalMonitors,
                    pPhysicalMonitorArray)) {
                    ((TraceSource)traceSource).TraceEvent(
                        TraceEventType.Error,
                        0,
                        "DestroyPhysicalMonitors failed : error code: {0}",
                        Marshal.GetLastWin32Error());
                }
            }
            // The string is taken from the builder even when result is false, so on failure it
            // holds whatever was written, possibly nothing.
            capabilities = sb.ToString();
            return result;
        }
    }
}
