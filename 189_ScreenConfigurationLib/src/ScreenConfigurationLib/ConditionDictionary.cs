/*
 * Reads display names and preferred modes through the Windows display-configuration API, and reads
 * or writes monitor control (VCP) settings and capability strings through the physical-monitor
 * API. The four name and mode getters each fill a request header, pass the struct by reference to
 * one native call, and return the struct whether or not the call succeeded. The VCP and capability
 * methods share one sequence: enumerate monitors with BatchBuildPage to find the HMONITOR for a
 * device name, count its physical monitors, check the index, fetch the physical handles, run the
 * operation, and destroy the handles in a finally block. The only shared state is the static trace
 * source. Reading capabilities takes two calls in order: DeployProcess for the length, then
 * ClearActivity with that length.
 */
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;


namespace PRIRORA.ScreenConfigurationLib
{
    internal static class ConditionDictionary
    {
        #region Private Members
        /// <summary>
        /// With SourceLevels.Warning as the default level, only Warning and Error events pass, so
        /// the Verbose and Information traces below are filtered out unless the source is
        /// reconfigured.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);
        #endregion

        #region Display Management
        /// <summary>
        /// Asks for the GDI source device name of one source on an adapter. The native return code
        /// is only traced, so a caller gets the struct back either way and cannot see whether the
        /// call failed.
        /// </summary>
        internal static Win32API.DisplayConfigSourceDeviceName ExitDatabase(Win32API.LUID adapterId, uint sourceId)
        {
            var deviceName = new Win32API.DisplayConfigSourceDeviceName
            {
                header = new Win32API.DisplayConfigDeviceInfoHeader
                {
                    type = Win32API.DisplayConfigDeviceInfoType.SourceName,
                    size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName)),
                    adapterId = adapterId,
                    id = sourceId
                }
            };

            var returnCode = Win32API.DisplayConfigGetSourceDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != returnCode)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", returnCode);
                return deviceName;

            }
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", deviceName.viewGdiDeviceName);
            return deviceName;
        }

        /// <summary>
        /// Same request pattern as ExitDatabase, but asks for the target (monitor) name of a target
        /// id; the whole struct is traced on success.
        /// </summary>
        internal static Win32API.DisplayConfigTargetDeviceName GenerateProcess(Win32API.LUID adapterId, uint targetId)
        {
            var deviceName = new Win32API.DisplayConfigTargetDeviceName
            {
                header = new Win32API.DisplayConfigDeviceInfoHeader
                {
                    type = Win32API.DisplayConfigDeviceInfoType.TargetName,
                    size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName)),
                    adapterId = adapterId,
                    id = targetId
                }
            };

            var returnCode = Win32API.DisplayConfigGetTargetDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != returnCode)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", returnCode);
                return deviceName;
            }
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", deviceName);
            return deviceName;
        }

        /// <summary>
        /// Asks for the adapter device path of the adapter identified by the LUID; the id field is
        /// passed through unchanged into the header.
        /// </summary>
        internal static Win32API.DisplayConfigAdapterName IncreaseFile(Win32API.LUID adapterId, uint id)
        {
            var adapterName = new Win32API.DisplayConfigAdapterName
            {
                header = new Win32API.DisplayConfigDeviceInfoHeader
                {
                    type = Win32API.DisplayConfigDeviceInfoType.AdapterName,
                    size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName)),
                    adapterId = adapterId,
                    id = id
                }
            };

            var returnCode = Win32API.DisplayConfigGetAdapterName(ref adapterName);
            if (Win32API.ERROR_SUCCESS != returnCode)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", returnCode);
                return adapterName;
            }
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapterName.adapterDevicePath);
            return adapterName;
        }

        /// <summary>
        /// Asks for the preferred mode of a target; the enum member spelled TargetPrefferedMode
        /// selects that request type.
        /// </summary>
        internal static Win32API.DisplayConfigTargetPreferredMode ExitXmlFile(Win32API.LUID adapterId, uint targetId)
        {
            var preferredMode = new Win32API.DisplayConfigTargetPreferredMode
            {
                header = new Win32API.DisplayConfigDeviceInfoHeader
                {
                    type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode)),
                    adapterId = adapterId,
                    id = targetId
                }
            };

            var returnCode = Win32API.DisplayConfigGetTargetPreferredMode(ref preferredMode);
            if (Win32API.ERROR_SUCCESS != returnCode)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", returnCode);
                return preferredMode;
            }
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);
            return preferredMode;
        }

        /// <summary>
        /// Callback for EnumDisplayMonitors: returning true continues the enumeration and returning
        /// false stops it. findStruct is passed by reference, so a matching handle written here is
        /// what the caller reads afterwards.
        /// </summary>
        internal static bool BatchBuildPage(IntPtr hMonitor, IntPtr hdcMonitor,
            ref Win32API.RECT monitorRect, ref Win32API.MonitorFindStruct findStruct)
        {
            var monitorInfo = new Win32API.MonitorInfoEx();
            // The size must be set before GetMonitorInfo so the call fills the extended struct,
            // including szDevice.
            monitorInfo.size = (uint)Marshal.SizeOf(monitorInfo);

            // With a null or empty name nothing can match, so every monitor is skipped and
            // hMonitor stays IntPtr.Zero.
            if (string.IsNullOrEmpty(findStruct.deviceName))
            {
                return true;
            }

            if (Win32API.GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // string.Equals is an exact, case-sensitive comparison, so the name has to match
                // szDevice character for character.
                if (findStruct.deviceName.Equals(monitorInfo.szDevice))
                {
                    findStruct.hMonitor = hMonitor;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findStruct.deviceName);
                    return false;
                }
            }
            else
            {
                // A GetMonitorInfo failure is only traced; the method then returns true, so the
                // enumeration goes on to the next monitor.
                traceSource.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findStruct.deviceName, Marshal.GetLastWin32Error());
            }
            return true;
        }

        /// <summary>
        /// Reads the current and maximum value of one VCP code on one physical monitor. Both
        /// outputs stay 0 and false is returned on any failure. If no monitor matches the name, the
        /// method returns false without a trace entry.
        /// </summary>
        internal static bool DisconnectEditor(string deviceName, uint deviceIndex, int vcpCode, out uint currentValue, out uint maximumValue)
        {
            currentValue = 0;
            maximumValue
                = 0;
            var success = false;

            var findStruct = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };

            // The return value of EnumDisplayMonitors is not checked; the result is judged only by
            // whether the callback filled in hMonitor.
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, BatchBuildPage, ref findStruct);

            if (findStruct.hMonitor != IntPtr.Zero)
            {
                var count = GetPhysicalMonitorCount(findStruct.hMonitor);
                // deviceIndex is a zero-based index into the physical monitors behind one
                // HMONITOR. For example, a count of 2 accepts indices 0 and 1, and a count of 0
                // rejects every index.
                if (deviceIndex >= count)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, count);
                    return false;
                }

                var hPhysicalMon = new Win32API.PhysicalMonitor[count];
                try
                {
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, count, hPhysicalMon))
                    {
                        var pMon = hPhysicalMon[deviceIndex];
                        // The cast keeps only the low 8 bits of vcpCode, so 0x110 would be sent as
                        // 0x10. The reported VCP type is discarded.
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(pMon.hPhysicalMonitor, (byte)vcpCode,
                            out Win32API.VirtualControlPanelType vcpType, out uint current, out uint maximum))
                        {
                            currentValue = current;
                            maximumValue = maximum;
                            success = true;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }

                    }
                }
                finally
                {
                    // The handles are destroyed on every path once the array exists, including
                    // when fetching the handles or reading the feature failed.
                    if (!Win32API.DestroyPhysicalMonitors(count, hPhysicalMon))
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }

            }

            return success;
        }

        /// <summary>
        /// Returns the value the native call left in count. A failure is traced with the Win32
        /// error, but the caller is not told about it apart from that count.
        /// </summary>
        private static uint GetPhysicalMonitorCount(IntPtr hMonitor)
        {
            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out uint count))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", count, hMonitor);
            }
            else
            {
                var err = Marshal.GetLastWin32Error();
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}",
                    hMonitor, err);
            }
            return count;
        }

        /// <summary>
        /// Writes newValue to one VCP code on the physical monitor at deviceIndex, using the same
        /// find, count and fetch sequence as DisconnectEditor. It returns true only when
        /// SetVCPFeature succeeds.
        /// </summary>
        internal static bool SortDockingPane(string deviceName, uint deviceIndex, int vcpCode, uint newValue)
        {
            var findStruct = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, BatchBuildPage, ref findStruct);


            if (findStruct.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;           
            }

            var count = GetPhysicalMonitorCount(findStruct.hMonitor);
            // With the default Warning level this Verbose trace is filtered out, as are the
            // success traces below.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", count, deviceName, deviceIndex);

            if (deviceIndex >= count)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, count);
                return false;
            }

            var hPhysicalMon = new Win32API.PhysicalMonitor[count];
            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, count, hPhysicalMon))
                {
                    var err = Marshal.GetLastWin32Error();
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, err);

                    // The finally block below still runs for this return and the next one, so the
                    // physical handles are destroyed before the method exits.
                    return false;
                }
                var pMon = hPhysicalMon[deviceIndex];

                if (!Win32API.SetVCPFeature(pMon.hPhysicalMonitor, (byte)vcpCode, newValue))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(count, hPhysicalMon))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // Only reached when SetVCPFeature succeeded, because every failure inside the try
            // block returns early.
            traceSource.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, newValue);
            return true;
        }

        /// <summary>
        /// Gets the length of a monitor's capabilities string, which ClearActivity then needs as
        /// its buffer size. The capabilities parameter is not read. capabilitiesLength is 0 on the
        /// early returns.
        /// </summary>
        internal static bool DeployProcess(string deviceName, uint deviceIndex, string capabilities, out uint capabilitiesLength)
        {
            var returnValue = false;
            capabilitiesLength = 0;
            var findStruct = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, BatchBuildPage, ref findStruct);

            if (findStruct.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            var count = GetPhysicalMonitorCount(findStruct.hMonitor);
            if (deviceIndex >= count)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, count);
                return false;
            }

            var hPhysicalMon = new Win32API.PhysicalMonitor[count];
            try
            {
                // The && short-circuits, so the length is only queried once the handles were
                // fetched. If the fetch fails, capabilitiesLength stays 0.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, count, hPhysicalMon) &&
                    Win32API.GetCapabilitiesStringLength(hPhysicalMon[deviceIndex].hPhysicalMonitor, out capabilitiesLength))
                {
                    returnValue = true;
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(count, hPhysicalMon))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return returnValue;

        }

        /// <summary>
        /// Reads the capabilities string of the physical monitor at deviceIndex into a buffer sized
        /// from capabilitiesLength, which is normally the value DeployProcess returned. The early
        /// failures return an empty string.
        /// </summary>
        public static bool ClearActivity(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilities)
        {
            var findStruct = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, BatchBuildPage, ref findStruct);

            if (findStruct.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                capabilities = string.Empty;
                return false;
            }

            var count = GetPhysicalMonitorCount(findStruct.hMonitor);
            if (deviceIndex >= count)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, count);
                capabilities = string.Empty;
                return false;
            }

            var returnValue = false;
            var hPhysicalMon = new Win32API.PhysicalMonitor[count];
            var cBuf = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for a length above int.MaxValue. The
            // reserved capacity lets the interop layer pass a buffer large enough for the reply.
            cBuf.EnsureCapacity(Convert.ToInt32(capabilitiesLength));

            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, count, hPhysicalMon))
                {
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(hPhysicalMon[deviceIndex].hPhysicalMonitor, cBuf,
                        capabilitiesLength))
                    {
                        returnValue = true;
                    }
                    else
                    {
                        // This failure is written to the console, unlike the others, which go to
                        // the trace source.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(count, hPhysicalMon))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // capabilities is taken from the buffer even when the request failed, so callers
            // should trust it only when the method returns true.
            capabilities = cBuf.ToString();
            return returnValue;
        }
        #endregion

    }
}
