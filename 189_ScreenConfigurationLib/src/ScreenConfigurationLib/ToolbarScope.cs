/*
 * Reads display-configuration names and modes for an adapter and id, and reads or writes monitor
 * settings through the monitor's VCP interface. Each of the four Query methods fills a
 * DisplayConfigDeviceInfoHeader with a request type, the struct size, the adapter LUID and the id,
 * makes one native call, traces the result code and returns the struct. GetVcpParameter,
 * SetVcpParameter, GetCapabilitiesLength and JoinStub share one sequence: enumerate monitors with
 * FindMonitorProc to turn a device name into a monitor handle, count its physical monitors, check
 * deviceIndex, fetch the physical handles, act on one of them, then destroy every handle in a
 * finally block. The only state they share is the static trace source.
 */
namespace PRIRORA.ScreenConfigurationLib
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text;
    using static PRIRORA.ScreenConfigurationLib.Win32API;

    internal static class ToolbarScope
    {
        /// <summary>
        /// Shared by every method here and created with the Warning source level; the Verbose and
        /// Information events below are written to it as well.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new("Win32Calls", SourceLevels.Warning);

        /// <summary>
        /// Asks for the source (GDI view) name of one source on the given adapter; the result is
        /// read from template.viewGdiDeviceName, which the success trace also logs.
        /// </summary>
        internal static DisplayConfigSourceDeviceName QuerySourceDeviceName(LUID adapterId, uint id)
        {
            // The header's type selects which data the native call returns, and size must be that
            // of the whole struct being passed, so both must change together if the struct type
            // changes.
            DisplayConfigSourceDeviceName template = new()
            {
                header = new DisplayConfigDeviceInfoHeader()
                {
                    type = DisplayConfigDeviceInfoType.SourceName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName)),
                    adapterId = adapterId,
                    id = id,
                },
            };

            int result = DisplayConfigGetSourceDeviceName(ref template);
            // The struct is returned whether or not the call succeeded, so a caller cannot tell
            // failure from the return value alone; only the trace records the error code.
            if (ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", template.viewGdiDeviceName);
            }

            return template;
        }

        /// <summary>
        /// Same pattern as QuerySourceDeviceName, but the request type is TargetName and the whole
        /// struct is traced on success.
        /// </summary>
        internal static DisplayConfigTargetDeviceName QueryTargetDeviceName(LUID adapterId, uint id)
        {
            DisplayConfigTargetDeviceName template = new()
            {
                header = new DisplayConfigDeviceInfoHeader()
                {
                    type = DisplayConfigDeviceInfoType.TargetName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName)),
                    adapterId = adapterId,
                    id = id,
                },
            };

            // On a failed call the returned struct still carries the filled-in header, and its
            // other fields hold whatever they hold after the call.
            int result = DisplayConfigGetTargetDeviceName(ref template);

            if (ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", result);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", template);
            }

            return template;
        }

        /// <summary>
        /// Same request pattern for the adapter name; on success the trace logs adapterDevicePath.
        /// </summary>
        internal static DisplayConfigAdapterName QueryAdapterName(LUID adapterId, uint id)
        {
            DisplayConfigAdapterName template = new()
            {
                header = new DisplayConfigDeviceInfoHeader()
                {
                    type = DisplayConfigDeviceInfoType.AdapterName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName)),
                    adapterId = adapterId,
                    id = id,
                },
            };

            int result = DisplayConfigGetAdapterName(ref template);
            if (ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", result);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", template.adapterDevicePath);
            }

            return template;
        }

        /// <summary>
        /// This method gets a DisplayConfigTargetPreferredMode object describing the screen configuration.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode QueryTargetPreferredMode(LUID adapterId, uint id)
        {
            // The request type is used under its spelling TargetPrefferedMode, and size is taken
            // from DisplayConfigTargetPreferredMode so it matches the struct passed by reference.
            DisplayConfigTargetPreferredMode template = new()
            {
                header = new DisplayConfigDeviceInfoHeader()
                {
                    type = DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode)),
                    adapterId = adapterId,
                    id = id,
                },
            };

            int result = DisplayConfigGetTargetPreferredMode(ref template);
            if (ERROR_SUCCESS != result)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", result);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", template);
            }

            return template;
        }

        /// <summary>
        /// EnumDisplayMonitors callback: returning true continues the enumeration and returning
        /// false stops it, so the first monitor whose device name matches ends the search with its
        /// handle stored in monitorFind.
        /// </summary>
        internal static bool FindMonitorProc(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect, ref MonitorFindStruct monitorFind)
        {
            MonitorInfoEx monitorInfo = default(MonitorInfoEx);
            // The size field must be set before GetMonitorInfo is called, because the call uses it
            // to know which structure layout it is filling.
            monitorInfo.size = (uint)Marshal.SizeOf<MonitorInfoEx>(monitorInfo);
            // With a null or empty name no monitor can match, so every callback continues and
            // hMonitor stays IntPtr.Zero.
            if (string.IsNullOrEmpty(monitorFind.deviceName))
            {
                return true;
            }

            if (GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // The match is an exact comparison, so case or padding differences in deviceName
                // cause no match.
                if (monitorFind.deviceName.Equals(monitorInfo.szDevice))
                {
                    monitorFind.hMonitor = hMonitor;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", monitorFind.deviceName);
                    return false;
                }
            }
            else
            {
                // A failed GetMonitorInfo for one monitor is logged and the enumeration continues
                // with the next one.
                traceSource.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", monitorFind.deviceName, Marshal.GetLastWin32Error());
            }

            return true;
        }

        /// <summary>
        /// Reads one VCP feature of the physical monitor at deviceIndex under the monitor named
        /// deviceName; it returns true only when the feature reply succeeds, and then fills
        /// currentValue and maxValue.
        /// </summary>
        internal static bool GetVcpParameter(string deviceName, uint deviceIndex, int vcpCode, out uint currentValue, out uint maxValue)
        {
            // Outputs start at zero so every false return leaves them at 0.
            currentValue = 0;
            maxValue = 0;

            bool gotLevel = false;

            // get monitor handle for device name
            MonitorFindStruct monitorsFound = new()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero,
            };

            // The enumeration's own return value is not checked; success is judged only by whether
            // the callback stored a handle.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, FindMonitorProc, ref monitorsFound);
            // If no monitor matched, the method skips everything below and returns false without a
            // trace.
            if (monitorsFound.hMonitor != IntPtr.Zero)
            {
                uint physicalMonitorCount = GetPhysicalMonitorCount(monitorsFound.hMonitor);
                // Valid indexes run from 0 to count-1: with one physical monitor, deviceIndex 1
                // gives 1 >= 1 and is rejected. A count of 0 rejects every index.
                if (deviceIndex >= physicalMonitorCount)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                    return false;
                }

                PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicalMonitorCount];
                // The finally block runs on every path out of the try, so the physical handles are
                // destroyed even when the feature read fails.
                try
                {
                    if (GetPhysicalMonitorsFromHMONITOR(monitorsFound.hMonitor, physicalMonitorCount, physicalMonitors))
                    {
                        PhysicalMonitor physicalMonitor = physicalMonitors[deviceIndex];
                        VirtualControlPanelType virtualControlPanelType;
                        // In the default unchecked context the cast keeps only the low 8 bits, so
                        // 0x110 becomes 0x10.
                        byte vcp = (byte)vcpCode;
                        if (GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, vcp, out virtualControlPanelType, out uint code, out uint max))
                        {
                            currentValue = code;
                            maxValue = max;
                            gotLevel = true;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // DestroyPhysicalMonitors is called with the same count and array that were
                    // passed when fetching the handles.
                    if (!DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }

            return gotLevel;
        }

        /// <summary>
        /// Returns the physical monitor count for a monitor handle; the count is returned in both
        /// the success and failure cases, so callers only see failure through the deviceIndex check
        /// that follows.
        /// </summary>
        private static uint GetPhysicalMonitorCount(IntPtr hMonitor)
        {
            if (GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out uint physicaMonitorCount))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicaMonitorCount, hMonitor);
            }
            else
            {
                int errorCode = Marshal.GetLastWin32Error();
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, errorCode);
            }

            return physicaMonitorCount;
        }

        /// <summary>
        /// Writes value to one VCP feature of the physical monitor at deviceIndex; each failure is
        /// traced and returns false.
        /// </summary>
        internal static bool SetVcpParameter(string deviceName, uint deviceIndex, int vcpCode, uint value)
        {
            MonitorFindStruct monitorsFound = new()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero,
            };

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, FindMonitorProc, ref monitorsFound);

            // Unlike GetVcpParameter, a missing monitor handle is traced here before returning
            // false.
            if (monitorsFound.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            uint physicalMonitorCount = GetPhysicalMonitorCount(monitorsFound.hMonitor);
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physicalMonitorCount, deviceName, deviceIndex);

            // Same bound as in GetVcpParameter: deviceIndex must be below the physical monitor
            // count.
            if (deviceIndex >= physicalMonitorCount)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false;
            }

            PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicalMonitorCount];
            try
            {
                // Returning from inside the try still runs the finally, so the handle array is
                // destroyed on this path too.
                if (!GetPhysicalMonitorsFromHMONITOR(monitorsFound.hMonitor, physicalMonitorCount, physicalMonitors))
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, errorCode);
                    return false;
                }

                // vcpCode is narrowed to a byte in the same way as in GetVcpParameter.
                if (!SetVCPFeature(physicalMonitors[deviceIndex].hPhysicalMonitor, (byte)vcpCode, value))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                if (!DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Reached only when the try block completes without returning false, so this trace
            // marks a successful write.
            traceSource.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, value);
            return true;
        }

        /// <summary>
        /// Gets the capabilities string length of one physical monitor into length; it returns true
        /// only when both fetching the physical handles and the length query succeed.
        /// </summary>
        internal static bool GetCapabilitiesLength(string deviceName, uint deviceIndex, string displayName, out uint length)
        {
            bool lengthLoaded = false;
            length = 0;

            // get monitor handle for device name
            MonitorFindStruct monitorsFound = new()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero,
            };

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, FindMonitorProc, ref monitorsFound);

            if (monitorsFound.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            uint physicaMonitorCount = GetPhysicalMonitorCount(monitorsFound.hMonitor);
            if (deviceIndex >= physicaMonitorCount)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicaMonitorCount);
                return false;
            }

            PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicaMonitorCount];
            try
            {
                // With && the length query runs only after the physical handles were fetched; if
                // either call fails, lengthLoaded stays false and length keeps its value from the
                // attempted call.
                if (GetPhysicalMonitorsFromHMONITOR(monitorsFound.hMonitor, physicaMonitorCount, physicalMonitors) &&
                GetCapabilitiesStringLength(physicalMonitors[deviceIndex].hPhysicalMonitor, out length))
                {
                    lengthLoaded = true;
                }
            }
            finally
            {
                if (!DestroyPhysicalMonitors(physicaMonitorCount, physicalMonitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            return lengthLoaded;
        }

        /// <summary>
        /// Reads the capabilities string of the physical monitor at deviceIndex into capabilities;
        /// on a missing monitor or a bad index it returns false with an empty string.
        /// </summary>
        public static bool JoinStub(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilities)
        {
            // get monitor handle for device name
            MonitorFindStruct monitorsFound = new()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero,
            };

            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, FindMonitorProc, ref monitorsFound);
            if (monitorsFound.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                capabilities = string.Empty;
                return false;
            }

            uint physicaMonitorCount = GetPhysicalMonitorCount(monitorsFound.hMonitor);
            if (deviceIndex >= physicaMonitorCount)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicaMonitorCount);
                capabilities = string.Empty;
                return false;
            }

            bool gotCaps = false;
            PhysicalMonitor[] physicalMonitors = new PhysicalMonitor[physicaMonitorCount];
            StringBuilder sb = new();
            // The builder's capacity is reserved to capabilitiesLength, and the same number is
            // passed below as the buffer size. Convert.ToInt32 throws OverflowException for values
            // above int.MaxValue, which happens before the try, so no handles exist yet at that
            // point.
            _ = sb.EnsureCapacity(Convert.ToInt32(capabilitiesLength));
            try
            {
                if (GetPhysicalMonitorsFromHMONITOR(monitorsFound.hMonitor, physicaMonitorCount, physicalMonitors))
                {
                    // The native call writes the capabilities text into sb; gotCaps records
                    // whether it reported success.
                    if (CapabilitiesRequestAndCapabilitiesReply(physicalMonitors[deviceIndex].hPhysicalMonitor, sb, capabilitiesLength))
                    {
                        gotCaps = true;
                    }
                    else
                    {
                        // This failure is written to standard output rather than to the trace
                        // source.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!DestroyPhysicalMonitors(physicaMonitorCount, physicalMonitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // capabilities is taken from the builder even when the request failed, so the return
            // value, not the string, tells whether it is valid.
            capabilities = sb.ToString();
            return gotCaps;
        }
    }
}
