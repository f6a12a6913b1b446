/*
 * Wraps Win32 display-configuration queries and DDC/CI monitor control. The four Get* methods each
 * build a request struct, fill its header with the request type, the struct's marshalled size, the
 * adapter LUID and the id, pass it by reference to a native query, and return it on success or
 * failure, logging the error code when the call fails. ReadVcpFeature and WriteVcpFeature share
 * one path: EnumDisplayMonitors walks the monitors with MonitorEnumFindProc, which stores the
 * matching monitor handle in a MonitorFindStruct; then the first physical monitor behind that
 * handle is opened, the VCP code is read or written, and the physical monitor handles are
 * released. One static trace source serves every method.
 */
namespace PRIRORA.ScreenConfigurationLib
{
    using System;
    using System.Diagnostics;
    using global::System.Runtime.InteropServices;
    using global::Utils;
    using PRIRORA.Severity;
    using PRIRORA.ScreenConfigurationLib;
    using static PRIRORA.ScreenConfigurationLib.Win32API;

    internal static class ScreenConfigWin32Calls
    {
        /// <summary>
        /// Shared by all methods: errors and warnings record native failures, and verbose events
        /// record the values that were returned.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ScreenConfigWin32Calls", true);

        /// <summary>
        /// Queries the source name for the given adapter and source id. Callers get the struct back
        /// even on failure, so they see only whatever the native call left in it.
        /// </summary>
        internal static Win32API.DisplayConfigSourceDeviceName GetSourceDeviceName(Win32API.LUID adapterId, uint id)
        {
            Win32API.DisplayConfigSourceDeviceName displayConfigSourceDeviceName = new Win32API.DisplayConfigSourceDeviceName();
            displayConfigSourceDeviceName.header.type = Win32API.DisplayConfigDeviceInfoType.SourceName;
            // The header size is set to the marshalled size of the whole struct, not just the
            // header, so the native side knows how large the buffer it fills is.
            displayConfigSourceDeviceName.header.size = (UInt32)Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName));
            displayConfigSourceDeviceName.header.adapterId = adapterId;
            displayConfigSourceDeviceName.header.id = id;
            Win32API.DisplayConfigSourceDeviceName getSourceDeviceNameResult = displayConfigSourceDeviceName;
            int error = Win32API.DisplayConfigGetSourceDeviceName(ref getSourceDeviceNameResult);
            if (ERROR_SUCCESS != error)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                return getSourceDeviceNameResult;
            }
            trace.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", getSourceDeviceNameResult.viewGdiDeviceName);
            return getSourceDeviceNameResult;
        }

        /// <summary>
        /// Same pattern as GetSourceDeviceName, but the header type asks for the target's name.
        /// </summary>
        internal static Win32API.DisplayConfigTargetDeviceName GetTargetDeviceName(Win32API.LUID adapterId, uint id)
        {
            Win32API.DisplayConfigTargetDeviceName displayConfigTargetDeviceName = new Win32API.DisplayConfigTargetDeviceName();
            displayConfigTargetDeviceName.header.type = Win32API.DisplayConfigDeviceInfoType.TargetName;
            displayConfigTargetDeviceName.header.size = (UInt32)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
            displayConfigTargetDeviceName.header.adapterId = adapterId;
            displayConfigTargetDeviceName.header.id = id;
            Win32API.DisplayConfigTargetDeviceName getTargetDeviceNameResult = displayConfigTargetDeviceName;
            int error = Win32API.DisplayConfigGetTargetDeviceName(ref getTargetDeviceNameResult);
            if (ERROR_SUCCESS != error)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                return getTargetDeviceNameResult;
            }
            trace.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", getTargetDeviceNameResult);
            return getTargetDeviceNameResult;
        }

        /// <summary>
        /// Same pattern, with the header type asking for the adapter name. The verbose trace logs
        /// only its device path.
        /// </summary>
        internal static Win32API.DisplayConfigAdapterName GetAdapterName(Win32API.LUID adapterId, uint id)
        {
            Win32API.DisplayConfigAdapterName displayConfigAdapterName = new Win32API.DisplayConfigAdapterName();
            displayConfigAdapterName.header.type = Win32API.DisplayConfigDeviceInfoType.AdapterName;
            displayConfigAdapterName.header.size = (UInt32)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName));
            displayConfigAdapterName.header.adapterId = adapterId;
            displayConfigAdapterName.header.id = id;
            Win32API.DisplayConfigAdapterName getAdapterNameResult = displayConfigAdapterName;
            int error = Win32API.DisplayConfigGetAdapterName(ref getAdapterNameResult);
            if (ERROR_SUCCESS != error)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                return getAdapterNameResult;
            }
            trace.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", getAdapterNameResult.adapterDevicePath);
            return getAdapterNameResult;
        }

        /// <summary>
        /// Same header setup as the other queries, but the request struct is passed straight to the
        /// native call without first being assigned to a second variable.
        /// </summary>
        internal static Win32API.DisplayConfigTargetPreferredMode GetTargetPreferredMode(Win32API.LUID adapterId, uint id)
        {
            Win32API.DisplayConfigTargetPreferredMode preferredModeResult = new Win32API.DisplayConfigTargetPreferredMode();
            preferredModeResult.header.type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode;
            preferredModeResult.header.size = (UInt32)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode));
            preferredModeResult.header.adapterId = adapterId;
            preferredModeResult.header.id = id;
            int error = Win32API.DisplayConfigGetTargetPreferredMode(ref preferredModeResult);
            if (ERROR_SUCCESS != error)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                return preferredModeResult;
            }
            trace.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredModeResult);
            return preferredModeResult;
        }

        /// <summary>
        /// Callback for EnumDisplayMonitors: returning true asks for the next monitor, and
        /// returning false stops the walk. findData carries the wanted device name in and the found
        /// handle out.
        /// </summary>
        internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdcMonitor, ref Win32API.RECT monitorRect, ref MonitorFindStruct findData)
        {
            Win32API.MonitorInfoEx monitorInfoEx = new Win32API.MonitorInfoEx();
            // The size must be set before GetMonitorInfo so that it fills the extended structure,
            // which includes szDevice.
            monitorInfoEx.size = (uint)Marshal.SizeOf(monitorInfoEx);

            // With no name to match, every monitor is skipped, so hMonitor stays zero and the
            // callers report failure.
            if (string.IsNullOrEmpty(findData.deviceName))
            {
                return true;
            }

            if (GetMonitorInfo(hMonitor, ref monitorInfoEx))
            {
                if (findData.deviceName.Equals(monitorInfoEx.szDevice))
                {
                    // The matching handle is stored and enumeration stops at the first monitor
                    // whose device name is equal.
                    findData.hMonitor = hMonitor;
                    trace.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findData.deviceName);
                    return false;
                }
            }
            else
            {
                // A failed lookup is logged with the last Win32 error, and the walk continues with
                // the next monitor.
                trace.TraceEvent(TraceEventType.Warning, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findData.deviceName, Marshal.GetLastWin32Error());
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the monitor is found, its physical monitor is opened and the VCP
        /// read succeeds. Otherwise both outputs stay 0.
        /// </summary>
        internal static bool ReadVcpFeature(string deviceName, int vcpCode, out uint currentValue, out uint maximumValue)
        {
            currentValue = 0;
            maximumValue = 0;
            bool success = false;

            var monitorFindStruct = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };

            // The enumeration's own return value is not checked. Success is judged only by whether
            // the callback set hMonitor.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref monitorFindStruct);

            if (monitorFindStruct.hMonitor != IntPtr.Zero)
            {
                // Room for one physical monitor, so only the first physical monitor behind the
                // handle is read.
                Win32API.PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[1];
                if (GetPhysicalMonitorsFromHMONITOR(monitorFindStruct.hMonitor, (uint)physicalMonitors.Length, physicalMonitors))
                {
                    var physicalMonitor = physicalMonitors[0];

                    Win32API.VirtualControlPanelType storedValue;
                    uint temp, temp2;
                    // The code is cut to its low byte. For example, 272 (0x110) becomes 16 (0x10).
                    byte x = (byte)vcpCode;
                    if (GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, x, out storedValue, out temp, out temp2))
                    {
                        currentValue = temp;
                        maximumValue = temp2;
                        success = true;
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                    }

                    // The physical monitor handles are released after the read, whether the read
                    // worked or not.
                    DestroyPhysicalMonitors(1, physicalMonitors);
                }
            }

            return success;
        }

        /// <summary>
        /// Finds the monitor the same way as ReadVcpFeature and returns true only when
        /// SetVCPFeature succeeds.
        /// </summary>
        internal static bool WriteVcpFeature(string deviceName, int vcpCode, uint newValue)
        {
            bool success = false;

            var monitorFindStruct = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref monitorFindStruct);

            if (monitorFindStruct.hMonitor != IntPtr.Zero)
            {
                Win32API.PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[1];
                if (GetPhysicalMonitorsFromHMONITOR(monitorFindStruct.hMonitor, (uint)physicalMonitors.Length, physicalMonitors))
                {
                    var physicalMonitor = physicalMonitors[0];
                    // The same byte cast as in ReadVcpFeature applies, so only the low eight bits
                    // of vcpCode reach the monitor.
                    if (SetVCPFeature(physicalMonitor.hPhysicalMonitor, (byte)vcpCode, newValue))
                    {
                        success = true;
                    }

                    // The handles are released whether or not the write succeeded.
                    DestroyPhysicalMonitors(1, physicalMonitors);
                }
            }

            return success;
        }
    }
}
