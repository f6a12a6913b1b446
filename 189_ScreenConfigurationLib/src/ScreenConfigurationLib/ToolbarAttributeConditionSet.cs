/*
 * Wraps Win32 display-configuration queries and DDC/CI monitor-control calls. The four
 * display-config getters each fill a request struct's header with a packet type, the struct's byte
 * size, the adapter LUID and a source or target id. Each passes the struct by reference to the
 * native call and returns it whether or not the call succeeded, logging the error code on failure.
 * The monitor-control methods share one sequence. EnumDisplayMonitors runs OpenIcon to turn a GDI
 * device name into an HMONITOR, InsertBuilder counts its physical monitors, the index is checked
 * against that count, the physical handles are fetched into an array, one VCP or capabilities call
 * is made on the chosen handle, and DestroyPhysicalMonitors releases the array in a finally block.
 * State between steps travels only through local MonitorFindStruct and array values; the logger is
 * the one static field.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    ///     Wrappers around the Win32 display configuration and monitor control calls.
    /// </summary>
    internal static class ToolbarAttributeConditionSet
    {
        /// <summary>
        /// Static trace source shared by every method. Error paths log native error codes through
        /// it, while successful steps log at Verbose or Information.
        /// </summary>
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        /// <summary>
        ///     Retrieves source adapter Id and GDI device name.
        ///     This API is used to get the GDI device name corresponding to a source.
        /// </summary>
        /// <param name="adapterId"></param>
        /// <param name="sourceId">id</param>
        /// <returns>DisplayConfigSourceDeviceName which contains source info</returns>
        internal static Win32API.DisplayConfigSourceDeviceName PublishAssistant(Win32API.LUID adapterId,
            uint sourceId)
        {
            var sourceName = new Win32API.DisplayConfigSourceDeviceName();
            sourceName.header.type = Win32API.DisplayConfigDeviceInfoType.SourceName;
            // header.size must be the marshalled size of the whole struct, not just the header,
            // because the native side uses type and size together to recognise which request
            // packet it was given.
            sourceName.header.size =
                (uint) Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName));
            sourceName.header.adapterId = adapterId;
            // For this packet header.id is the source id; in DeleteStore, AttachDialog and
            // DeployCommand the same field carries the target id.
            sourceName.header.id = sourceId;
            var iSuccess = Win32API.DisplayConfigGetSourceDeviceName(ref sourceName);
            // On failure the struct still goes back to the caller, holding the header set above
            // plus whatever the native call wrote. The return value carries no error flag, so only
            // the log records the code.
            if (Win32API.ERROR_SUCCESS != iSuccess)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}",
                    iSuccess);
                return sourceName;
            }

            logger.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}",
                sourceName.viewGdiDeviceName);
            return sourceName;
        }

        /// <summary>
        ///     Retrieves the target's device name.
        /// </summary>
        internal static Win32API.DisplayConfigTargetDeviceName DeleteStore(Win32API.LUID adapterId, uint targetId)
        {
            var deviceName = new Win32API.DisplayConfigTargetDeviceName();
            deviceName.header.type = Win32API.DisplayConfigDeviceInfoType.TargetName;
            deviceName.header.size =
                (uint) Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = targetId;

            // Same header pattern as PublishAssistant, with the TargetName packet type and the
            // target id in header.id.
            var iSuccess = Win32API.DisplayConfigGetTargetDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != iSuccess)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}",
                    iSuccess);
                return deviceName;
            }

            // The whole struct is the format argument, so the log shows its ToString() result
            // rather than one name field.
            logger.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}",
                deviceName);
            return deviceName;
        }

        /// <summary>
        ///     Retrieves the adapter's device path name
        /// </summary>
        internal static Win32API.DisplayConfigAdapterName AttachDialog(Win32API.LUID adapterId, uint targetId)
        {
            var adapterInfo = new Win32API.DisplayConfigAdapterName();
            adapterInfo.header.type = Win32API.DisplayConfigDeviceInfoType.AdapterName;
            adapterInfo.header.size =
                (uint) Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName));
            adapterInfo.header.adapterId = adapterId;
            adapterInfo.header.id = targetId;

            // Same request pattern with the AdapterName packet type. Success is logged with
            // adapterDevicePath, the field the native call filled.
            var iSuccess = Win32API.DisplayConfigGetAdapterName(ref adapterInfo);
            if (Win32API.ERROR_SUCCESS != iSuccess)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}",
                    iSuccess);
                return adapterInfo;
            }

            logger.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}",
                adapterInfo.adapterDevicePath);
            return adapterInfo;
        }

        /// <summary>
        ///     Get the targets preffered mode
        /// </summary>
        internal static Win32API.DisplayConfigTargetPreferredMode DeployCommand(Win32API.LUID adapterId, uint targetId)
        {
            var preferredMode = new Win32API.DisplayConfigTargetPreferredMode();
            preferredMode.header.type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode;
            preferredMode.header.size =
                (uint) Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode));
            preferredMode.header.adapterId = adapterId;
            preferredMode.header.id = targetId;

            // Same request pattern with the preferred-mode packet type. As in the other getters, a
            // failed call still returns the struct, with only the header guaranteed to be set.
            var iSuccess = Win32API.DisplayConfigGetTargetPreferredMode(ref preferredMode);
            if (Win32API.ERROR_SUCCESS != iSuccess)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}",
                    iSuccess);
                return preferredMode;
            }

            logger.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);
            return preferredMode;
        }

        /// <summary>
        ///     Monitor enumeration callback: stops when the monitor with the device name in data is found
        ///     and stores its handle there.
        /// </summary>
        /// <param name="hMonitor"></param>
        /// <param name="hdc"></param>
        /// <param name="rect"></param>
        /// <param name="data"></param>
        /// <returns>false to stop enumerating</returns>
        internal static Boolean OpenIcon(IntPtr hMonitor, IntPtr hdc, ref Win32API.RECT rect,
            ref Win32API.MonitorFindStruct data)
        {
            var lpmi = new Win32API.MonitorInfoEx();
            // size must be set to the marshalled size of MonitorInfoEx before GetMonitorInfo, so
            // the call knows it may fill the extended fields, including szDevice.
            lpmi.size = (uint) Marshal.SizeOf(lpmi);
            // A null or empty name can never match, so returning true at once lets enumeration
            // visit every monitor without querying any and leaves data.hMonitor at IntPtr.Zero.
            if (string.IsNullOrEmpty(data.deviceName))
                return true;
            if (Win32API.GetMonitorInfo(hMonitor, ref lpmi))
            {
                // string.Equals is an ordinal, case-sensitive comparison, so deviceName must match
                // szDevice exactly.
                if (data.deviceName.Equals(lpmi.szDevice))
                {
                    data.hMonitor = hMonitor;
                    logger.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}",
                        data.deviceName);

                    // Returning false tells EnumDisplayMonitors to stop, so the first matching
                    // monitor wins and its handle stays in data.hMonitor for the caller.
                    return false;
                }
            }

            else
            {
                // A GetMonitorInfo failure on one monitor is only logged; the return below moves
                // enumeration on to the next monitor.
                logger.TraceEvent(TraceEventType.Error, 0,
                    "MonitorEnumFindProc failed to find screen {0}: code {1}",
                    data.deviceName, Marshal.GetLastWin32Error());
            }

            return true;
        }

        /// <summary>
        ///     Get a particular param given the current setting.
        /// </summary>
        /// <param name="deviceName">name of monitor</param>
        /// <param name="deviceIndex">physical instance of monior 0..(currently only one instance allowed)</param>
        /// <param name="paramKey">key of param you want to know about</param>
        /// <param name="paramCurrent">current value of the parameter</param>
        /// <param name="paramMax">max value of the parameter</param>
        /// <returns></returns>
        internal static Boolean GenerateToolbar(string deviceName, uint deviceIndex, int paramKey, out uint paramCurrent,
            out uint paramMax)
        {
            // Both out parameters are zeroed up front so every early return leaves them defined.
            paramCurrent = 0;
            paramMax = 0u;
            var success = false;
            // Get the display
            var data = new Win32API.MonitorFindStruct {deviceName = deviceName, hMonitor = IntPtr.Zero};

            // find which monitor has this device name
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, OpenIcon, ref data);
            // A zero handle means OpenIcon found no monitor with this name, and the method goes
            // straight to returning false.
            if (data.hMonitor != IntPtr.Zero)
            {
                // Get the number of physical monitors
                var sizePhysicalMonitors = InsertBuilder(data.hMonitor);

                // Valid indexes run from 0 to count minus 1. With one physical monitor,
                // deviceIndex 0 passes and 1 is rejected because 1 >= 1.
                if (deviceIndex >= sizePhysicalMonitors)
                {
                    logger.TraceEvent(TraceEventType.Error, 0,
                        "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex,
                        sizePhysicalMonitors);
                    return false;
                }

                // The array is sized to the count so the native call can fill one handle per
                // physical monitor. The same array and count are later handed to
                // DestroyPhysicalMonitors.
                var physicalMonitorArray = new Win32API.PhysicalMonitor[sizePhysicalMonitors];
                // The finally releases the physical monitor handles on every path out of the try,
                // including a failed VCP read.
                try
                {
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(data.hMonitor, sizePhysicalMonitors,
                        physicalMonitorArray))
                    {
                        var physicalMonitor = physicalMonitorArray[deviceIndex];

                        // Only the low byte of paramKey is kept. In the default unchecked context,
                        // 272 (0x110) becomes 16 (0x10).
                        var vcpCode = (byte) paramKey;
                        var tmp = Win32API.GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, vcpCode,
                            out var vcpCodeResult, out var currentValue,
                            out var maxValue);
                        // Results are copied to the out parameters only when the read succeeds;
                        // otherwise they keep the zeros set at the top.
                        if (tmp)
                        {
                            paramCurrent = currentValue;
                            paramMax = maxValue;
                            success = true;
                        }
                        else
                        {
                            logger.TraceEvent(TraceEventType.Error, 0,
                                "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}",
                                Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // DestroyPhysicalMonitors runs even when GetPhysicalMonitorsFromHMONITOR
                    // returned false. Its own failure is only logged and does not change the
                    // method's result.
                    if (!Win32API.DestroyPhysicalMonitors(sizePhysicalMonitors, physicalMonitorArray))
                    {
                        logger.TraceEvent(TraceEventType.Error, 0,
                            "DestroyPhysicalMonitors failed : error code: {0}",
                            Marshal.GetLastWin32Error());
                    }
                }
            }

            return success;
        }

        /// <summary>
        ///     get the number of physical monitors
        /// </summary>
        /// <returns></returns>
        private static uint InsertBuilder(IntPtr hMonitor)
        {
            // The count comes from the out parameter. The method returns it on the failure path
            // too, so callers' deviceIndex check and array size use whatever value that parameter
            // holds after the call.
            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out var sizePhysicalMonitors))
            {
                logger.TraceEvent(TraceEventType.Information, 0,
                    "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.",
                    sizePhysicalMonitors, hMonitor);
            }
            else
            {
                var lastError = Marshal.GetLastWin32Error();
                logger.TraceEvent(TraceEventType.Error, 0,
                    "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}",
                    hMonitor, lastError);
            }

            return sizePhysicalMonitors;
        }

        /// <summary>
        ///     Set a particular param.
        /// </summary>
        /// <param name="deviceName">name of monitor</param>
        /// <param name="deviceIndex">physical instance of monior 0..(currently only one instance allowed)</param>
        /// <param name="paramKey">key of param you want to set</param>
        /// <param name="paramValue">value to set the parameter to</param>
        /// <returns></returns>
        internal static Boolean GenerateProject(string deviceName, uint deviceIndex, int paramKey, uint paramValue)
        {
            // Get the display
            var data = new Win32API.MonitorFindStruct {deviceName = deviceName, hMonitor = IntPtr.Zero};

            // find which monitor has this device name
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, OpenIcon, ref data);
            // Unlike GenerateToolbar, a missing monitor is logged here before returning false.
            if (data.hMonitor == IntPtr.Zero)
            {
                logger.TraceEvent(TraceEventType.Error, 0,
                    "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            // Get the number of physical monitors
            var sizePhysicalMonitors = InsertBuilder(data.hMonitor);
            logger.TraceEvent(TraceEventType.Verbose, 0,
                "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", sizePhysicalMonitors,
                deviceName, deviceIndex);

            // Same range rule as GenerateToolbar: deviceIndex must be below the count
            // InsertBuilder returned.
            if (deviceIndex >= sizePhysicalMonitors)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}",
                    deviceIndex, sizePhysicalMonitors);
                return false;
            }

            var physicalMonitorArray = new Win32API.PhysicalMonitor[sizePhysicalMonitors];
            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(data.hMonitor, sizePhysicalMonitors,
                    physicalMonitorArray))
                {
                    // The last error is read right away so that a later native call, such as the
                    // one in the finally, cannot overwrite it before it is logged.
                    var lastError = Marshal.GetLastWin32Error();
                    logger.TraceEvent(TraceEventType.Error, 0,
                        "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}",
                        deviceName, lastError);
                    // The finally still runs before this return.
                    return false;
                }

                // Same byte truncation as GenerateToolbar, so paramKey 272 targets code 16.
                var vcpCode = (byte) paramKey;
                // The method does not read the value back, so a true result reflects only
                // SetVCPFeature's own return value.
                if (!Win32API.SetVCPFeature(physicalMonitorArray[deviceIndex].hPhysicalMonitor, vcpCode, paramValue))
                {
                    logger.TraceEvent(TraceEventType.Error, 0,
                        "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }

                logger.TraceEvent(TraceEventType.Verbose, 0,
                    "SetVCPParameter success for device {0} index {1}", deviceName,
                    deviceIndex);
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(sizePhysicalMonitors, physicalMonitorArray))
                {
                    logger.TraceEvent(TraceEventType.Error, 0,
                        "DestroyPhysicalMonitors failed : error code: {0}",
                        Marshal.GetLastWin32Error());
                }
            }

            // Reached only when the try finished without returning, so this entry follows a
            // successful set and the cleanup.
            logger.TraceEvent(TraceEventType.Information, 0,
                "SetVCPParameter success: set param {0} to {1}", paramKey, paramValue);
            return true;
        }

        /// <summary>
        ///     GetCapabilitiesStringLength reports the length in bytes of the capability string reported by the monitor
        /// </summary>
        /// <param name="deviceName">screen name</param>
        /// <param name="deviceIndex">discrete instance of same device name</param>
        /// <param name="stringLength">length of the capabilities string</param>
        /// <returns></returns>
        internal static Boolean ResolveSymbol(string deviceName, uint deviceIndex, string symbol, out uint stringLength)
        {
            // success stays false unless both native calls succeed, and stringLength is zeroed so
            // the early returns leave it defined.
            var success = false;
            stringLength = 0;

            // Get the display
            var data = new Win32API.MonitorFindStruct {deviceName = deviceName, hMonitor = IntPtr.Zero};

            // find which monitor has this device name
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, OpenIcon, ref data);
            if (data.hMonitor == IntPtr.Zero)
            {
                logger.TraceEvent(TraceEventType.Error, 0,
                    "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            // Get the number of physical monitors
            var sizePhysicalMonitors = InsertBuilder(data.hMonitor);
            // Same range rule as the other monitor methods: deviceIndex must be below the physical
            // monitor count.
            if (deviceIndex >= sizePhysicalMonitors)
            {
                logger.TraceEvent(TraceEventType.Error, 0,
                    "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex,
                    sizePhysicalMonitors);
                return false;
            }

            var physicalMonitorArray = new Win32API.PhysicalMonitor[sizePhysicalMonitors];
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(data.hMonitor, sizePhysicalMonitors,
                    physicalMonitorArray))
                {
                    // The native call writes straight into stringLength. If
                    // GetPhysicalMonitorsFromHMONITOR fails, this call is skipped and stringLength
                    // keeps its initial 0.
                    if (Win32API.GetCapabilitiesStringLength(physicalMonitorArray[deviceIndex].hPhysicalMonitor,
                        out stringLength)) success = true;
                }
            }
            finally
            {
                // Cleanup matches the other monitor methods; a failed release is logged but does
                // not affect success.
                if (!Win32API.DestroyPhysicalMonitors(sizePhysicalMonitors, physicalMonitorArray))
                {
                    logger.TraceEvent(TraceEventType.Error, 0,
                        "DestroyPhysicalMonitors failed : error code: {0}",
                        Marshal.GetLastWin32Error());
                }
            }

            return success;
        }

        /// <summary>
        ///     Reads the capabilities string of the monitor.
        /// </summary>
        /// <param name="deviceName">string has monitor device name in it</param>
        /// <param name="deviceIndex">discrete instance of same device name</param>
        /// <param name="stringLength">length of the capabilities string</param>
        /// <param name="output">the capabilities string returned</param>
        /// <returns>success or not</returns>
        public static Boolean FormatVector(string deviceName, uint deviceIndex, uint stringLength, out string output)
        {
            // Get the display
            var data = new Win32API.MonitorFindStruct {deviceName = deviceName, hMonitor = IntPtr.Zero};

            // find which monitor has this device name
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, OpenIcon, ref data);
            if (data.hMonitor == IntPtr.Zero)
            {
                logger.TraceEvent(TraceEventType.Error, 0,
                    "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                // output must be assigned before every return, so each early exit sets it to
                // string.Empty.
                output = string.Empty;
                return false;
            }

            // Get the number of physical monitors
            var sizePhysicalMonitors = InsertBuilder(data.hMonitor);
            if (deviceIndex >= sizePhysicalMonitors)
            {
                logger.TraceEvent(TraceEventType.Error, 0,
                    "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex,
                    sizePhysicalMonitors);
                output = string.Empty;
                return false;
            }

            // The length this method takes matches the kind ResolveSymbol reports for the same
            // deviceName and deviceIndex, and is used both as builder capacity and as the native
            // buffer length.
            var success = false;
            var physicalMonitorArray = new Win32API.PhysicalMonitor[sizePhysicalMonitors];
            var myReply = new StringBuilder();
            // Convert.ToInt32 throws OverflowException when stringLength exceeds int.MaxValue.
            // That happens before any physical monitor handle is acquired, so nothing needs
            // releasing.
            myReply.EnsureCapacity(Convert.ToInt32(stringLength));
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(data.hMonitor, sizePhysicalMonitors,
                    physicalMonitorArray))
                {
                    // The builder is the buffer the native call writes the capabilities string
                    // into, with stringLength as its stated size.
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalMonitorArray[deviceIndex].hPhysicalMonitor, myReply, stringLength))
                    {
                        success = true;
                    }
                    else
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}",
                            Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // Cleanup matches the other monitor methods and runs whether or not the
                // capabilities call succeeded.
                if (!Win32API.DestroyPhysicalMonitors(sizePhysicalMonitors, physicalMonitorArray))
                {
                    logger.TraceEvent(TraceEventType.Error, 0,
                        "DestroyPhysicalMonitors failed : error code: {0}",
                        Marshal.GetLastWin32Error());
                }
            }
            // On every path that reaches this line, output comes from the builder after cleanup.
            // On failure it holds whatever the builder contains, possibly an empty string.
            output = myReply.ToString();
            return success;
        }
    }
}
