/*
 * Wraps Win32 display-configuration queries and DDC/CI monitor-control calls behind static helpers
 * that log failures instead of throwing. The four name and mode getters each fill a request header
 * with the request type, the struct's marshalled size, the adapter LUID and an id, pass it by ref
 * to a native call and return the struct. The VCP and capabilities methods share one sequence:
 * find the HMONITOR whose device name matches by enumerating monitors through MonitorEnumFindProc,
 * count its physical monitors, check deviceIndex against that count, fetch the physical handles,
 * run one DDC/CI call on the chosen handle and destroy the handles in a finally block. Reading
 * capabilities takes two calls in order: GetCapabilitiesLength first, then GetCapabilitiesString
 * with the length it returned.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PRIRORA.Severity;
using static PRIRORA.ScreenConfigurationLib.Win32API;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// Holds no state besides the tracer, so its methods can be called in any order. Each VCP or
    /// capabilities call finds the monitor and acquires the physical handles again, and releases
    /// them before it returns.
    /// </summary>
    internal static class PluginInvokerDirectoryManager
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        /// <summary>
        /// Returns no error code to the caller. On failure the returned struct still carries the
        /// header set here, and its other fields hold whatever the native call left in them.
        /// </summary>
        internal static DisplayConfigSourceDeviceName GetSourceName(LUID adapterId, uint deviceId)
        {
            var key = new DisplayConfigSourceDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.SourceName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName)),
                    adapterId = adapterId,
                    @id = deviceId
                }
            };

            var result = DisplayConfigGetSourceDeviceName(ref key);
            if(ERROR_SUCCESS != result)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return key;
            }

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", key.viewGdiDeviceName);
            return key;
        }

        /// <summary>
        /// Uses the same request pattern as GetSourceName, but logs the whole struct on success
        /// rather than a single field.
        /// </summary>
        internal static DisplayConfigTargetDeviceName GetTargetName(LUID adapterId, uint deviceId)
        {
            var key = new DisplayConfigTargetDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName)),
                    adapterId = adapterId,
                    @id = deviceId
                }
            };

            var result = DisplayConfigGetTargetDeviceName(ref key);
            if(ERROR_SUCCESS != result)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", result);
                return key;
            }

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", key);
            return key;
        }

        /// <summary>
        /// The deviceId goes into the header id just as in the other getters, even though the
        /// request only concerns the adapter.
        /// </summary>
        internal static DisplayConfigAdapterName GetAdapterDeviceName(LUID adapterId, uint deviceId)
        {
            var key = new DisplayConfigAdapterName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.AdapterName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName)),
                    adapterId = adapterId,
                    @id = deviceId
                }
            };

            var result = DisplayConfigGetAdapterName(ref key);
            if(ERROR_SUCCESS != result)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", result);
                return key;
            }

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", key.adapterDevicePath);
            return key;
        }

        /// <summary>
        /// On failure the struct is returned unchanged apart from what the native call wrote, so
        /// callers cannot tell a failed lookup from a real preferred mode.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode GetPreferredMode(LUID adapterId, uint deviceId)
        {
            var key = new DisplayConfigTargetPreferredMode
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode)),
                    adapterId = adapterId,
                    @id = deviceId
                }
            };

            var result = DisplayConfigGetTargetPreferredMode(ref key);
            if(ERROR_SUCCESS != result)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", result);
                return key;
            }

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", key);
            return key;
        }

        /// <summary>
        /// Enumeration callback: returning true moves on to the next monitor and returning false
        /// stops the enumeration. A match is stored in findData.hMonitor, which reaches the caller
        /// through the ref parameter.
        /// </summary>
        internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect, ref MonitorFindStruct findData)
        {
            var monitorInfo = new MonitorInfoEx();
            // The size field has to be set before GetMonitorInfo runs, because that call reads it
            // to decide whether the extended layout with the device name can be filled.
            monitorInfo.size = (uint)Marshal.SizeOf(monitorInfo);
            // With a null or empty name this returns true for every monitor. The enumeration then
            // runs to the end and hMonitor stays zero, which callers treat as "not found".
            if(string.IsNullOrEmpty(findData.deviceName))
            {
                return true;
            }

            if(GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // string.Equals(string) is an exact, case-sensitive comparison, so "\\.\DISPLAY1"
                // does not match "\\.\display1".
                if(findData.deviceName.Equals(monitorInfo.szDevice))
                {
                    findData.hMonitor = hMonitor;
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findData.deviceName);
                    return false;
                }
            }
            else
            {
                // A failure on one monitor is only logged, and returning true below lets the
                // search go on to the next monitor.
                Tracer.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findData.deviceName, Marshal.GetLastWin32Error());
            }

            return true;
        }

        /// <summary>
        /// Both outs stay 0 on every failure path, and the method returns true only when the read
        /// succeeded. When the monitor is not found it returns false without writing any trace.
        /// </summary>
        internal static bool GetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, out uint currentValue, out uint maximumValue)
        {
            currentValue = 0;
            maximumValue = 0;
            var retVal = false;

            var findStruct = new MonitorFindStruct {deviceName = deviceName, hMonitor = IntPtr.Zero};
            // The return value of EnumDisplayMonitors is not checked. The result is read only from
            // findStruct.hMonitor, which starts as IntPtr.Zero so that zero means no match.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStruct);

            if(findStruct.hMonitor != IntPtr.Zero)
            {
                var deviceCount = GetPhysicalMonitorCount(findStruct.hMonitor);

                // This check also catches a count of 0 from a failed count query, since every
                // index is then out of range; deviceIndex 1 with a count of 1 fails here too.
                if(deviceIndex >= deviceCount)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, deviceCount);
                    return false;
                }

                // Once this array exists, the finally block destroys the handles on every later
                // path, including when GetPhysicalMonitorsFromHMONITOR fails and the array holds
                // only default entries.
                var physicalArray = new PhysicalMonitor[deviceCount];
                try
                {
                    if(GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, deviceCount, physicalArray))
                    {
                        var pm = physicalArray[deviceIndex];

                        // The cast keeps only the low 8 bits of vcpCode, so 0x110 is sent as 0x10.
                        // The returned code type (vcpm) is discarded.
                        if(GetVCPFeatureAndVCPFeatureReply(pm.hPhysicalMonitor, (byte)vcpCode, out var vcpm, out var current, out var maximum))
                        {
                            currentValue = current;
                            maximumValue = maximum;
                            retVal = true;
                        }
                        else
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    if(!DestroyPhysicalMonitors(deviceCount, physicalArray))
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the count even when the query fails: the error is logged and whatever the call
        /// wrote to the out value is passed on, and callers then compare it against deviceIndex.
        /// </summary>
        private static uint GetPhysicalMonitorCount(IntPtr hMonitor)
        {
            if(GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out var deviceCount))
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", deviceCount, hMonitor);
            }
            else
            {
                var error = Marshal.GetLastWin32Error();
                Tracer.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, error);
            }

            return deviceCount;
        }

        /// <summary>
        /// Follows the same sequence as GetVCPParameter, but it also logs the case where no monitor
        /// matches deviceName.
        /// </summary>
        internal static bool SetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, uint newValue)
        {
            var findStruct = new MonitorFindStruct {deviceName = deviceName, hMonitor = IntPtr.Zero};

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStruct);
            if(findStruct.hMonitor == IntPtr.Zero)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            var deviceCount = GetPhysicalMonitorCount(findStruct.hMonitor);
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", deviceCount, deviceName, deviceIndex);

            if(deviceIndex >= deviceCount)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, deviceCount);
                return false;
            }

            var physicalArray = new PhysicalMonitor[deviceCount];

            try
            {
                if(!GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, deviceCount, physicalArray))
                {
                    var error = Marshal.GetLastWin32Error();
                    Tracer.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, error);
                    return false;
                }

                // vcpCode is cut to a byte here as in the getter, while newValue is passed through
                // unchanged.
                if(!SetVCPFeature(physicalArray[deviceIndex].hPhysicalMonitor, (byte)vcpCode, newValue))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }

                Tracer.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                if(!DestroyPhysicalMonitors(deviceCount, physicalArray))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Reached only when the try block finished normally: each return false inside it
            // leaves right after the finally block runs.
            Tracer.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, newValue);
            return true;
        }

        /// <summary>
        /// Step one of reading capabilities. The length it reports is meant to be passed to
        /// GetCapabilitiesString as that method's buffer size.
        /// </summary>
        internal static bool GetCapabilitiesLength(string deviceName, uint deviceIndex, string unused, out uint length)
        {
            var retVal = false;
            length = 0;

            var findStruct = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStruct);
            if(findStruct.hMonitor == IntPtr.Zero)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            var deviceCount = GetPhysicalMonitorCount(findStruct.hMonitor);
            if(deviceIndex >= deviceCount)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, deviceCount);
                return false;
            }

            var physicalArray = new PhysicalMonitor[deviceCount];
            try
            {
                // The && short-circuits, so the length query is skipped and length stays 0 when
                // the physical handles could not be obtained.
                if(GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, deviceCount, physicalArray) && GetCapabilitiesStringLength(physicalArray[deviceIndex].hPhysicalMonitor, out length))
                {
                    retVal = true;
                }
            }
            finally
            {
                if(!DestroyPhysicalMonitors(deviceCount, physicalArray))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            return retVal;
        }

        /// <summary>
        /// When the monitor is not found or the index is out of range, capabilities is empty.
        /// Otherwise it holds whatever the buffer contains after the request, even if the request
        /// failed.
        /// </summary>
        public static bool GetCapabilitiesString(string deviceName, uint deviceIndex, uint length, out string capabilities)
        {
            var findStruct = new MonitorFindStruct {deviceName = deviceName, hMonitor = IntPtr.Zero};

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStruct);
            if(findStruct.hMonitor == IntPtr.Zero)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                capabilities = string.Empty;
                return false;
            }

            var deviceCount = GetPhysicalMonitorCount(findStruct.hMonitor);
            if(deviceIndex >= deviceCount)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, deviceCount);
                capabilities = string.Empty;
                return false;
            }

            var retVal = false;
            var physicalArray = new PhysicalMonitor[deviceCount];
            var sb = new System.Text.StringBuilder();
            // Convert.ToInt32 throws OverflowException for a length above int.MaxValue. That
            // happens before any handles are acquired, so nothing is left to destroy.
            sb.EnsureCapacity(Convert.ToInt32(length));
            try
            {
                if(GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, deviceCount, physicalArray))
                {
                    // The builder is the receive buffer, and length tells the native call how many
                    // characters it can hold.
                    if(CapabilitiesRequestAndCapabilitiesReply(physicalArray[deviceIndex].hPhysicalMonitor, sb, length))
                    {
                        retVal = true;
                    }
                    else
                    {
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if(!DestroyPhysicalMonitors(deviceCount, physicalArray))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // The builder is read only after the finally block, so the string is built after the
            // physical handles have been destroyed.
            capabilities = sb.ToString();
            return retVal;
        }
    }
}
