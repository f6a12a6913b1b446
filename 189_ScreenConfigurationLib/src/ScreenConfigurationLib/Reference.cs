/*
 * Wraps Win32 display-configuration and monitor-control calls behind internal static helpers, each
 * of which builds a request, makes the native call, traces the outcome and returns plain values.
 * The first four methods fill a DisplayConfig packet whose header names the adapter, the source or
 * target id and the request kind, then return that packet. The rest locate a monitor handle by
 * device name through EnumDisplayMonitors with HideDeployment as the callback, open that monitor's
 * physical monitors and read or write one of them, releasing the handles in a finally block.
 * DisposeSelection gives a capabilities length that can be passed to ClearPath to read the string
 * itself.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using PRIRORA.ScreenConfigurationLib;

namespace PRIRORA.ScreenConfigurationLib
{
    internal static class Reference
    {
        #region Public Methods

        /// <summary>
        /// Single trace source shared by every method here, created with the name "Win32Calls" and
        /// SourceLevels.Warning.
        /// </summary>
        static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("Win32Calls", SourceLevels.Warning);
         
        /// <summary>
        /// Asks for the name of a display source, identified by adapterId and sourceId, and returns
        /// the packet the call filled in.
        /// </summary>
        internal static Win32API.DisplayConfigSourceDeviceName InsertAspect(Win32API.LUID adapterId, uint sourceId)
        {
            // The device-info call reads header.type to choose the request and header.size to
            // check the packet length, so size must be the marshalled size of exactly this struct
            // type.
            Win32API.DisplayConfigSourceDeviceName destName = new Win32API.DisplayConfigSourceDeviceName
            {
                header = new Win32API.DisplayConfigDeviceInfoHeader
                {
                    type = Win32API.DisplayConfigDeviceInfoType.SourceName,
                    size = (uint) Marshal.SizeOf(typeof (Win32API.DisplayConfigSourceDeviceName)),
                    adapterId = adapterId,
                    id = sourceId,
                }
            };

            int result = Win32API.DisplayConfigGetSourceDeviceName(ref destName);

            // On failure the packet is still returned, so the caller gets no failure flag and sees
            // only the trace.
            if (Win32API.ERROR_SUCCESS != result)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return destName;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}" , destName.viewGdiDeviceName);

            return destName;
        }

        /// <summary>
        /// Same pattern as InsertAspect, but asks for the name of a display target (a connected
        /// monitor) identified by adapterId and targetId.
        /// </summary>
        internal static Win32API.DisplayConfigTargetDeviceName DisconnectImage(Win32API.LUID adapterId, uint targetId)
        {
            Win32API.DisplayConfigTargetDeviceName name = new Win32API.DisplayConfigTargetDeviceName
            {
                header = new Win32API.DisplayConfigDeviceInfoHeader
                {
                    type = Win32API.DisplayConfigDeviceInfoType.TargetName,
                    size = (uint) Marshal.SizeOf(typeof (Win32API.DisplayConfigTargetDeviceName)),
                    adapterId = adapterId,
                    id = targetId,
                }
            };

            int result = Win32API.DisplayConfigGetTargetDeviceName(ref name);

            // Failure is traced only; the packet is returned either way, as in InsertAspect.
            if (Win32API.ERROR_SUCCESS != result)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", result);
                return name;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", name);

            return name;
        }



        /// <summary>
        /// Asks for the adapter name, whose adapterDevicePath is traced on success; id is copied
        /// into the header unchanged.
        /// </summary>
        internal static Win32API.DisplayConfigAdapterName CleanStub(Win32API.LUID adapterId, uint id)
        {
            Win32API.DisplayConfigAdapterName name = new Win32API.DisplayConfigAdapterName
            {
                header = new Win32API.DisplayConfigDeviceInfoHeader
                {
                    type = Win32API.DisplayConfigDeviceInfoType.AdapterName,
                    size = (uint) Marshal.SizeOf(typeof (Win32API.DisplayConfigAdapterName)),
                    adapterId = adapterId,
                    id = id,
                }
            };

            int result = Win32API.DisplayConfigGetAdapterName(ref name);

            // Failure is traced only; the packet is returned either way.
            if (Win32API.ERROR_SUCCESS != result)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", result);
                return name;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}" ,name.adapterDevicePath );

            return name;
        }

        /// <summary>
        /// Asks for a target's preferred mode, using the header type TargetPrefferedMode as that
        /// member is spelled.
        /// </summary>
        internal static Win32API.DisplayConfigTargetPreferredMode UncheckAssistant(Win32API.LUID adapterId, uint targetId)
        {
            Win32API.DisplayConfigTargetPreferredMode name = new Win32API.DisplayConfigTargetPreferredMode
            {
                header = new Win32API.DisplayConfigDeviceInfoHeader
                {
                    type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (uint) Marshal.SizeOf(typeof (Win32API.DisplayConfigTargetPreferredMode)),
                    adapterId = adapterId,
                    id = targetId,
                }
            };

            int result = Win32API.DisplayConfigGetTargetPreferredMode(ref name);

            // Failure is traced only; the packet is returned either way.
            if (Win32API.ERROR_SUCCESS != result)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", result);
                return name;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", name);

            return name;
        }



        /// <summary>
        /// Callback for EnumDisplayMonitors: each call gets one monitor handle, and returning false
        /// stops the enumeration, so the first monitor whose device name equals userData.deviceName
        /// wins and its handle is written back through the ref struct.
        /// </summary>
        internal static bool HideDeployment(IntPtr handle, IntPtr unused, ref Win32API.RECT unused1, ref Win32API.MonitorFindStruct userData)
        {
            Win32API.MonitorInfoEx info = new Win32API.MonitorInfoEx();
            // GetMonitorInfo uses the size field to tell which info struct it is filling; without
            // it the extended fields, including szDevice, are not filled in.
            info.size = (uint) Marshal.SizeOf(info);

            // With an empty or null name nothing can match, so every monitor is skipped and
            // hMonitor stays IntPtr.Zero.
            if (string.IsNullOrEmpty(userData.deviceName))
                return true;

            if (Win32API.GetMonitorInfo(handle, ref info))
            {
                // string.Equals is an ordinal, case-sensitive compare, so the caller's name must
                // match szDevice exactly.
                if (userData.deviceName.Equals(info.szDevice))
                {
                    userData.hMonitor = handle;

                    trace.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", userData.deviceName);
                    return false; // Found it. 
                }
            }
            else
                trace.TraceEvent(TraceEventType.Error, 0 , "MonitorEnumFindProc failed to find screen {0}: code {1}", userData.deviceName, Marshal.GetLastWin32Error());

            // Continue to search.
            return true;
        }


      
        /// <summary>
        /// Reads one VCP feature from one physical monitor behind the named display; currentValue
        /// and maximumValue are zero unless the method returns true.
        /// </summary>
        internal static bool DisconnectServer(string deviceName, uint deviceIndex, int vcpCode, out uint currentValue, out uint maximumValue)
        {
            currentValue = 0;
            maximumValue = 0;
            bool result = false;

            // This can be null if the physical device is not attached and active. In that case ignore the request.
            Win32API.MonitorFindStruct find = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero,
            };

            // EnumDisplayMonitors reports back only through find: after it returns, a non-zero
            // hMonitor means HideDeployment matched deviceName.
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, HideDeployment, ref find);

            // If no monitor matched, the method returns false with no trace and the outputs stay
            // zero.
            if (IntPtr.Zero != find.hMonitor)
            {
                uint physicalMonitorCount = FreeComponent(find.hMonitor);

                // Valid indexes run from 0 to count minus 1; for example, with a count of 1, index
                // 0 passes and index 1 is rejected before anything is allocated.
                if (deviceIndex >= physicalMonitorCount)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                    return false;
                }

                Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];
                // From here on the finally releases the physical monitor handles on every path.
                try
                {
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(find.hMonitor, physicalMonitorCount, physicalMonitors))
                    {
                        Win32API.PhysicalMonitor target = physicalMonitors[(int) deviceIndex];


                        Win32API.VirtualControlPanelType vct;
                        uint current;
                        uint maximum;

                        // The cast to byte keeps only the low 8 bits of vcpCode, so 0x10 passes
                        // through unchanged and 0x110 also becomes 0x10.
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(target.hPhysicalMonitor, (byte) vcpCode, out vct,
                            out current, out maximum))
                        {
                            currentValue = current;
                            maximumValue = maximum;
                            result = true;
                        }
                        else
                            trace.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}",
                                Marshal.GetLastWin32Error());
                    }
                }
                finally
                {
                    if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                        trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}",
                            Marshal.GetLastWin32Error());
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the number of physical monitors behind an HMONITOR, tracing success as
        /// Information and failure as Error; the count is returned on either path, and callers only
        /// compare it against their index.
        /// </summary>
        private static uint FreeComponent(IntPtr hMonitor)
        {
            uint physicalMonitorCount;

            if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out physicalMonitorCount))
                trace.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physicalMonitorCount, hMonitor);
            else
            {
                int err = Marshal.GetLastWin32Error();
                trace.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}",hMonitor, err);
            }
            return physicalMonitorCount;
        }

        /// <summary>
        /// Writes newValue to one VCP feature of one physical monitor, returning true only when
        /// SetVCPFeature succeeds.
        /// </summary>
        internal static bool PrintDockingPane(string deviceName, uint deviceIndex, int vcpCode, uint newValue)
        {
            // This can be null if the physical device is not attached and active. In that case ignore the request.
            Win32API.MonitorFindStruct find = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero,
            };

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, HideDeployment, ref find);

            // Unlike DisconnectServer, a missing monitor is traced here as an error before
            // returning false.
            if (IntPtr.Zero == find.hMonitor)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            uint physicalMonitorCount = FreeComponent(find.hMonitor);

            trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physicalMonitorCount, deviceName, deviceIndex);

            if (deviceIndex >= physicalMonitorCount)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false;
            }

            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];

            // The early returns inside this try still run the finally, so the handles are
            // destroyed before false is returned.
            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(find.hMonitor, physicalMonitorCount, physicalMonitors))
                {
                    int err = Marshal.GetLastWin32Error();
                    trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, err );
                    return false;
                }

                // vcpCode is cut to its low byte here too, as in DisconnectServer.
                if (!Win32API.SetVCPFeature(physicalMonitors[(int)deviceIndex].hPhysicalMonitor, (byte)vcpCode, newValue))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }

                trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
            }
            // Reached only on success, because every failure path above has already returned
            // false.
            trace.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, newValue);
            return true;
        }



        /// <summary>
        /// Reports how long the capabilities string of one physical monitor is; the string
        /// parameter is not read, and capabilitiesLength stays 0 unless the method returns true.
        /// </summary>
        internal static bool DisposeSelection(string deviceName, uint deviceIndex, string unused, out uint capabilitiesLength)
        {
            bool result = false;
            capabilitiesLength = 0;

            // This can be null if the physical device is not attached and active. In that case ignore the request.
            Win32API.MonitorFindStruct find = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero,
            };

            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, HideDeployment, ref find);

            if (IntPtr.Zero == find.hMonitor)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            uint physicalMonitorCount = FreeComponent(find.hMonitor);

            // Same bounds rule as the other VCP methods: deviceIndex must be below the physical
            // monitor count.
            if (deviceIndex >= physicalMonitorCount)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                return false;
            }

            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];

            try
            {
                // If either native call fails, result stays false and no error is traced for it.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(find.hMonitor, physicalMonitorCount, physicalMonitors))
                {
                    if (Win32API.GetCapabilitiesStringLength(physicalMonitors[(int)deviceIndex].hPhysicalMonitor, out capabilitiesLength))
                        result = true;
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
            }

            return result;
        }


        /// <summary>
        /// Reads the capabilities string of one physical monitor into capabilities, using
        /// capabilitiesLength as the buffer length, which can be the value DisposeSelection
        /// returned.
        /// </summary>
        public static bool ClearPath(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilities)
        {
            // This can be null if the physical device is not attached and active. In that case ignore the request.
            Win32API.MonitorFindStruct find = new Win32API.MonitorFindStruct
            {
                deviceName = deviceName,
                hMonitor = IntPtr.Zero,
            };
            
            Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, HideDeployment, ref find);
            
            if (IntPtr.Zero == find.hMonitor)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
                // capabilities is an out parameter, so it has to be assigned on each early return
                // as well.
                capabilities = string.Empty;
                return false;
            }

            uint physicalMonitorCount = FreeComponent(find.hMonitor);

            if (deviceIndex >= physicalMonitorCount)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physicalMonitorCount);
                capabilities = string.Empty;
                return false;
            }

            bool result = false;

            Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[physicalMonitorCount];

            StringBuilder capabilitiesStringBuilder = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for lengths above int.MaxValue, and this
            // runs before the try, so no physical monitor handles are open at that point.
            capabilitiesStringBuilder.EnsureCapacity(Convert.ToInt32(capabilitiesLength));
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(find.hMonitor, physicalMonitorCount, physicalMonitors))
                {
                    // The same capabilitiesLength both sizes the builder and goes to the native
                    // call as the buffer length.
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalMonitors[(int)deviceIndex].hPhysicalMonitor, capabilitiesStringBuilder, capabilitiesLength))
                    {
                        result = true;
                    }
                    else{
                        // This failure goes to the console with the last Win32 error, not to the
                        // trace source.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(physicalMonitorCount, physicalMonitors))
                    trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
            }

            // Assigned after the finally on every path that got this far, so on failure
            // capabilities holds whatever the builder contains, which may be empty.
            capabilities = capabilitiesStringBuilder.ToString();

            return result;

        }

        #endregion Public Methods
    }
}
