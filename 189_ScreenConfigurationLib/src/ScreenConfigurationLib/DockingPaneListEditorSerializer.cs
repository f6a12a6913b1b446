/*
 * Reads and sets display and monitor information through native Windows calls in two groups. The
 * display-config queries each fill a request header with an adapter id, a size and an id, make one
 * call, log the result code and return the request struct. The monitor-control methods (VCP get
 * and set, capabilities length and reply) all follow one order: find the HMONITOR whose GDI device
 * name matches by enumerating monitors with MonitorEnumFindProc, count its physical monitors,
 * reject an out-of-range index, fetch the physical handle array, make one call, then release the
 * array in a finally block. The only shared state is the static trace source.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;
using PRIRORA.ScreenConfigurationLib;

namespace PRIRORA.ScreenConfigurationLib
{
    internal static class DockingPaneListEditorSerializer
    {
        /// <summary>
        /// Shared logging channel for the methods below, created with the "Win32Calls" name and a
        /// Warning source level; Verbose and Information events are passed to it along with Error
        /// events.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        /// <summary>
        /// Asks for the source (GDI) device name of the given adapter and id. The caller gets the
        /// whole request struct back whether or not the call succeeded, so success can only be seen
        /// in the trace log.
        /// </summary>
        internal static Win32API.DisplayConfigSourceDeviceName displayConfigSourceDeviceName(Win32API.LUID adapterId, uint targetId)
        {
            Win32API.DisplayConfigSourceDeviceName req = new Win32API.DisplayConfigSourceDeviceName();
            req.header.type = Win32API.DisplayConfigDeviceInfoType.SourceName;
            // The size field carries the marshalled size of this exact struct, so the native side
            // knows which request layout it was handed; it must match the struct type used in the
            // call.
            req.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName));
            req.header.adapterId = adapterId;
            req.header.id = targetId;
            int err = Win32API.DisplayConfigGetSourceDeviceName(ref req);
            // A non-success code is only logged, never returned or thrown; on failure the struct
            // still holds the header set above and whatever the call left in it.
            if (Win32API.ERROR_SUCCESS == err)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", req.viewGdiDeviceName);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", err);
            }
            return req;
        }
        /// <summary>
        /// Same pattern as the source-name query, but for the target device name; the success trace
        /// formats the whole struct rather than one field.
        /// </summary>
        internal static Win32API.DisplayConfigTargetDeviceName displayConfigTargetDeviceName(Win32API.LUID adapterId, uint targetId)
        {
            Win32API.DisplayConfigTargetDeviceName req = new Win32API.DisplayConfigTargetDeviceName();
            req.header.type = Win32API.DisplayConfigDeviceInfoType.TargetName;
            req.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
            req.header.adapterId = adapterId;
            req.header.id = targetId;
            int err = Win32API.DisplayConfigGetTargetDeviceName(ref req);
            if (Win32API.ERROR_SUCCESS == err)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", req);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", err);
            }
            return req;
        }
        /// <summary>
        /// Same pattern for the adapter name; the second argument goes into the header id just as
        /// in the other queries.
        /// </summary>
        internal static Win32API.DisplayConfigAdapterName displayConfigAdapterName(Win32API.LUID adapterId, uint targetId)
        {
            Win32API.DisplayConfigAdapterName req = new Win32API.DisplayConfigAdapterName();
            req.header.type = Win32API.DisplayConfigDeviceInfoType.AdapterName;
            req.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName));
            req.header.adapterId = adapterId;
            req.header.id = targetId;
            int err = Win32API.DisplayConfigGetAdapterName(ref req);
            if (Win32API.ERROR_SUCCESS == err)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", req.adapterDevicePath);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", err);
            }
            return req;
        }
        /// <summary>
        /// Same pattern for the target's preferred mode; the returned struct is only meaningful
        /// when the trace shows no error.
        /// </summary>
        internal static Win32API.DisplayConfigTargetPreferredMode displayConfigTargetPreferredMode(Win32API.LUID adapterId, uint targetId)
        {
            Win32API.DisplayConfigTargetPreferredMode req = new Win32API.DisplayConfigTargetPreferredMode();
            req.header.type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode;
            req.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode));
            req.header.adapterId = adapterId;
            req.header.id = targetId;
            int err = Win32API.DisplayConfigGetTargetPreferredMode(ref req);
            if (Win32API.ERROR_SUCCESS == err)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", req);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", err);
            }
            return req;
        }
        /// <summary>
        /// Callback for monitor enumeration that searches for the monitor whose device name equals
        /// findStruct.deviceName. It returns true to keep enumerating and false to stop. On a match
        /// it writes the handle into findStruct, which the caller passed by ref, so the caller
        /// reads the result from its own struct afterwards.
        /// </summary>
        internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdcMonitor, ref Win32API.RECT lprcMonitor, ref Win32API.MonitorFindStruct findStruct)
        {
            var monitorInfo = new Win32API.MonitorInfoEx();
            // The size must be set before GetMonitorInfo so the call knows it is filling the
            // extended info struct that carries szDevice.
            monitorInfo.size = (uint)Marshal.SizeOf(monitorInfo);
            // With a null or empty name nothing can match, so every monitor is skipped and
            // hMonitor stays IntPtr.Zero for the caller.
            if (string.IsNullOrEmpty(findStruct.deviceName))
            {
                return true;
            }
            if (Win32API.GetMonitorInfo(hMonitor, ref monitorInfo))
            {
                // The names must be equal for a match.
                if (findStruct.deviceName.Equals(monitorInfo.szDevice))
                {
                    findStruct.hMonitor = hMonitor;
                    trace.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findStruct.deviceName);
                    // Returning false ends the enumeration at the first match, so a later monitor
                    // with the same name cannot overwrite the handle.
                    return false;
                }
            }
            else
            {
                // A failed info query for one monitor is logged and the search goes on with the
                // next monitor.
                trace.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findStruct.deviceName, Marshal.GetLastWin32Error());
            }

            return true;
        }

        /// <summary>
        /// Reads one VCP feature from the physical monitor at deviceIndex under the named display.
        /// Returns true and fills both outputs only when the feature read succeeds. When no monitor
        /// matches the name it returns false without logging.
        /// </summary>
        internal static bool GetVCPParameter(string deviceName, uint deviceIndex, int vCPParameter, out uint vCPParameterValuePointer, out uint vCPParameterMaximumValue)
        {
            // Both outputs start at zero, so every failure path hands back 0 and 0.
            vCPParameterValuePointer = 0;
            vCPParameterMaximumValue = 0;
            bool success = false;
            Win32API.MonitorFindStruct findStruct = new Win32API.MonitorFindStruct()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            // Fills findStruct.hMonitor through MonitorEnumFindProc; it stays IntPtr.Zero if no
            // monitor matched.
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new Win32API.MonitorEnumDelegate(MonitorEnumFindProc), ref findStruct);
            if (findStruct.hMonitor != IntPtr.Zero)
            {
                uint pdwNumberOfPhysicalMonitors = GetPhysicalMonitorCount(findStruct.hMonitor);
                // Indexes are zero-based: with 2 physical monitors, 0 and 1 pass and 2 is
                // rejected. A count of 0 rejects every index, and this return happens before any
                // array is fetched, so there is nothing to destroy.
                if (deviceIndex >= pdwNumberOfPhysicalMonitors)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, pdwNumberOfPhysicalMonitors);
                    return success;
                }

                // The array length must equal the count passed to both the fetch and the destroy
                // calls.
                Win32API.PhysicalMonitor[] physicalMonitorArray = new Win32API.PhysicalMonitor[pdwNumberOfPhysicalMonitors];
                try
                {
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, pdwNumberOfPhysicalMonitors, physicalMonitorArray))
                    {
                        // Safe to index because deviceIndex was checked against the same count
                        // used to size the array.
                        Win32API.PhysicalMonitor desiredPhysicalMonitor = physicalMonitorArray[deviceIndex];
                        // byte is the same size as VCP_code_type and the high bit is masked off so it's equivalent anyway.
                        byte vcpCode = (byte)vCPParameter;
                        Win32API.VirtualControlPanelType pvct;
                        uint currentValue;
                        uint maximumValue;
                        // With the cast above in the default unchecked context, only the low 8
                        // bits of the parameter are kept: 0x10 stays 0x10, while 0x110 (272) also
                        // becomes 0x10.
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(desiredPhysicalMonitor.hPhysicalMonitor, vcpCode, out pvct, out currentValue, out maximumValue))
                        {
                            // The outputs are assigned only here; a failed read leaves them at
                            // zero.
                            vCPParameterValuePointer = currentValue;
                            vCPParameterMaximumValue = maximumValue;
                            success = true;
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // cleanup even if there's an error
                    if (!Win32API.DestroyPhysicalMonitors(pdwNumberOfPhysicalMonitors, physicalMonitorArray))
                    {
                        // A failed release is only logged and does not change the result already
                        // decided in the try block.
                        trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Returns how many physical monitors sit behind an HMONITOR; the callers use this count
        /// both to size the handle array and as the upper bound for deviceIndex.
        /// </summary>
        private static uint GetPhysicalMonitorCount(IntPtr hMonitor)
        {
            uint pdwNumberOfPhysicalMonitors;
            if(Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out pdwNumberOfPhysicalMonitors))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", pdwNumberOfPhysicalMonitors, hMonitor);
            }
            else
            {
                int err = Marshal.GetLastWin32Error();
                trace.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, err);
            }
            // On failure the error is only logged and the out value is returned unchanged; callers
            // then rely solely on the deviceIndex check against it.
            return pdwNumberOfPhysicalMonitors;
        }

        /// <summary>
        /// Writes one VCP feature value to the physical monitor at deviceIndex under the named
        /// display and returns true only when the write succeeds. Unlike the getter, it logs a
        /// missing monitor before returning false.
        /// </summary>
        internal static bool SetVCPParameter(string deviceName, uint deviceIndex, int vCPParameter, uint vCPParameterValuePointer)
        {
            Win32API.MonitorFindStruct findStruct = new Win32API.MonitorFindStruct()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new Win32API.MonitorEnumDelegate(MonitorEnumFindProc), ref findStruct);
            if(IntPtr.Zero == findStruct.hMonitor)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            uint pdwNumberOfPhysicalMonitors = GetPhysicalMonitorCount(findStruct.hMonitor);
            trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", pdwNumberOfPhysicalMonitors, deviceName, deviceIndex);
            // Same zero-based rule as the getter: with 1 physical monitor, only index 0 is
            // accepted.
            if (deviceIndex >= pdwNumberOfPhysicalMonitors)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, pdwNumberOfPhysicalMonitors);
                return false;
            }

            Win32API.PhysicalMonitor[] physicalMonitorArray = new Win32API.PhysicalMonitor[pdwNumberOfPhysicalMonitors];
            try
            {
                // This early return still runs the finally block, so the array is released even
                // though the fetch failed.
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, pdwNumberOfPhysicalMonitors, physicalMonitorArray))
                {
                    int err = Marshal.GetLastWin32Error();
                    trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, err);
                    return false;
                }
                    
                // byte is the same size as VCP_code_type and the high bit is masked off so it's equivalent anyway.
                byte vcpCode = (byte)vCPParameter;
                // The value is sent as given; the byte cast of the code follows the same low-8-bit
                // rule shown in the getter.
                if (Win32API.SetVCPFeature(physicalMonitorArray[deviceIndex].hPhysicalMonitor, vcpCode, vCPParameterValuePointer))
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    // Returning from inside the try still runs the cleanup below before the caller
                    // sees false.
                    return false;
                }
            }
            finally
            {
                // cleanup even if there's an error
                if (!Win32API.DestroyPhysicalMonitors(pdwNumberOfPhysicalMonitors, physicalMonitorArray))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    
                }
            }
            // Reached only when the write succeeded; it runs after cleanup, and a failed release
            // does not turn the result into false.
            trace.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vCPParameter, vCPParameterValuePointer);
            return true;
        }

        /// <summary>
        /// Gets the length, in characters, of the capabilities string of the physical monitor at
        /// deviceIndex under the named display. The output is zero unless the query succeeds.
        /// </summary>
        internal static bool GetCapabilitiesStringLength(string deviceName, uint deviceIndex, string capabilitiesString, out uint capabilitiesStringLengthInCharacters)
        {
            bool success = false;
            // The output is set before any early return so it is always assigned; it stays 0 on
            // every failure path.
            capabilitiesStringLengthInCharacters = 0;
            Win32API.MonitorFindStruct findStruct = new Win32API.MonitorFindStruct()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new Win32API.MonitorEnumDelegate(MonitorEnumFindProc), ref findStruct);
            if (IntPtr.Zero == findStruct.hMonitor)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return success;
            }

            uint pdwNumberOfPhysicalMonitors = GetPhysicalMonitorCount(findStruct.hMonitor);
            if (deviceIndex >= pdwNumberOfPhysicalMonitors)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, pdwNumberOfPhysicalMonitors);
                return false;
            }

            Win32API.PhysicalMonitor[] physicalMonitorArray = new Win32API.PhysicalMonitor[pdwNumberOfPhysicalMonitors];
            try
            {
                // The && short-circuits, so the length is requested only after the handle array
                // was filled; either call failing leaves success false without logging here.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, 
                    pdwNumberOfPhysicalMonitors, 
                    physicalMonitorArray) 
                    && Win32API.GetCapabilitiesStringLength(physicalMonitorArray[deviceIndex].hPhysicalMonitor, 
                      out capabilitiesStringLengthInCharacters))
                {
                    success = true;
                }
            }
            finally
            {
                // cleanup even if there's an error
                if (!Win32API.DestroyPhysicalMonitors(pdwNumberOfPhysicalMonitors, physicalMonitorArray))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // A failure to release the array in the finally block does not affect this result.
            return success;

        }

        /// <summary>
        /// Reads the capabilities string of the physical monitor at deviceIndex into a buffer of
        /// bufferSize characters, usually the length from GetCapabilitiesStringLength. Returns true
        /// only when the native reply succeeds, and the string output is always assigned.
        /// </summary>
        public static bool GetCapabilitiesReply(string deviceName, uint deviceIndex, uint bufferSize, out string pszASCIICapabilitiesString)
        {
            Win32API.MonitorFindStruct findStruct = new Win32API.MonitorFindStruct()
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new Win32API.MonitorEnumDelegate(MonitorEnumFindProc), ref findStruct);
            if (IntPtr.Zero == findStruct.hMonitor)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                // Early failures set the output to an empty string so the out parameter is
                // assigned before returning.
                pszASCIICapabilitiesString = String.Empty;
                return false;
            }

            uint pdwNumberOfPhysicalMonitors = GetPhysicalMonitorCount(findStruct.hMonitor);
            if (deviceIndex >= pdwNumberOfPhysicalMonitors)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, pdwNumberOfPhysicalMonitors);
                pszASCIICapabilitiesString = String.Empty;
                return false;
            }

            bool success = false;
            Win32API.PhysicalMonitor[] physicalMonitorArray = new Win32API.PhysicalMonitor[pdwNumberOfPhysicalMonitors];
            StringBuilder pszASCIICapabilitiesStringBuilder = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for a bufferSize above int.MaxValue. This
            // happens before the try block, so no cleanup is needed. The capacity gives the native
            // call room for bufferSize characters.
            pszASCIICapabilitiesStringBuilder.EnsureCapacity(Convert.ToInt32(bufferSize));
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor,
                    pdwNumberOfPhysicalMonitors,
                    physicalMonitorArray))
                {
                    // The builder is passed with the same bufferSize, so the reply can be at most
                    // as long as the capacity reserved above.
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalMonitorArray[deviceIndex].hPhysicalMonitor,
                        pszASCIICapabilitiesStringBuilder,
                        bufferSize))
                    {
                        success = true;
                    }
                    else
                    {
                        // This failure is written to the console, not to the trace source, and
                        // leaves success false.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                // cleanup even if there's an error
                if (!Win32API.DestroyPhysicalMonitors(pdwNumberOfPhysicalMonitors, physicalMonitorArray))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Assigned on both success and failure; after a failed reply it holds whatever the
            // builder contains, which may be empty.
            pszASCIICapabilitiesString = pszASCIICapabilitiesStringBuilder.ToString();

            return success;
        }
    }
}
