/*
 * Wraps Win32 display-configuration queries and DDC/CI monitor-control calls behind static helpers
 * that log failures to one shared trace source. The four DisplayConfig helpers fill a request
 * header (type, marshaled size, adapter LUID, id), pass the struct by ref to the matching query
 * and return it whether or not the query succeeded. The VCP and capabilities helpers share one
 * sequence. First EnumDisplayMonitors runs with RegisterTreeNode as its callback to turn a GDI
 * device name into an HMONITOR. Then the code counts the physical monitors, checks deviceIndex,
 * fills the physical monitor array, acts on one entry and destroys the array in a finally block.
 * The length from EditTextFile can be passed as capabilitiesLength to DetachDirectory.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using static PRIRORA.ScreenConfigurationLib.Win32API;

namespace PRIRORA.ScreenConfigurationLib
{
    internal static class IconLayoutOutlineAttribute
    {
        /// <summary>
        /// Every method in the class writes to this one source, named "Win32Calls", so all the
        /// messages end up in a single place.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        /// <summary>
        /// Queries the GDI source name for a source on an adapter. If the query fails, the error
        /// code goes only to the trace and the caller gets the struct with only its header filled.
        /// </summary>
        internal static DisplayConfigSourceDeviceName ReplacePage(LUID adapterId, uint sourceId)
        {
            DisplayConfigSourceDeviceName sourceName = new DisplayConfigSourceDeviceName();
            sourceName.header.type = DisplayConfigDeviceInfoType.SourceName;
            // The header size is the marshaled size of the whole struct, which tells the API which
            // request layout it is reading and writing.
            sourceName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName));
            sourceName.header.adapterId = adapterId;
            sourceName.header.id = sourceId;

            int ret = DisplayConfigGetSourceDeviceName(ref sourceName);

            // ERROR_SUCCESS is cast to int because the DisplayConfig imports return an int status
            // here.
            if ((int)ERROR_SUCCESS != ret)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", ret);
                return sourceName;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", sourceName.viewGdiDeviceName);
            return sourceName;
        }

        /// <summary>
        /// Same request pattern as ReplacePage, but asks for the target (monitor) name by target
        /// id. The success trace formats the whole struct.
        /// </summary>
        internal static DisplayConfigTargetDeviceName ShowNetwork(LUID adapterId, uint targetId)
        {
            DisplayConfigTargetDeviceName targetName = new DisplayConfigTargetDeviceName();
            targetName.header.type = DisplayConfigDeviceInfoType.TargetName;
            targetName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName));
            targetName.header.adapterId = adapterId;
            targetName.header.id = targetId;

            int ret = DisplayConfigGetTargetDeviceName(ref targetName);

            if ((int)ERROR_SUCCESS != ret)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", ret);
                return targetName;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", targetName);
            return targetName;
        }

        /// <summary>
        /// Same request pattern for the adapter name, with id placed in the header.id field. The
        /// success trace shows the adapter device path.
        /// </summary>
        internal static DisplayConfigAdapterName AttachWindow(LUID adapterId, uint id)
        {
            DisplayConfigAdapterName adapterName = new DisplayConfigAdapterName();
            adapterName.header.type = DisplayConfigDeviceInfoType.AdapterName;
            adapterName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName));
            adapterName.header.adapterId = adapterId;
            adapterName.header.id = id;

            int ret = DisplayConfigGetAdapterName(ref adapterName);

            if ((int)ERROR_SUCCESS != ret)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", ret);
                return adapterName;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapterName.adapterDevicePath);
            return adapterName;
        }

        /// <summary>
        /// Same request pattern for a target's preferred mode. The enum member name is used as it
        /// is spelled.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode CopyBuilder(LUID adapterId, uint targetId)
        {
            DisplayConfigTargetPreferredMode preferredMode = new DisplayConfigTargetPreferredMode();
            preferredMode.header.type = DisplayConfigDeviceInfoType.TargetPrefferedMode;
            preferredMode.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode));
            preferredMode.header.adapterId = adapterId;
            preferredMode.header.id = targetId;

            int ret = DisplayConfigGetTargetPreferredMode(ref preferredMode);

            if ((int)ERROR_SUCCESS != ret)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", ret);
                return preferredMode;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);
            return preferredMode;
        }

        /// <summary>
        /// Callback for EnumDisplayMonitors: returning true continues enumeration and false stops
        /// it. findData is passed by ref, so a match writes hMonitor back into the caller's struct.
        /// A null or empty deviceName makes every call return true, so hMonitor stays zero.
        /// </summary>
        internal static bool RegisterTreeNode(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect, ref MonitorFindStruct findData)
        {
            MonitorInfoEx monitorInfo = default;
            // The size field must be set before GetMonitorInfo so the call fills the extended form
            // that carries szDevice.
            monitorInfo.size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(monitorInfo);
            if (string.IsNullOrEmpty(findData.deviceName))
            {
                return true;
            }

            if (GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // A case-sensitive string comparison, so the name must match szDevice exactly, for
                // example the same text in the same case.
                if (findData.deviceName.Equals(monitorInfo.szDevice))
                {
                    findData.hMonitor = hMonitor;
                    trace.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findData.deviceName);
                    return false;
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findData.deviceName, Marshal.GetLastWin32Error());
            }
            return true;
        }

        /// <summary>
        /// Reads the current and maximum values of a VCP code from the physical monitor at
        /// deviceIndex under the named display. Both outputs stay 0 and the result is false on any
        /// failure. When no monitor matches the name, it returns false without a trace message.
        /// </summary>
        internal static bool OpenCondition(string deviceName, uint deviceIndex, int vcpCode,
            out uint currentValue,
            out uint maxValue)
        {
            currentValue = 0;
            maxValue = 0;
            bool result = false;

            MonitorFindStruct monitorFinder = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            // The enumeration's return value is not checked; whether a monitor was found is judged
            // only by hMonitor becoming non-zero.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, RegisterTreeNode, ref monitorFinder);

            if (monitorFinder.hMonitor != IntPtr.Zero)
            {
                uint physicalMonitorCount = GetPhysicalMonitorCount(monitorFinder.hMonitor);
                // Indices are zero-based, so with 1 physical monitor only index 0 passes. A count
                // of 0 rejects every index.
                if (deviceIndex >= physicalMonitorCount)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                    return false;
                }

                // The array is sized to the count so the API can fill one handle per physical
                // monitor.
                PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[physicalMonitorCount];
                try
                {
                    if (GetPhysicalMonitorsFromHMONITOR(monitorFinder.hMonitor, physicalMonitorCount, physicalMonitorArray))
                    {
                        PhysicalMonitor physicalMonitor = physicalMonitorArray[deviceIndex];
                        // Only the low byte of vcpCode is kept; for example 0x110 (272) becomes
                        // 0x10 (16).
                        byte vcp = (byte)vcpCode;
                        // The discarded output is the VCP code type reported by the monitor.
                        if (GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, vcp, out _, out uint current, out uint maximum))
                        {
                            currentValue = current;
                            maxValue = maximum;
                            result = true;
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // Runs whenever the index check passed, including when filling the array
                    // failed, in which case the array still holds default entries.
                    if (!DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitorArray))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the number of physical monitors behind an HMONITOR. On failure it logs the error
        /// and returns whatever the out parameter received.
        /// </summary>
        private static uint GetPhysicalMonitorCount(IntPtr hMonitor)
        {
            uint physicalMonitorCount;
            if (GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out physicalMonitorCount))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicalMonitorCount, hMonitor);
            }
            else
            {
                int error = Marshal.GetLastWin32Error();
                trace.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, error);
            }
            return physicalMonitorCount;
        }

        /// <summary>
        /// Writes newValue to a VCP code on the physical monitor at deviceIndex. It returns true
        /// only after SetVCPFeature succeeds. Unlike OpenCondition, it traces an error when no
        /// monitor matches the name.
        /// </summary>
        internal static bool BuildMethod(string deviceName, uint deviceIndex, int vcpCode, uint newValue)
        {
            MonitorFindStruct monitorFinder = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, RegisterTreeNode, ref monitorFinder);

            if (monitorFinder.hMonitor == IntPtr.Zero)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);

                return false;
            }

            uint physicalMonitorCount = GetPhysicalMonitorCount(monitorFinder.hMonitor);
            trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physicalMonitorCount, deviceName, deviceIndex);

            if (deviceIndex >= physicalMonitorCount)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false;
            }

            PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[physicalMonitorCount];
            try
            {
                if (!GetPhysicalMonitorsFromHMONITOR(monitorFinder.hMonitor, physicalMonitorCount, physicalMonitorArray))
                {
                    int error = Marshal.GetLastWin32Error();
                    trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, error);
                    // Returning from inside the try still runs the finally block, so the monitor
                    // handles are destroyed on this path too.
                    return false;
                }

                PhysicalMonitor physicalMonitor = physicalMonitorArray[deviceIndex];
                // As in OpenCondition, the VCP code is truncated to its low byte.
                if (!SetVCPFeature(physicalMonitor.hPhysicalMonitor, (byte)vcpCode, newValue))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);

            }
            finally
            {
                if (!DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitorArray))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // Reached only when the try block completed without an early return, which means the
            // set succeeded.
            trace.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, newValue);

            return true;
        }

        /// <summary>
        /// Gets the length of the monitor's capabilities string for the physical monitor at
        /// deviceIndex. capabilitiesLength stays 0 and the result is false if the lookup, the index
        /// check or either API call fails.
        /// </summary>
        internal static bool EditTextFile(string deviceName, uint deviceIndex, string description, out uint capabilitiesLength)
        {
            bool result = false;
            capabilitiesLength = 0;

            MonitorFindStruct monitorFinder = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, RegisterTreeNode, ref monitorFinder);

            if (monitorFinder.hMonitor == IntPtr.Zero)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            uint physicalMonitorCount = GetPhysicalMonitorCount(monitorFinder.hMonitor);
            if (deviceIndex >= physicalMonitorCount)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false;
            }

            PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[physicalMonitorCount];
            try
            {
                if (GetPhysicalMonitorsFromHMONITOR(monitorFinder.hMonitor, physicalMonitorCount, physicalMonitorArray))
                {
                    if(GetCapabilitiesStringLength(physicalMonitorArray[deviceIndex].hPhysicalMonitor, out capabilitiesLength))
                    {
                        result = true;
                    }
                }
            }
            finally
            {
                if (!DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitorArray))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the capabilities string into a StringBuilder whose capacity is set from
        /// capabilitiesLength, and always assigns the capabilities output. Convert.ToInt32 throws
        /// OverflowException for lengths above int.MaxValue, and that happens before any handles
        /// are obtained.
        /// </summary>
        public static bool DetachDirectory(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilities)
        {
            MonitorFindStruct monitorFinder = new MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, RegisterTreeNode, ref monitorFinder);

            if (monitorFinder.hMonitor == IntPtr.Zero)
            {
                trace.TraceEvent(TraceEventType.Error,0,  "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                capabilities = string.Empty;

                return false;
            }

            uint physicalMonitorCount = GetPhysicalMonitorCount(monitorFinder.hMonitor);
            if (deviceIndex >= physicalMonitorCount)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);

                capabilities = string.Empty;

                return false;
            }
            
            bool result = false;
            PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[physicalMonitorCount];
            StringBuilder capabilitiesBuilder = new StringBuilder();
            capabilitiesBuilder.EnsureCapacity(Convert.ToInt32(capabilitiesLength));
            try
            {
                if(GetPhysicalMonitorsFromHMONITOR(monitorFinder.hMonitor,physicalMonitorCount,physicalMonitorArray))
                {
                    if(CapabilitiesRequestAndCapabilitiesReply(physicalMonitorArray[deviceIndex].hPhysicalMonitor, capabilitiesBuilder, capabilitiesLength))
                    {
                        result = true;
                    }
                    else
                    {
                        // A failure of the reply call goes to the console rather than to the trace
                        // source.
                        System.Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitorArray))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // Read after the finally block, so on failure this returns whatever the builder holds,
            // which is empty if nothing was written.
            capabilities = capabilitiesBuilder.ToString();
            return result;
        }

    }
}
