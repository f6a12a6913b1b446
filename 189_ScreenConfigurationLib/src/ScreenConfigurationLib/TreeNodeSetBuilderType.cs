/*
 * Wraps Win32 display-configuration queries and DDC/CI monitor control. The first four methods
 * each fill a request header (info type, unmanaged struct size, adapter LUID and id), call one
 * DisplayConfig query, trace the outcome and return the struct. The remaining methods first find a
 * monitor handle by its GDI device name: EnumDisplayMonitors calls CheckAction for each monitor,
 * sharing one MonitorFindStruct by ref. They then open one physical monitor handle, read or write
 * a VCP feature or query capabilities, and release the handle. To read the capabilities,
 * ReduceBuilder gets the string length, and that length is then passed to ListBookmark.
 */
using System;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.Utils;

using static PRIRORA.ScreenConfigurationLib.Win32API;

using FormRectangle = System.Drawing.Rectangle;
using FormPoint = System.Drawing.Point;

namespace PRIRORA.ScreenConfigurationLib
{
    static class TreeNodeSetBuilderType
    {
        /// <summary>
        /// Shared by every method here to log failures as errors or warnings and results as verbose
        /// events.
        /// </summary>
        private static readonly SeverityTraceSource TRACE = new SeverityTraceSource("ScreenConfigWin32Calls", true);

        /// <summary>
        /// Fetches the source (GDI view) name for an adapter and source id. The struct is returned
        /// whether or not the call succeeded, so the outcome is visible only in the trace.
        /// </summary>
        internal static DisplayConfigSourceDeviceName ClearCommand(LUID adapterID, uint id)
        {
            DisplayConfigSourceDeviceName deviceName = new DisplayConfigSourceDeviceName();
            deviceName.header.type = DisplayConfigDeviceInfoType.SourceName;
            // The API reads this size to check which struct layout it was given. Marshal.SizeOf
            // gives the unmanaged size, which is what the native side expects.
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName));
            deviceName.header.adapterId = adapterID;
            deviceName.header.id = id;

            int result = DisplayConfigGetSourceDeviceName(ref deviceName);
            if (ERROR_SUCCESS != result)
            {
                TRACE.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return deviceName;
            }
            TRACE.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", deviceName.viewGdiDeviceName);
            return deviceName;
        }

        /// <summary>
        /// Same pattern as ClearCommand, but for a target id, returning the target (monitor) name
        /// struct.
        /// </summary>
        internal static DisplayConfigTargetDeviceName IncreaseProcess(LUID adapterID, uint id)
        {
            DisplayConfigTargetDeviceName deviceName = new DisplayConfigTargetDeviceName();
            deviceName.header.type = DisplayConfigDeviceInfoType.TargetName;
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName));
            deviceName.header.adapterId = adapterID;
            deviceName.header.id = id;

            int result = DisplayConfigGetTargetDeviceName(ref deviceName);
            if (ERROR_SUCCESS != result)
            {
                TRACE.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return deviceName;
            }
            TRACE.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", deviceName);
            return deviceName;
        }

        /// <summary>
        /// Same pattern, asking for the adapter's device path. On failure, the struct comes back
        /// without any failure flag.
        /// </summary>
        internal static DisplayConfigAdapterName SearchDevice(LUID adapterID, uint id)
        {
            DisplayConfigAdapterName deviceName = new DisplayConfigAdapterName();
            deviceName.header.type = DisplayConfigDeviceInfoType.AdapterName;
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName));
            deviceName.header.adapterId = adapterID;
            deviceName.header.id = id;

            int result = DisplayConfigGetAdapterName(ref deviceName);
            if (ERROR_SUCCESS != result)
            {
                TRACE.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return deviceName;
            }

            TRACE.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", deviceName.adapterDevicePath);
            return deviceName;
        }



        /// <summary>
        /// Queries the target's preferred mode through the same header pattern.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode AllocateTemplate(LUID adapterID, uint id)
        {
            DisplayConfigTargetPreferredMode targetPreferredMode = new DisplayConfigTargetPreferredMode();
            targetPreferredMode.header.type = DisplayConfigDeviceInfoType.TargetPrefferedMode;
            targetPreferredMode.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode));
            targetPreferredMode.header.adapterId = adapterID;
            targetPreferredMode.header.id = id;

            int result = DisplayConfigGetTargetPreferredMode(ref targetPreferredMode);
            if (ERROR_SUCCESS != result)
            {
                TRACE.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return targetPreferredMode;
            }
            TRACE.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", targetPreferredMode);

            return targetPreferredMode;
        }

        /// <summary>
        /// Callback for EnumDisplayMonitors: returning true continues the enumeration and returning
        /// false stops it. data is shared by ref with the caller, which reads data.hMonitor
        /// afterwards. A null or empty deviceName never matches, so hMonitor stays IntPtr.Zero.
        /// </summary>
        internal static bool CheckAction(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, ref MonitorFindStruct data)
        {
            MonitorInfoEx monitorInfo = new MonitorInfoEx();
            // GetMonitorInfo uses this size to know it may fill the extended struct that carries
            // szDevice.
            monitorInfo.size = (uint)Marshal.SizeOf(monitorInfo);

            if (string.IsNullOrEmpty(data.deviceName))
            {
                return true;
            }

            if (GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // string.Equals is an ordinal, case-sensitive comparison, so the name must match
                // exactly.
                if (data.deviceName.Equals(monitorInfo.szDevice))
                {
                    data.hMonitor = hMonitor;
                    TRACE.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", data.deviceName);
                    return false; //STOP the enum
                }
            }
            else
            {
                TRACE.TraceEvent(TraceEventType.Warning, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", data.deviceName, Marshal.GetLastWin32Error());
            }
            return true;
        }

        /// <summary>
        /// Reads VCP feature vcp from the monitor with the given GDI name. It returns true only if
        /// the monitor is found, a physical handle is obtained and the read succeeds. Otherwise
        /// both outputs stay 0.
        /// </summary>
        internal static bool DetachMethod(string deviceName, int vcp, out uint pdwCurrentValue, out uint currentMax)
        {
            pdwCurrentValue = 0u;
            currentMax = 0u;
            bool returnStatus = false;

            MonitorFindStruct findStruct = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            // The enumeration's return value is ignored; success is judged only by whether
            // CheckAction stored a handle.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new MonitorEnumDelegate(CheckAction), ref findStruct);
            if (findStruct.hMonitor != IntPtr.Zero)
            {
                VirtualControlPanelType expectedVPType;
                uint readValue;
                uint readMax;
                // Only one physical monitor is requested, so if an HMONITOR has several, only the
                // first is used.
                PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[1];
                if (GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, 1u, physicalMonitors))
                {
                    PhysicalMonitor monitor = physicalMonitors[0];
                    // The cast keeps the low 8 bits, so for example vcp = 300 becomes 44 (300 -
                    // 256).
                    byte vcp_Brightness = (byte)vcp;

                    if (GetVCPFeatureAndVCPFeatureReply(monitor.hPhysicalMonitor, vcp_Brightness, out expectedVPType, out readValue, out readMax))
                    {
                        pdwCurrentValue = readValue;
                        currentMax = readMax;
                        returnStatus = true;
                    }
                    else
                    {
                        TRACE.TraceEvent(TraceEventType.Warning, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                    }
                    // Releases the handle from GetPhysicalMonitorsFromHMONITOR. This runs whether
                    // or not the VCP read succeeded, but only when the handle was obtained.
                    DestroyPhysicalMonitors(1, physicalMonitors);
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Writes newValue to VCP feature vcp using the same lookup and handle steps as
        /// DetachMethod. It returns true only when SetVCPFeature succeeds. Failure is not traced
        /// here.
        /// </summary>
        internal static bool RebuildOutline(string deviceName, int vcp, uint newValue)
        {
            bool returnStatus = false;

            MonitorFindStruct findStruct = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new MonitorEnumDelegate(CheckAction), ref findStruct);
            if (findStruct.hMonitor != IntPtr.Zero)
            {
                PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[1];
                if (GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, 1u, physicalMonitors))
                {
                    PhysicalMonitor monitor = physicalMonitors[0];
                    // Same truncation to the low 8 bits as in DetachMethod.
                    byte vcp_Brightness = (byte)vcp;

                    if (SetVCPFeature(monitor.hPhysicalMonitor, vcp_Brightness, newValue))
                    {
                        returnStatus = true;
                    }
                    DestroyPhysicalMonitors(1, physicalMonitors);
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Gets the length of the monitor's capabilities string, to be passed to ListBookmark as
        /// capabilitiesStringLength. pdwCurrentValue stays 0 if the monitor or its physical handle
        /// is not found.
        /// </summary>
        internal static bool ReduceBuilder(string deviceName, out uint pdwCurrentValue)
        {
            bool returnStatus = false;

            pdwCurrentValue = 0u;
            MonitorFindStruct findStruct = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new MonitorEnumDelegate(CheckAction), ref findStruct);
            if (findStruct.hMonitor != IntPtr.Zero)
            {
                PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[1];
                if (GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, 1u, physicalMonitors))
                {
                    PhysicalMonitor monitor = physicalMonitors[0];

                    if (GetCapabilitiesStringLength(monitor.hPhysicalMonitor, out pdwCurrentValue))
                    {
                        returnStatus = true;
                    }
                    DestroyPhysicalMonitors(1, physicalMonitors);
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Reads the capabilities string into a buffer sized from capabilitiesStringLength. The
        /// output string is always assigned, even when the lookup or the read fails.
        /// </summary>
        public static bool ListBookmark(string deviceName, uint capabilitiesStringLength, out string pszAsciiCapabilitiesString0)
        {
            bool returnStatus = false;

            StringBuilder capabilitiesString = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for lengths above int.MaxValue. The
            // capacity must cover the length passed to the native call, because the API writes
            // into this buffer.
            capabilitiesString.EnsureCapacity(Convert.ToInt32(capabilitiesStringLength));

            MonitorFindStruct findStruct = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new MonitorEnumDelegate(CheckAction), ref findStruct);
            if (findStruct.hMonitor != IntPtr.Zero)
            {
                PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[1];
                if (GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, 1u, physicalMonitors))
                {
                    PhysicalMonitor monitor = physicalMonitors[0];

                    if (CapabilitiesRequestAndCapabilitiesReply(monitor.hPhysicalMonitor, capabilitiesString, capabilitiesStringLength))
                    {
                        returnStatus = true;
                    }
                    else
                    {
                        // This failure is written to the console, not to TRACE.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                    DestroyPhysicalMonitors(1, physicalMonitors);
                }
            }
            // If the monitor is not found or the handle cannot be obtained, the builder is
            // untouched and an empty string is returned.
            pszAsciiCapabilitiesString0 = capabilitiesString.ToString();
            return returnStatus;
        }
    }
}
