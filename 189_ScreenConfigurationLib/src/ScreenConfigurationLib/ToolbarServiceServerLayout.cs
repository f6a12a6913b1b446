namespace PRIRORA.ScreenConfigurationLib
{
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.Severity;
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Static low levl methods to get various IDDC information.
    /// These methods return the Win32 structures used by the DisplayConfig APIs
    /// </summary>
    internal static class ToolbarServiceServerLayout
    {
        private static readonly SeverityTraceSource ts = new SeverityTraceSource("ScreenConfigWin32Calls", true);

        /// <summary>
        /// Gets the source device name, aka register name of the scanout source device, eg "\\\\.\\DISPLAY1"
        /// Note, this requires two calls to get both the type and the name which means in this case source
        /// and target.
        /// </summary>
        /// <param name="adapterID"></param>
        /// <param name="id"></param>
        /// <returns>The type has the type provided, the name can be set or default</returns>
        internal static Win32API.DisplayConfigSourceDeviceName GetSourceName(Win32API.LUID adapterID, uint id)
        {
            Win32API.DisplayConfigSourceDeviceName sourceDeviceName = new Win32API.DisplayConfigSourceDeviceName();
            sourceDeviceName.header.type = Win32API.DisplayConfigDeviceInfoType.SourceName;
            // The header size must equal the managed struct's marshalled size or the DisplayConfig
            // call rejects the request.
            sourceDeviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName));
            sourceDeviceName.header.adapterId = adapterID;
            sourceDeviceName.header.id = id;
            int error = Win32API.DisplayConfigGetSourceDeviceName(ref sourceDeviceName);
            // On failure the struct is still returned with its header filled in and the name
            // fields left at their defaults, so callers cannot tell failure from an empty name by
            // the return value alone.
            if (Win32API.ERROR_SUCCESS != error)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                return sourceDeviceName;
            }

            ts.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", sourceDeviceName.viewGdiDeviceName);
            return sourceDeviceName;
        }

        /// <summary>
        /// Gets the name of the target device, the monitor that will be the physical endpoint of the oputput
        /// </summary>
        /// <param name="adapterID"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        internal static Win32API.DisplayConfigTargetDeviceName GetTargetName(Win32API.LUID adapterID, uint id)
        {
            Win32API.DisplayConfigTargetDeviceName targetDeviceName = new Win32API.DisplayConfigTargetDeviceName();
            targetDeviceName.header.type = Win32API.DisplayConfigDeviceInfoType.TargetName;
            targetDeviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
            targetDeviceName.header.adapterId = adapterID;
            targetDeviceName.header.id = id;
            int error = Win32API.DisplayConfigGetTargetDeviceName(ref targetDeviceName);
            if (Win32API.ERROR_SUCCESS != error)
            {
                // This message names GetSourceDeviceName even though the failing call is the
                // target name lookup.
                ts.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                return targetDeviceName;
            }

            ts.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", targetDeviceName);
            return targetDeviceName;
        }

        /// <summary>
        /// Gets the adapter friendly name.
        /// </summary>
        /// <param name="adapterID"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        internal static Win32API.DisplayConfigAdapterName GetAdapterName(Win32API.LUID adapterID, uint id)
        {
            Win32API.DisplayConfigAdapterName adapterName = new Win32API.DisplayConfigAdapterName();
            adapterName.header.type = Win32API.DisplayConfigDeviceInfoType.AdapterName;
            adapterName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName));
            adapterName.header.adapterId = adapterID;
            adapterName.header.id = id;
            int error = Win32API.DisplayConfigGetAdapterName(ref adapterName);
            if (Win32API.ERROR_SUCCESS != error)
            {
                // This message names GetSourceDeviceName even though the failing call is the
                // adapter name lookup.
                ts.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                return adapterName;
            }

            ts.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapterName.adapterDevicePath);
            return adapterName;
        }

        /// <summary>
        /// Gets the target preferred mode, which is the resolution of the monitor the provided
        /// monitor data feeds.
        /// </summary>
        /// <param name="adapterID"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        internal static Win32API.DisplayConfigTargetPreferredMode GetPreferredTargetMode(Win32API.LUID adapterID, uint id)
        {
            Win32API.DisplayConfigTargetPreferredMode  deviceMode = new Win32API.DisplayConfigTargetPreferredMode();
            // The enum member name is spelled TargetPrefferedMode and is used as it stands.
            deviceMode.header.type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode;
            deviceMode.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode));
            deviceMode.header.adapterId = adapterID;
            deviceMode.header.id = id;
            int error = Win32API.DisplayConfigGetTargetPreferredMode(ref deviceMode);
            if (Win32API.ERROR_SUCCESS != error)
            {
                // This message names GetSourceDeviceName even though the failing call is the
                // preferred mode lookup.
                ts.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                return deviceMode;
            }

            ts.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", deviceMode);
            return deviceMode;
        }

        /// <summary>
        /// Static callback used for EnumDisplayMonitors that gets a handle to the monitor associated with the device name. This 
        /// function is called multiple time until the correct monitor is found.
        /// </summary>
        /// <param name="hMonitor"></param>
        /// <param name="hdcMonitor"></param>
        /// <param name="rect"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdcMonitor, ref Win32API.RECT rect, ref Win32API.MonitorFindStruct data)
        {
            Win32API.MonitorInfoEx info = new Win32API.MonitorInfoEx();
            // The size must be set before GetMonitorInfo so the call fills the extended structure,
            // including szDevice used for the match.
            info.size = (uint)Marshal.SizeOf<Win32API.MonitorInfoEx>(info);
            // An empty or null name can never match, so the callback just keeps enumeration going
            // and hMonitor stays IntPtr.Zero, which callers read as "not found".
            if(string.IsNullOrEmpty(data.deviceName))
            {
                return true;            // keep checking, no device provided
            }

            if (Win32API.GetMonitorInfo(hMonitor, ref info))
            {
                if (data.deviceName.Equals(info.szDevice))
                {
                    data.hMonitor = hMonitor;
                    ts.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", data.deviceName);
                    // Returning false stops EnumDisplayMonitors at the first match, so only the
                    // first monitor whose szDevice equals the name is recorded.
                    return false;
                }
            } else
            {
                ts.TraceEvent(TraceEventType.Warning, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", data.deviceName, Marshal.GetLastWin32Error());
            }

            // A failed GetMonitorInfo is only logged; true lets the remaining monitors still be
            // checked.
            return true;
        }

        /// <summary>
        /// Gets a Virtual control panel for the provided monitor. The result is the the current control (code = dataType)
        /// and the current and maximum values. For VCP settings make sure to validate these are for the right parameter
        /// using the VCP reply table.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="dataType"></param>
        /// <param name="currentValue"></param>
        /// <param name="maxValue"></param>
        internal static bool GetVCP(string deviceName, int dataType, out uint currentValue, out uint maxValue)
        {
            // Outputs are zeroed first so every false return leaves currentValue and maxValue at
            // 0.
            currentValue = 0;
            maxValue = 0;
            bool foundDDC = false;
            // hMonitor starts at IntPtr.Zero so that a search with no match can be told apart
            // after enumeration.
            Win32API.MonitorFindStruct findStruct = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            // call enum monitors and find the right hMonitor
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStruct);
            // IntPtr.Zero means no monitor matched deviceName, so the method returns false with
            // both outputs left at 0.
            if (findStruct.hMonitor != IntPtr.Zero)
            {
                // find the physical handle
                Win32API.PhysicalMonitor[] physicalMonitor = new Win32API.PhysicalMonitor[1];
                // Only one physical monitor is requested per HMONITOR; if the HMONITOR spans
                // several, only the first is read.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, 1, physicalMonitor))
                {
                    Win32API.PhysicalMonitor physMonitor = physicalMonitor[0];
                    // The VCP code is one byte, so only the low 8 bits of dataType are sent; for
                    // example 0x110 is sent as 0x10.
                    byte vcpCode = (byte)dataType;

                    // call VCPGet
                    if (Win32API.GetVCPFeatureAndVCPFeatureReply(physMonitor.hPhysicalMonitor, vcpCode, out var vcpType, out var current, out var max))
                    {
                        // vcpType from the reply is discarded; only the current and maximum values
                        // are passed back.
                        currentValue = current;
                        maxValue = max;
                        foundDDC = true;
                    }
                    else
                    {
                        ts.TraceEvent(TraceEventType.Warning, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                    }

                    // The physical handle is released on both success and failure of the VCP read,
                    // but only when GetPhysicalMonitorsFromHMONITOR succeeded, since nothing was
                    // opened otherwise.
                    Win32API.DestroyPhysicalMonitors(1, physicalMonitor);
                }
            }

            return foundDDC;
        }

        /// <summary>
        /// Sets a VCP feature on the first monitor whose device name matches, returning true only
        /// if SetVCPFeature succeeds. As with GetVCP, dataType is cut to one byte and a missing
        /// monitor simply yields false. A failed write is not logged.
        /// </summary>
        internal static bool SetVCP(string deviceName, int dataType, uint value)
        {
            var updated = false;
            Win32API.MonitorFindStruct findStruct = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStruct);
            if (findStruct.hMonitor != IntPtr.Zero)
            {
                Win32API.PhysicalMonitor[] physicalMonitor = new Win32API.PhysicalMonitor[1];
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, 1, physicalMonitor))
                {
                    Win32API.PhysicalMonitor physMonitor = physicalMonitor[0];
                    if(Win32API.SetVCPFeature(physMonitor.hPhysicalMonitor, (byte)dataType, value))
                    {
                        updated = true;
                    }

                    // Released whether or not the write succeeded, so no physical monitor handle
                    // is kept past this call.
                    Win32API.DestroyPhysicalMonitors(1, physicalMonitor);
                }
            }

            return updated;
        }


    }
}
