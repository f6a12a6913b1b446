using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// General class for querying the display adapter and attached monitors.
    /// </summary>
    internal static class WindowSerializerSymbolSite
    {
        private static readonly SeverityTraceSource TraceLog = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        #region Public Methods

        #region DisplayConfigGet

        /// <summary>
        /// Returns the file name of the monitor device f or a given path
        /// </summary>
        /// <param name="adapterId">The lUID</param>
        /// <param name="sourceInfoId">The sourceInfoId</param>
        /// <returns>The file name of the device monitor</returns>
        internal static Win32API.DisplayConfigSourceDeviceName SaveStream(Win32API.LUID adapterId, uint sourceInfoId)
        {
            // The header tells DisplayConfigGetDeviceInfo which request this is and how large the
            // buffer is; a wrong type or size makes the call fail.
            var source = new Win32API.DisplayConfigSourceDeviceName
            {
                header =
                {
                    type = Win32API.DisplayConfigDeviceInfoType.SourceName,
                    size = (uint) Marshal.SizeOf(typeof (Win32API.DisplayConfigSourceDeviceName)),
                    adapterId = adapterId,
                    id = sourceInfoId
                }
            };
            int error = Win32API.DisplayConfigGetSourceDeviceName(ref source);

            // On failure the structure is still returned with its header set and its name fields
            // unfilled, so callers cannot tell success from failure by the return value alone;
            // only the error trace records it.
            if(Win32API.ERROR_SUCCESS != error)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                return source;
            }

            TraceLog.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", source.viewGdiDeviceName);
            return source;
        }

        /// <summary>
        /// Returns the monitor ( LCD or TV ) specific information for a source/target
        /// </summary>
        /// <param name="adapterId">The lUID</param>
        /// <param name="targetInfoId">The targetInfoId</param>
        /// <returns>Structure having target info</returns>
        internal static Win32API.DisplayConfigTargetDeviceName ChangeMemory(Win32API.LUID adapterId, uint targetInfoId)
        {
            var target = new Win32API.DisplayConfigTargetDeviceName
            {
                header =
                {
                    type = Win32API.DisplayConfigDeviceInfoType.TargetName,
                    size = (uint) Marshal.SizeOf(typeof (Win32API.DisplayConfigTargetDeviceName)),
                    adapterId = adapterId,
                    id = targetInfoId
                }
            };
            int error = Win32API.DisplayConfigGetTargetDeviceName(ref target);

            if(Win32API.ERROR_SUCCESS != error)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", error);
                return target;
            }

            TraceLog.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", target);
            return target;
        }

        /// <summary>
        /// Returns the display adapter's device path
        /// </summary>
        /// <param name="adapterId">The lUID</param>
        /// <param name="targetInfoId">The targetInfoId</param>
        /// <returns>Structure having the adapter device path</returns>
        internal static Win32API.DisplayConfigAdapterName RebuildPath(Win32API.LUID adapterId, uint targetInfoId)
        {
            // The id is passed in the header as the request's id, just as for the source and
            // target queries.
            var name = new Win32API.DisplayConfigAdapterName
            {
                header =
                {
                    type = Win32API.DisplayConfigDeviceInfoType.AdapterName,
                    size = (uint) Marshal.SizeOf(typeof (Win32API.DisplayConfigAdapterName)),
                    adapterId = adapterId,
                    id = targetInfoId
                }
            };
            int error = Win32API.DisplayConfigGetAdapterName(ref name);
            if(Win32API.ERROR_SUCCESS != error)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", error);
                return name;
            }

            TraceLog.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", name.adapterDevicePath);
            return name;
        }

        /// <summary>
        /// Returns the preferred video output format for given screen
        /// </summary>
        /// <param name="adapterId">The lUID</param>
        /// <param name="targetInfoId">The targetInfoId</param>
        /// <returns>Structure having the preferred mode</returns>
        internal static Win32API.DisplayConfigTargetPreferredMode DisconnectBitmap(Win32API.LUID adapterId, uint targetInfoId)
        {
            // Same header pattern as the name queries; the type selects the preferred-mode
            // request.
            var preferedMode = new Win32API.DisplayConfigTargetPreferredMode
            {
                header =
                {
                    type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (uint) Marshal.SizeOf(typeof (Win32API.DisplayConfigTargetPreferredMode)),
                    adapterId = adapterId,
                    id = targetInfoId
                }
            };

            int error = Win32API.DisplayConfigGetTargetPreferredMode(ref preferedMode);

            if(Win32API.ERROR_SUCCESS != error)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", error);
                return preferedMode;
            }

            TraceLog.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferedMode);
            return preferedMode;
        }

        #endregion

        #region MonitorFromWindow

        /// <summary>
        /// Callback for enumerating the display monitors
        /// </summary>
        /// <param name="hMonitor">The handle of the enumerated monitor</param>
        /// <param name="hdcMonitor">The device context of the enumerated monitor</param>
        /// <param name="monitorRect">The monitor rectangle</param>
        /// <param name="findData">The device name to look for and the handle found</param>
        /// <returns>False to stop the enumeration, true to continue</returns>
        internal static bool DisposeFunction(IntPtr hMonitor, IntPtr hdcMonitor, ref Win32API.RECT monitorRect, ref Win32API.MonitorFindStruct findData)
        {
            var mix = new Win32API.MonitorInfoEx();
            // GetMonitorInfo reads the size field to decide which structure it fills, so it must
            // hold the size of the extended structure before the call or szDevice is not returned.
            mix.size = (uint) Marshal.SizeOf(mix);

            // An empty or null name can never match, so the callback keeps enumeration going
            // without querying each monitor; the handle stays zero and callers treat that as "not
            // found".
            if(string.IsNullOrEmpty(findData.deviceName))
            {
                return true;
            }

            if(Win32API.GetMonitorInfo(hMonitor, ref mix))
            {
                if(findData.deviceName.Equals(mix.szDevice))
                {
                    findData.hMonitor = hMonitor;
                    TraceLog.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findData.deviceName);
                    // Returning false stops EnumDisplayMonitors at the first monitor whose GDI
                    // device name matches exactly (case-sensitive), so with duplicates the first
                    // enumerated wins.
                    return false; // stop the enumeration
                }
            }
            else
            {
                // A failed lookup for one monitor is only logged; enumeration continues so later
                // monitors can still match.
                TraceLog.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findData.deviceName, Marshal.GetLastWin32Error());
            }

            return true; // continue enumeration
        }

        #endregion

        #region HighLevelMonitorConfigurationAPIWrapper

        /// <summary>
        /// Returns the value of a particular monitor’s VCP code.
        /// </summary>
        /// <param name="deviceName">The deviceName</param>
        /// <param name="deviceIndex">The deviceIndex</param>
        /// <param name="vcpCode">The vcpCode</param>
        /// <param name="currentValue">The currentValue</param>
        /// <param name="maxValue">The maxValue</param>
        internal static bool ConnectNode(
            string deviceName,
            uint deviceIndex,
            int vcpCode, out uint currentValue, out uint maxValue)
        {
            currentValue = 0;
            maxValue = 0;
            bool retVal = false;

            var monitorInfo = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName, hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
                new Win32API.MonitorEnumDelegate(DisposeFunction), ref monitorInfo);


            // If no monitor matched deviceName the method returns false with both out values left
            // at zero, and nothing is logged.
            if(monitorInfo.hMonitor != IntPtr.Zero)
            {
                uint physicalMonitorCount = ChangeCommand(monitorInfo.hMonitor);
                // Checked before allocating, so physicalMonitors[deviceIndex] below is always in
                // range. When the count query fails the count is zero, so every index is rejected
                // here.
                if(deviceIndex >= physicalMonitorCount)
                {
                    TraceLog.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                    return false; // they index is out of range.
                }

                var physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];

                // Physical monitor handles must be released with DestroyPhysicalMonitors even when
                // the query fails, so the release sits in finally. It runs on the whole array,
                // including entries left unfilled when GetPhysicalMonitorsFromHMONITOR fails.
                try //try finally is used here to ensure that the PhysicalMonitor is destoryed and memory leak is prevented.
                {
                    if(Win32API.GetPhysicalMonitorsFromHMONITOR(monitorInfo.hMonitor, physicalMonitorCount, physicalMonitors))
                    {
                        Win32API.PhysicalMonitor target = physicalMonitors[deviceIndex];
                        Win32API.VirtualControlPanelType type;
                        uint luminance;
                        uint values;
                        // Only the low byte of vcpCode is sent; for example 0x110 becomes 0x10, so
                        // callers must pass codes in 0..255.
                        byte index = (byte) vcpCode;
                        if(Win32API.GetVCPFeatureAndVCPFeatureReply(target.hPhysicalMonitor, index, out type, out luminance, out values))
                        {
                            currentValue = luminance;
                            // maxValue is the monitor-reported maximum; currentValue is meaningful
                            // only within 0..maxValue, as the monitor reports it.
                            maxValue = values;
                            retVal = true;
                        }
                        else
                        {
                            TraceLog.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    //now delete the monitors
                    if(!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                    {
                        TraceLog.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the number of physical monitors behind one HMONITOR. On failure the out value is
        /// whatever the API left, which the callers then use as an array size and index bound.
        /// </summary>
        private static uint ChangeCommand(IntPtr hMonitor)
        {
            uint physicalMonitorCount;
            //get number visible of monitors for monitor handle
            if(Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out physicalMonitorCount))
            {
                TraceLog.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicalMonitorCount, hMonitor);
            }
            else
            {
                int error = Marshal.GetLastWin32Error();
                TraceLog.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, error);
            }

            return physicalMonitorCount;
        }

        /// <summary>
        /// Sets new values to VCP Feature of monitors
        /// </summary>
        /// <param name="deviceName">the deviceName</param>
        /// <param name="deviceIndex">the deviceIndex</param>
        /// <param name="vcpCode">the vcpCode</param>
        /// <param name="newValue">the newValue</param>
        /// <returns>True if the value was set</returns>
        internal static bool UncheckAssembly(
            string deviceName,
            uint deviceIndex,
            int vcpCode, uint newValue)
        {
            //Get Monitor Monitor handle
            var monitorInfo = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName, hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new Win32API.MonitorEnumDelegate(DisposeFunction), ref monitorInfo);

            // Unlike the getter, a missing monitor is logged here before returning false.
            if(monitorInfo.hMonitor == IntPtr.Zero)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            //get number visible of monitors for monitor handle
            uint pdwNumberOfPhysicalMonitors = ChangeCommand(monitorInfo.hMonitor);

            TraceLog.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}",
                pdwNumberOfPhysicalMonitors, deviceName, deviceIndex);

            // Rejects the index before the array is sized, so the SetVCPFeature indexing below
            // cannot go out of range.
            if(deviceIndex >= pdwNumberOfPhysicalMonitors)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, pdwNumberOfPhysicalMonitors);
                return false; // they index is out of range.
            }

            var physicalMonitors = new Win32API.PhysicalMonitor[pdwNumberOfPhysicalMonitors];
            //get visible monitors for monitor handle
            try
            {
                if(!Win32API.GetPhysicalMonitorsFromHMONITOR(monitorInfo.hMonitor, pdwNumberOfPhysicalMonitors, physicalMonitors))
                {
                    int error = Marshal.GetLastWin32Error();
                    TraceLog.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, error);
                    // Returning from inside try still runs the finally block, so the handles are
                    // released on this path too.
                    return false;
                }

                // As in the getter, vcpCode is truncated to its low byte; newValue is passed
                // unchecked and the monitor decides whether it accepts it.
                if(!Win32API.SetVCPFeature(physicalMonitors[deviceIndex].hPhysicalMonitor, (byte) vcpCode, newValue))
                {
                    TraceLog.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                
                TraceLog.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                //now delete the monitors
                if(!Win32API.DestroyPhysicalMonitors(pdwNumberOfPhysicalMonitors, physicalMonitors))
                {
                    TraceLog.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // Reached only when SetVCPFeature succeeded; every failure path returns false earlier.
            TraceLog.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, newValue);
            return true;
        }

        /// <summary>
        /// Returns the length of the string describing the capabilities of a Monitor.
        /// </summary>
        /// <param name="deviceName">the deviceName</param>
        /// <param name="deviceIndex">the deviceIndex</param>
        /// <param name="vcpCode">the vcpCode</param>
        /// <param name="length">Length is a pointer to a DWord which specifies the length of the string. </param>
        internal static bool IncreaseSolution(string deviceName,
            uint deviceIndex,
            string vcpCode, out uint length)
        {
            bool result = false;
            length = 0;

            var monitorInfo = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName, hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
                new Win32API.MonitorEnumDelegate(DisposeFunction), ref monitorInfo);

            if(monitorInfo.hMonitor == IntPtr.Zero)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            uint physicalMonitorCount = ChangeCommand(monitorInfo.hMonitor);
            if(deviceIndex >= physicalMonitorCount)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false; // they index is out of range.
            }

            var physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];

            try
            {
                if(Win32API.GetPhysicalMonitorsFromHMONITOR(monitorInfo.hMonitor, physicalMonitorCount, physicalMonitors))
                {
                    // A failure here is not logged; the method just returns false with length left
                    // at zero.
                    if(Win32API.GetCapabilitiesStringLength(physicalMonitors[deviceIndex].hPhysicalMonitor, out length))
                    {
                        result = true;
                    }
                }
            }
            finally
            {
                //now delete the monitors
                if(!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                {
                    TraceLog.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the values of certain features of the specified physical monitor to those valid values  as defined in the monitor's capabilities string
        /// </summary>
        /// <param name="deviceName">The strMonitorName</param>
        /// <param name="deviceIndex">The deviceIndex</param>
        /// <param name="capabilitiesLength">Length of the string describing the capabilities of a monitor</param>
        /// <param name="capabilities">The monitorCapabilitiesString</param>
        public static bool ConnectPane(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilities)
        {
            var monitorInfo = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName, hMonitor = IntPtr.Zero
            };
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
                new Win32API.MonitorEnumDelegate(DisposeFunction), ref monitorInfo);

            if(monitorInfo.hMonitor == IntPtr.Zero)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                // The out parameter must be assigned on every return path, so an empty string is
                // set on each early exit.
                capabilities = string.Empty;
                return false;
            }

            uint physicalMonitorCount = ChangeCommand(monitorInfo.hMonitor);
            if(deviceIndex >= physicalMonitorCount)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                capabilities = string.Empty;
                return false; // they index is out of range.
            }

            bool result = false;

            var physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];
            var capabilitiesBuilder = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for lengths above int.MaxValue, before any
            // handle is acquired.
            capabilitiesBuilder.EnsureCapacity(Convert.ToInt32(capabilitiesLength));

            try
            {
                if(Win32API.GetPhysicalMonitorsFromHMONITOR(monitorInfo.hMonitor, physicalMonitorCount, physicalMonitors))
                {
                    if(Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalMonitors[deviceIndex].hPhysicalMonitor, capabilitiesBuilder, capabilitiesLength))
                    {
                        result = true;
                    }
                    else
                    {
                        // This failure goes to the console rather than the trace log.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                //now delete the monitors
                if(!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                {
                    TraceLog.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // The builder's content is returned even when the request failed, so callers must
            // check the return value before trusting the string; on failure it can be empty.
            capabilities = capabilitiesBuilder.ToString();
            return result;
        }
        #endregion

        #endregion
    }
}
