using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using static PRIRORA.ScreenConfigurationLib.Win32API;
using PRIRORA.Severity;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// Implements the API for control of tool bar monitors
    /// </summary>
    static class ToolbarManager
    {
        /// <summary>
        /// TraceSource to log internal messages and errors
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        /// <summary>
        /// P/Invokes DisplayConfigGetDeviceInfo to get the source device name.
        /// </summary>
        /// <param name="adapterId">The adapter identifier (LUID).</param>
        /// <param name="id">The source identifier </param>
        /// <returns>
        /// An instance of DisplayConfigSourceDeviceName structure that represents the device name for the source specified by adapterId and id.
        /// Because these indexes may change, you should consider the index to be valid until the next query. 
        /// </returns>
        internal static DisplayConfigSourceDeviceName RemoveToolbox(LUID adapterId, uint id)
        {
            // The header type selects which record DisplayConfigGetDeviceInfo returns. The size
            // must be the full structure size or the call rejects the request.
            var config = new DisplayConfigSourceDeviceName
            {
                header =
                {
                    type     = DisplayConfigDeviceInfoType.SourceName,
                    size     = (uint) Marshal.SizeOf(typeof (DisplayConfigSourceDeviceName)),
                    adapterId= adapterId,
                    id       = id
                }
            };

            var rc = DisplayConfigGetSourceDeviceName(ref config);

            if (ERROR_SUCCESS != rc)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", rc);

                // On failure the structure is returned with only the header filled in. The caller
                // receives no error code and can tell failure only by the empty name fields.
                return config;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", config.viewGdiDeviceName);

            return config;
        }

        /// <summary>
        /// P/Invokes DisplayConfigGetDeviceInfo to get the target device name.
        /// </summary>
        /// <param name="adapterId">The adapter identifier (LUID).</param>
        /// <param name="id">The target identifier </param>
        /// <returns>
        /// An instance of DisplayConfigTargetDeviceName structure that represents the device name for the target specified by adapterId and id.
        /// Because these indexes may change, you should consider the index to be valid until the next query. 
        /// </returns>
        internal static DisplayConfigTargetDeviceName UncheckSymbol(LUID adapterId, uint id)
        {
            // The request type and full structure size in the header decide which target data the
            // call writes back.
            var config = new DisplayConfigTargetDeviceName
            {
                header = new DisplayConfigDeviceInfoHeader
                {
                    type     = DisplayConfigDeviceInfoType.TargetName,
                    size     = (uint) Marshal.SizeOf(typeof (DisplayConfigTargetDeviceName)),
                    adapterId= adapterId,
                    id       = id
                }
            };

            var rc = DisplayConfigGetTargetDeviceName(ref config);

            if (ERROR_SUCCESS != rc)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", rc);

                // A failed call still returns the structure, with only the header set.
                return config;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", config);

            return config;
        }

        /// <summary>
        /// P/Invokes DisplayConfigGetDeviceInfo to get the adapter name.
        /// </summary>
        /// <param name="adapterId">The adapter identifier (LUID).</param>
        /// <param name="id">The source identifier </param>
        /// <returns>
        /// An instance of DisplayConfigAdapterName structure that holds the device path of the adapter specified by adapterId.
        /// Because these indexes may change, you should consider the index to be valid until the next query. 
        /// </returns>
        internal static DisplayConfigAdapterName EnableToolbar(LUID adapterId, uint id)
        {
            // The adapter name request uses the same header layout. The id is passed through along
            // with the adapter LUID.
            var config = new DisplayConfigAdapterName
            {
                header =
                {
                    type     = DisplayConfigDeviceInfoType.AdapterName,
                    size     = (uint) Marshal.SizeOf(typeof (DisplayConfigAdapterName)),
                    adapterId= adapterId,
                    id       = id
                }
            };
           
            var rc = DisplayConfigGetAdapterName(ref config);

            if (ERROR_SUCCESS != rc)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", rc);

                // On failure adapterDevicePath is left unset, and the structure is returned
                // anyway.
                return config;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", config.adapterDevicePath);

            return config;
        }


        /// <summary>
        /// P/Invokes DisplayConfigGetDeviceInfo to get the preferred mode of a target.
        /// </summary>
        /// <param name="adapterId">The adapter identifier (LUID).</param>
        /// <param name="id">The target identifier </param>
        /// <returns>
        /// An instance of DisplayConfigTargetPreferredMode structure that represents the preferred mode for the target specified by adapterId and id.
        /// Because these indexes may change, you should consider the index to be valid until the next query. 
        /// </returns>
        internal static DisplayConfigTargetPreferredMode CloneLine(LUID adapterId, uint id)
        {
            // TargetPrefferedMode is used as spelled in the enum. The size must cover the whole
            // preferred-mode structure.
            var config = new DisplayConfigTargetPreferredMode
            {
                header = new DisplayConfigDeviceInfoHeader
                {
                    type     = DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size     = (uint) Marshal.SizeOf(typeof (DisplayConfigTargetPreferredMode)),
                    adapterId= adapterId,
                    id       = id
                }
            };

            var rc = DisplayConfigGetTargetPreferredMode(ref config);

            if (ERROR_SUCCESS != rc)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", rc);

                // On failure the mode fields stay at their defaults, with only the header set.
                return config;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", config);

            return config;
        }

        internal static bool PublishTreeNode(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect,
                                                    ref MonitorFindStruct findData)
        {
            var info = new MonitorInfoEx();
            // The size must be set before GetMonitorInfo so the call fills the extended structure
            // with the device name; without it szDevice is not returned.
            info.size = (uint)Marshal.SizeOf(info);
            // An empty or null name matches nothing. Returning true keeps enumeration going, so
            // hMonitor stays zero and callers take it as not found.
            if (String.IsNullOrEmpty(findData.deviceName))
            {
                return true;
            }

            if (GetMonitorInfo(hMonitor, ref info))
            {
                // String.Equals is an ordinal, case-sensitive comparison, so the caller's name
                // must match szDevice exactly, e.g. \\.\DISPLAY1.
                if (findData.deviceName.Equals(info.szDevice))
                {
                    findData.hMonitor = hMonitor;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}",
                                       findData.deviceName);

                    // Returning false stops EnumDisplayMonitors, so the first monitor whose name
                    // matches wins and later ones are never examined.
                    return false;
                }
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                                   "MonitorEnumFindProc failed to find screen {0}: code {1}",
                                   findData.deviceName,
                                   Marshal.GetLastWin32Error());
            }

            // Returning true continues enumeration, both for a non-matching monitor and after a
            // failed GetMonitorInfo.
            return true;
        }

        /// <summary>
        /// Gets the VCP value. This is an example of using GetVCPParameter
        /// </summary>
        /// <param name="deviceName">The name of the device - typically \\.\DISPLAY[1-9].</param>
        /// <param name="deviceIndex">The index into the array of physical monitors - typically 0</param>
        /// <param name="vcpParameter">The VCP code to read.</param>
        /// <param name="currentValue">The current value of the VCP code.</param>
        /// <param name="maximumValue">The maximum value of the VCP code.</param>
        internal static bool PublishDialog(string deviceName, uint deviceIndex,
                                           int vcpParameter, out uint currentValue,
                                           out uint maximumValue)
        {
            // The out values start at zero so that every failed path leaves them at 0.
            currentValue = 0;
            maximumValue = 0;
            bool retVal = false;

            var props = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };


            // The return value of EnumDisplayMonitors is ignored. Success is judged only by
            // props.hMonitor, which the callback sets on a match.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, PublishTreeNode, ref props);


            // When no monitor matched, nothing is opened and the method returns false without
            // logging.
            if (props.hMonitor != IntPtr.Zero)
            {
                uint numberOfPhysicalMonitors = GetPhysicalMonitorCount(props.hMonitor);

                // This check runs before anything is allocated or opened. A count of zero rejects
                // every index, and on this path DestroyPhysicalMonitors is never called.
                if (deviceIndex >= numberOfPhysicalMonitors)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}",
                                       deviceIndex, numberOfPhysicalMonitors);
                    return false;
                }

                // The array length must equal the count passed to GetPhysicalMonitorsFromHMONITOR,
                // because the API fills exactly that many entries.
                var physicalMonitors = new PhysicalMonitor[numberOfPhysicalMonitors];
                try
                {
                    if (GetPhysicalMonitorsFromHMONITOR(props.hMonitor, numberOfPhysicalMonitors, physicalMonitors))
                    {
                        PhysicalMonitor physicalMonitor = physicalMonitors[deviceIndex];
                        VirtualControlPanelType virtualControlPanelType;
                        uint current, maximum;
                        // The cast keeps only the low 8 bits, since VCP codes are one byte. For
                        // example 0x110 becomes 0x10.
                        byte vcpCode = (byte)vcpParameter;
                        if (GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, vcpCode, out virtualControlPanelType, out current, out maximum))
                        {
                            currentValue = current;
                            maximumValue = maximum;
                            retVal = true;
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                               "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}",
                                               Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // This runs even when GetPhysicalMonitorsFromHMONITOR failed. In that case the
                    // array holds default entries.
                    if (!DestroyPhysicalMonitors(numberOfPhysicalMonitors, physicalMonitors))
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                                           "DestroyPhysicalMonitors failed : error code: {0}",
                                           Marshal.GetLastWin32Error());
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Uses GetNumberOfPhysicalMonitorsFromHMONITOR to find the actual number of physical monitors given
        /// the monitor handle obtained from EnumDisplayMonitors.
        /// </summary>
        /// <param name="hMonitor">The input handle.</param>
        /// <returns>The number of physical monitors.</returns>
        private static UInt32 GetPhysicalMonitorCount(IntPtr hMonitor)
        {
            UInt32 numberOfPhysicalMonitors;

            if (GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out numberOfPhysicalMonitors))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                                   "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.",
                                   numberOfPhysicalMonitors, hMonitor);
            }
            else
            {
                int err = Marshal.GetLastWin32Error();
                traceSource.TraceEvent(TraceEventType.Error, 0,
                                   "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}",
                                   hMonitor, err);
            }

            // When the call fails, the value returned is whatever the API left in the out
            // parameter. Callers rely on their index check to reject a count of zero.
            return numberOfPhysicalMonitors;
        }

        /// <summary>
        /// This is an example of using SetVCPParameter.
        /// </summary>
        /// <param name="deviceName">The name of the device - typically \\.\DISPLAY[1-9].</param>
        /// <param name="deviceIndex">Which of the physical monitors will be affected. Acquired by enumerating them.</param>
        /// <param name="vcpCode">VCP Code to set. One of the exhaustive list of VCP codes.</param>
        /// <param name="newValue">The VCP parameter to associate with the given VCP Code</param>
        internal static bool JoinSelection(string deviceName, uint deviceIndex,
                                           int vcpCode, uint newValue)
        {
            // The name lookup and handle retrieval are repeated on every call. Handles are never
            // cached between calls.
            var props = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };
         
           
            // we need handle to the physical monitor associated with a given HMONITOR.
       
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, PublishTreeNode, ref props);

            if (props.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                                   "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
                return false;
            }

            UInt32 numberOfPhysicalMonitors = GetPhysicalMonitorCount(props.hMonitor);

            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                               "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}",
                               numberOfPhysicalMonitors, deviceName, deviceIndex);

            // The index must be below the count reported for this HMONITOR. For example, with 1
            // physical monitor only index 0 is accepted.
            if (deviceIndex >= numberOfPhysicalMonitors)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}",
                                   deviceIndex, numberOfPhysicalMonitors);
                return false;
            }

            var physicalMonitors = new PhysicalMonitor[numberOfPhysicalMonitors];

            try
            {
                // A failure here returns false from inside try, but the finally block still
                // releases the array.
                if (!GetPhysicalMonitorsFromHMONITOR(props.hMonitor, numberOfPhysicalMonitors, physicalMonitors))
                {
                    int err = Marshal.GetLastWin32Error();
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                       "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}",
                                       deviceName, err);
                    
                    return false;
                }

                // uses the physical monitor at the requested index
                if (!SetVCPFeature(physicalMonitors[deviceIndex].hPhysicalMonitor, (byte)vcpCode, newValue))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                       "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    
                    return false;
                }

                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                       "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
            }
            finally
            {
                // free up resources - this always needs to get done.
                if (!DestroyPhysicalMonitors(numberOfPhysicalMonitors, physicalMonitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                       "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // This success message is written only after the finally block has released the
            // handles.
            traceSource.TraceEvent(TraceEventType.Information, 0,
                               "SetVCPParameter success: set param {0} to {1}", vcpCode, newValue);
            return true;
        }
        /// <summary>
        /// Only capabilitiesLength is filled. It is meant to be passed as the buffer length to
        /// BuildAddin.
        /// </summary>
        internal static bool ReduceBuilder( string deviceName,
                                            uint deviceIndex,
                                            string capabilities,
                                            out uint capabilitiesLength)
        {
            bool retVal = false;
            // The length is zero whenever the method returns false.
            capabilitiesLength = 0;

            var props = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };

            // we need handle to the physical monitor associated with a given HMONITOR.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, PublishTreeNode, ref props);

            if (props.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                                   "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
                return false;
            }

            UInt32 numberOfPhysicalMonitors = GetPhysicalMonitorCount(props.hMonitor);

            if (deviceIndex >= numberOfPhysicalMonitors)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                                   "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}",
                                   deviceIndex, numberOfPhysicalMonitors);
                return false;
            }

            var physicalMonitors = new PhysicalMonitor[numberOfPhysicalMonitors];

            try
            {
                // Short-circuit evaluation means the length is queried only after the physical
                // monitors were obtained.
                if (GetPhysicalMonitorsFromHMONITOR(props.hMonitor, numberOfPhysicalMonitors, physicalMonitors) &&
                    GetCapabilitiesStringLength(physicalMonitors[deviceIndex].hPhysicalMonitor, out capabilitiesLength))
                {
                    retVal = true;
                }
            }
            finally
            {
                // free up resources - this always needs to get done.
                if (!DestroyPhysicalMonitors(numberOfPhysicalMonitors, physicalMonitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                       "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            return retVal;
        }

        /// <summary>
        /// capabilitiesLength is normally the value returned by ReduceBuilder, since it sizes the
        /// buffer for the reply.
        /// </summary>
        public static bool BuildAddin(string deviceName,
                                      uint deviceIndex,
                                      uint capabilitiesLength,
                                      out string capabilities)
        {
            var props = new MonitorFindStruct { deviceName = deviceName, hMonitor = IntPtr.Zero };

            // we need handle to the physical monitor associated with a given HMONITOR.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, PublishTreeNode, ref props);

            if (props.hMonitor == IntPtr.Zero)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                                   "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}",
                                   deviceName);
                // The out string is set to empty on early exits, so callers never receive null
                // from this method.
                capabilities = string.Empty;
                return false;
            }

            UInt32 numberOfPhysicalMonitors = GetPhysicalMonitorCount(props.hMonitor);

            if (deviceIndex >= numberOfPhysicalMonitors)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                                   "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}",
                                   deviceIndex, numberOfPhysicalMonitors);
                capabilities = string.Empty;
                return false;
            }

            bool retVal = false;

            var physicalMonitors = new PhysicalMonitor[numberOfPhysicalMonitors];

            var configString = new System.Text.StringBuilder();
            // Convert.ToInt32 throws OverflowException for lengths above int.MaxValue. The
            // capacity lets the marshalled buffer hold capabilitiesLength characters.
            configString.EnsureCapacity(Convert.ToInt32(capabilitiesLength));

            try
            {
                if (GetPhysicalMonitorsFromHMONITOR(props.hMonitor, numberOfPhysicalMonitors, physicalMonitors))
                {

                    if (CapabilitiesRequestAndCapabilitiesReply(physicalMonitors[deviceIndex].hPhysicalMonitor,
                                                                configString, capabilitiesLength))
                    {
                        retVal = true;
                    }
                    else
                    {
                        // This failure is written to the console, not to the trace source.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                // free up resources - this always needs to get done.
                if (!DestroyPhysicalMonitors(numberOfPhysicalMonitors, physicalMonitors))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                       "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // The string is read after the handles are released. On failure it is usually empty,
            // and it is returned alongside false.
            capabilities = configString.ToString();
            return retVal;
        }
    }
}
