/*
 * Reads display-configuration names and preferred modes, and reads or writes monitor control (VCP)
 * settings over native Windows calls. The first four methods fill a request header with a type,
 * the struct's marshalled size, the adapter LUID and an id, and then pass the struct by reference
 * to a native call. The other methods find a monitor by its GDI device name: EnumDisplayMonitors
 * calls AddSelection for each monitor, and AddSelection stores the matching handle in a shared
 * MonitorFindStruct. RemoveDrive then counts that monitor's physical monitors, an array of them is
 * filled and indexed by deviceIndex, and a finally block releases the array again. ShowActivator
 * gives the capabilities length that ResolvePartition takes to size its buffer, so the two are
 * called in that order.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using PRIRORA.ScreenConfigurationLib;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// This class wraps all Win32Calls with functions
    /// </summary>
    internal static class CommandTypeGroupAttribute
    {
        /// <summary>The trace TRACER</summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource _Tracer = new PRIRORA.Severity.SeverityTraceSource("Win32Calls", SourceLevels.Warning);
        
        /// <summary>
        /// Returns the source device-name struct whether or not the native call succeeds, so a
        /// caller cannot tell failure from the return value; only the error trace records the
        /// result code.
        /// </summary>
        internal static Win32API.DisplayConfigSourceDeviceName ClearServer(Win32API.LUID adapterId, uint id)
        {
            var deviceName = new Win32API.DisplayConfigSourceDeviceName();
            deviceName.header.type = Win32API.DisplayConfigDeviceInfoType.SourceName;
            // The size must be that of the whole struct, not just the header, because the native
            // call checks header.size against the request type.
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName));
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = id;

            var result = Win32API.DisplayConfigGetSourceDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != result)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return deviceName;
            }
            _Tracer.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", deviceName.viewGdiDeviceName);
            return deviceName;
        }

        /// <summary>
        /// Same request pattern as ClearServer, for the name of a target (output) device; on
        /// failure the struct is still returned and only the error trace shows the code.
        /// </summary>
        internal static Win32API.DisplayConfigTargetDeviceName AttachConnection(Win32API.LUID adapterId, uint id)
        {
            var deviceName = new Win32API.DisplayConfigTargetDeviceName();
            deviceName.header.type = Win32API.DisplayConfigDeviceInfoType.TargetName;
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = id;

            var result = Win32API.DisplayConfigGetTargetDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != result)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return deviceName;
            }
            _Tracer.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", deviceName);
            return deviceName;
        }

        /// <summary>
        /// Same request pattern, for the adapter's device path; on failure the struct comes back as
        /// it stands after the call.
        /// </summary>
        internal static Win32API.DisplayConfigAdapterName DeployControl(Win32API.LUID adapterId, uint id)
        {
            var deviceName = new Win32API.DisplayConfigAdapterName();
            deviceName.header.type = Win32API.DisplayConfigDeviceInfoType.AdapterName;
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName));
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = id;

            var result = Win32API.DisplayConfigGetAdapterName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != result)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return deviceName;
            }
            _Tracer.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", deviceName.adapterDevicePath);
            return deviceName;
        }

        /// <summary>
        /// Same request pattern, for the target's preferred mode; the returned struct carries no
        /// success flag.
        /// </summary>
        internal static Win32API.DisplayConfigTargetPreferredMode PublishGroup(Win32API.LUID adapterId, uint id)
        {
            var preferredMode = new Win32API.DisplayConfigTargetPreferredMode();
            preferredMode.header.type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode;
            preferredMode.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode));
            preferredMode.header.adapterId = adapterId;
            preferredMode.header.id = id;

            var result = Win32API.DisplayConfigGetTargetPreferredMode(ref preferredMode);
            if (Win32API.ERROR_SUCCESS != result)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return preferredMode;
            }
            _Tracer.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);
            return preferredMode;
        }

        /// <summary>
        /// Callback for EnumDisplayMonitors: returning true asks for the next monitor, and
        /// returning false stops the enumeration. findStruct is passed by ref, so a handle written
        /// here is seen by the method that started the enumeration.
        /// </summary>
        internal static bool AddSelection(IntPtr hMonitor, IntPtr hdc, ref Win32API.RECT lprcMonitor, ref Win32API.MonitorFindStruct findStruct)
        {
            var monitor = new Win32API.MonitorInfoEx();
            // The size field must be set before GetMonitorInfo so that the call fills the extended
            // struct that includes szDevice.
            monitor.size = (uint)Marshal.SizeOf(monitor);

            // With a null or empty name no monitor can match, so every callback continues and
            // hMonitor stays IntPtr.Zero.
            if (string.IsNullOrEmpty(findStruct.deviceName))
                return true;

            if (Win32API.GetMonitorInfo(hMonitor, ref monitor))
            {
                // string.Equals(string) is an ordinal, case-sensitive comparison, so the name must
                // match szDevice exactly.
                if (findStruct.deviceName.Equals(monitor.szDevice))
                {
                    findStruct.hMonitor = hMonitor;
                    _Tracer.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findStruct.deviceName);
                    // Stops at the first match, so a later monitor with the same name cannot
                    // overwrite the handle.
                    return false;
                }
            }
            else
            {
                // A GetMonitorInfo failure is only logged and the enumeration goes on to the next
                // monitor.
                _Tracer.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findStruct.deviceName, Marshal.GetLastWin32Error());
            }
            return true;
        }

        /// <summary>
        /// Reads one VCP feature from the physical monitor at deviceIndex under the named display.
        /// Both out values stay 0 and the result stays false unless every step succeeds.
        /// </summary>
        internal static bool ShowTreeNode(string deviceName, uint deviceIndex, int parameterCode, out uint currentValue, out uint maximumValue)
        {
            currentValue = 0;
            maximumValue = 0;
            var result = false;
            var findStruct = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, AddSelection, ref findStruct);
            // If no monitor matched, the method returns false and writes no trace.
            if (findStruct.hMonitor != IntPtr.Zero)
            {
                var monitorCount = RemoveDrive(findStruct.hMonitor);
                // deviceIndex is zero-based, so a count of 1 allows only index 0 and a count of 0
                // rejects every index; the check comes before any array is allocated.
                if (deviceIndex >= monitorCount)
                {
                    _Tracer.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, monitorCount);
                    return false;
                }
                var physicalMonitorArray = new Win32API.PhysicalMonitor[monitorCount];
                try
                {
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, monitorCount, physicalMonitorArray))
                    {
                        var monitor = physicalMonitorArray[deviceIndex];
                        Win32API.VirtualControlPanelType myType;
                        uint temp;
                        uint max;
                        // The cast keeps only the low byte: a parameterCode of 0x110 becomes VCP
                        // code 0x10.
                        var vcpCode = (byte)parameterCode;
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(monitor.hPhysicalMonitor, vcpCode, out myType, out temp, out max))
                        {
                            currentValue = temp;
                            maximumValue = max;
                            result = true;
                        }
                        else
                        {
                            _Tracer.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // Runs even when GetPhysicalMonitorsFromHMONITOR returned false, so the
                    // release call then gets the array in whatever state the failed fill left it.
                    if (!Win32API.DestroyPhysicalMonitors(monitorCount, physicalMonitorArray))
                    {
                        _Tracer.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the number of physical monitors behind a monitor handle. On failure it logs the
        /// last Win32 error and returns whatever the native call left in the out value.
        /// </summary>
        private static uint RemoveDrive(IntPtr hMonitor)
        {
            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out var monitorCount))
            {
                _Tracer.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", monitorCount, hMonitor);
            }
            else
            {
                var lastWin32Error = Marshal.GetLastWin32Error();
                _Tracer.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, lastWin32Error);
            }
            return monitorCount;
        }

        /// <summary>
        /// Writes a VCP feature value to the physical monitor at deviceIndex. Unlike ShowTreeNode,
        /// it traces every failure before it returns false.
        /// </summary>
        internal static bool AllocateXmlFile(string deviceName, uint deviceIndex, int parameterCode, uint value)
        {
            var findStruct = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, AddSelection, ref findStruct);

            // A zero handle means AddSelection found no monitor with this device name.
            if (findStruct.hMonitor == IntPtr.Zero)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            var monitorCount = RemoveDrive(findStruct.hMonitor);
            _Tracer.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", monitorCount, deviceName, deviceIndex);

            if (deviceIndex >= monitorCount)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, monitorCount);
                return false;
            }
            // The array length must equal the count given to both GetPhysicalMonitorsFromHMONITOR
            // and DestroyPhysicalMonitors.
            var physicalMonitorArray = new Win32API.PhysicalMonitor[monitorCount];
            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, monitorCount, physicalMonitorArray))
                {
                    var lastWin32Error = Marshal.GetLastWin32Error();
                    _Tracer.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, lastWin32Error);
                    return false;
                }
                // As in ShowTreeNode, only the low byte of parameterCode is sent.
                if (!Win32API.SetVCPFeature(physicalMonitorArray[deviceIndex].hPhysicalMonitor, (byte)parameterCode, value))
                {
                    _Tracer.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                _Tracer.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                // The early returns inside try still pass through here, so the handles are
                // released on every path that allocated them.
                if (!Win32API.DestroyPhysicalMonitors(monitorCount, physicalMonitorArray))
                {
                    _Tracer.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // Reached only when no early return was taken, which means SetVCPFeature succeeded.
            _Tracer.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", parameterCode, value);
            return true;
        }
        /// <summary>
        /// Gets the capabilities-string length for the chosen physical monitor and stores it in
        /// capabilitiesLength. ResolvePartition needs this value to size its buffer.
        /// capabilitiesLength stays 0 and the method returns false if any step fails.
        /// </summary>
        internal static bool ShowActivator(String deviceName, uint deviceIndex, string reserved, out uint capabilitiesLength)
        {
            var result = false;
            capabilitiesLength = 0;
            var findStruct = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new Win32API.MonitorEnumDelegate(AddSelection), ref findStruct);

            if (findStruct.hMonitor == IntPtr.Zero)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            // Same lookup and index check as the other VCP methods, done before any handles are
            // acquired.
            var monitorCount = RemoveDrive(findStruct.hMonitor);
            if (deviceIndex >= monitorCount)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, monitorCount);
                return false;
            }

            var monitors = new Win32API.PhysicalMonitor[monitorCount];
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, monitorCount, monitors))
                {
                    // The result becomes true only when both the handle fetch and the length query
                    // succeed; neither failure is traced here.
                    if (Win32API.GetCapabilitiesStringLength(monitors[deviceIndex].hPhysicalMonitor, out capabilitiesLength))
                    {
                        result = true;
                    }
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(monitorCount, monitors))
                {
                    _Tracer.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return result;
        }
        /// <summary>
        /// Reads the capabilities text of the chosen physical monitor into capabilitiesText.
        /// capabilitiesLength is expected to be the value from ShowActivator. On the two early
        /// failures the text is String.Empty; later on it is whatever the builder holds, which may
        /// be empty.
        /// </summary>
        public static Boolean ResolvePartition(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilitiesText)
        {
            var findStruct = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new Win32API.MonitorEnumDelegate(AddSelection), ref findStruct);

            if (findStruct.hMonitor == IntPtr.Zero)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                capabilitiesText = String.Empty;
                return false;
            }

            var monitorCount = RemoveDrive(findStruct.hMonitor);
            if (deviceIndex >= monitorCount)
            {
                _Tracer.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, monitorCount);
                capabilitiesText = String.Empty;
                return false;
            }

            var result = false;
            var monitors = new Win32API.PhysicalMonitor[monitorCount];
            var capabilities = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for a length above int.MaxValue. The
            // reserved capacity is the buffer that the native call writes the text into through
            // the StringBuilder.
            capabilities.EnsureCapacity(Convert.ToInt32(capabilitiesLength));
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, monitorCount, monitors))
                {
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(monitors[deviceIndex].hPhysicalMonitor, capabilities, capabilitiesLength))
                    {
                        result = true;
                    }
                    else
                    {
                        // This failure goes to the console rather than to _Tracer, so it does not
                        // show up in the trace output.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(monitorCount, monitors))
                {
                    _Tracer.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // Assigned after the finally block, so capabilitiesText is set whether or not the
            // capabilities call succeeded.
            capabilitiesText = capabilities.ToString();
            return result;
        }
    }
}
