/*
 * Wraps two groups of Win32 display calls. The first four methods query display-configuration data
 * (source name, target name, adapter path, target preferred mode) for an adapter LUID and id. They
 * all log through one shared trace source and hand back the request struct whether or not the call
 * succeeded. The rest control DDC/CI monitors and share one sequence: enumerate HMONITORs with
 * JoinFile as the callback to match a GDI device name, count physical monitors with
 * DeploySelection, and reject an out-of-range index. They then fill an array with physical
 * monitors, act on one entry, and release the array's handles in a finally block.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using static PRIRORA.ScreenConfigurationLib.Win32API;


namespace PRIRORA.ScreenConfigurationLib
{
    static class AddinEditor
    {
        #region Win32 Methods

        /// <summary>
        /// Shared by every method in the class; the Verbose and Information events written below
        /// are only emitted if this source's level lets them through.
        /// </summary>
        private readonly static PRIRORA.Severity.SeverityTraceSource TraceSource = new PRIRORA.Severity.SeverityTraceSource("Win32Calls", SourceLevels.Warning);
        /// <summary>
        /// Asks for the GDI source device name of source id1 on adapter id. On failure the error is
        /// logged and the same request is returned with its name fields as initialized, so the
        /// result alone does not tell the caller whether the native call worked.
        /// </summary>
        internal static DisplayConfigSourceDeviceName DetachMemory(LUID id, UInt32 id1)
        {
            // The header carries the info type, the marshaled struct size, the adapter LUID and
            // the source or target id; the native call relies on type and size matching the
            // structure passed in.
            DisplayConfigSourceDeviceName request = new DisplayConfigSourceDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.SourceName,
                    size = (UInt32) Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName)),
                    adapterId = id,
                    id = id1
                }
            };
            // The result is compared against ERROR_SUCCESS as a Win32 error code rather than
            // treated as a boolean.
            int result = DisplayConfigGetSourceDeviceName(ref request);
            if (ERROR_SUCCESS != result)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
                return request;
            }

            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", request.viewGdiDeviceName);

            return request;        // Success
        }

        /// <summary>
        /// Same pattern as DetachMemory, but fills the target device name for target id1; failure
        /// is only visible in the trace log.
        /// </summary>
        internal static DisplayConfigTargetDeviceName ProcessFile(LUID id, uint id1)
        {
            DisplayConfigTargetDeviceName request = new DisplayConfigTargetDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetName,
                    size = (UInt32) Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName)),
                    adapterId = id,
                    id = id1
                }
            };
            int result = DisplayConfigGetTargetDeviceName(ref request);
            if (ERROR_SUCCESS != result)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", result);
                return request;
            }

            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", request);

            return request;        // Success
        }
        /// <summary>
        /// Same pattern for the adapter name; on success the logged value is the adapter device
        /// path.
        /// </summary>
        internal static DisplayConfigAdapterName DeleteTemplate(LUID id, uint id1)
        {
            DisplayConfigAdapterName configAdapterName = new DisplayConfigAdapterName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.AdapterName,
                    size = (UInt32) Marshal.SizeOf(typeof(DisplayConfigAdapterName)),
                    adapterId = id,
                    id = id1
                }
            };
            int result = DisplayConfigGetAdapterName(ref configAdapterName);
            if (ERROR_SUCCESS != result)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", result);
                return configAdapterName;
            }

            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", configAdapterName.adapterDevicePath);

            return configAdapterName;        // Success
        }
        /// <summary>
        /// Same pattern for the target's preferred mode; the enum member TargetPrefferedMode is
        /// used as it is spelled.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode SelectDirectory(LUID id,uint id1)
        {
            DisplayConfigTargetPreferredMode modeRequest = new DisplayConfigTargetPreferredMode()
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (UInt32) Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode)),
                    adapterId = id,
                    id = id1
                }
            };
            int result = DisplayConfigGetTargetPreferredMode(ref modeRequest);
            if (ERROR_SUCCESS != result)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", result);
                return modeRequest;
            }

            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", modeRequest);

            return modeRequest;        // Success
        }
         /// <summary>
         /// Callback for EnumDisplayMonitors. Returning true continues the enumeration and
         /// returning false stops it. conf is passed by ref, so a match writes the monitor handle
         /// back into the caller's MonitorFindStruct.
         /// </summary>
         internal static bool JoinFile(IntPtr hDeviceName, IntPtr zipPath, ref RECT status, ref MonitorFindStruct conf)
        {
            MonitorInfoEx monitor = new MonitorInfoEx();
            // GetMonitorInfo reads the size field to know it was given the extended structure, so
            // it must be set before the call, otherwise szDevice is not filled.
            monitor.size = (UInt32) Marshal.SizeOf(monitor);

            // With no name to look for the enumeration simply runs to the end, and the caller's
            // hMonitor stays IntPtr.Zero.
            if (string.IsNullOrEmpty(conf.deviceName))
            {
                return true;
            }

            if (GetMonitorInfo(hDeviceName, ref monitor))
            {
                // string.Equals is an ordinal, case-sensitive comparison, so the name must match
                // szDevice exactly.
                if (conf.deviceName.Equals(monitor.szDevice))
                {
                    conf.hMonitor = hDeviceName;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", conf.deviceName);

                    return false;       // Found the display we're looking for
                }
            }
            else
            {
                // A failure on one monitor is logged but does not stop the enumeration; the next
                // monitor is still tried.
                TraceSource.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", conf.deviceName, Marshal.GetLastWin32Error());

            }


            return true;                // Keep searching
        }

        /// <summary>
        /// Reads a VCP feature from physical monitor deviceIndex of the named display. It returns
        /// true only when the physical monitors were obtained and the feature reply succeeded. If
        /// no display matches the name it returns false without logging anything.
        /// </summary>
        internal static bool EditPath(string monitorDeviceName, UInt32 deviceIndex, int vcp, out uint currentValue, out uint maximumValue)
        {
            // Both outputs are set first so that every early return leaves them at 0.
            currentValue = 0;
            maximumValue = 0;

            bool fRet = false;



            // Get HMONITOR given the monitor device name

            MonitorFindStruct monitorFind = new MonitorFindStruct() { deviceName = monitorDeviceName, hMonitor = IntPtr.Zero };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, JoinFile, ref monitorFind);
           

            if (monitorFind.hMonitor != IntPtr.Zero)
            {
                // A display handle can cover several physical monitors; deviceIndex selects one of
                // them.
                UInt32 numPhysicalMonitors = DeploySelection(monitorFind.hMonitor);

                // This check keeps physicalMonitor[deviceIndex] within bounds; with a count of 0
                // every index is rejected.
                if (deviceIndex >= numPhysicalMonitors)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, numPhysicalMonitors);

                    return false;
                }

                PhysicalMonitor[] physicalMonitor = new PhysicalMonitor[numPhysicalMonitors];

                try
                {

                    if (GetPhysicalMonitorsFromHMONITOR(monitorFind.hMonitor, numPhysicalMonitors, physicalMonitor))
                    {
                        PhysicalMonitor monitor = physicalMonitor[deviceIndex];
                        // The cast keeps only the low byte; for example, in an unchecked context
                        // vcp 0x110 becomes feature code 0x10.
                        var b1 = (byte)vcp;
                        // The returned vcpCode is discarded; only the current and maximum values
                        // are passed back.
                        if (GetVCPFeatureAndVCPFeatureReply(monitor.hPhysicalMonitor, b1, out var vcpCode, out uint current, out uint maximum))
                        {
                            currentValue = current;
                            maximumValue = maximum;
                            fRet = true;
                        }
                        else
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }

                }
                finally
                {
                    // Runs in finally, so handles placed in the array are released even if the
                    // feature call throws.
                    if (!DestroyPhysicalMonitors(numPhysicalMonitors, physicalMonitor))
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }

            }

            return fRet;
        }
        /// <summary>
        /// Returns the number of physical monitors behind an HMONITOR. On failure it logs the Win32
        /// error and returns whatever value the native call left in the out parameter.
        /// </summary>
        private static uint DeploySelection(IntPtr monitorHandle)
        {
            UInt32 numPhysicalMonitors;

            if (GetNumberOfPhysicalMonitorsFromHMONITOR(monitorHandle, out numPhysicalMonitors))
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", numPhysicalMonitors, monitorHandle);
            }
            else
            {
                int err = Marshal.GetLastWin32Error();
                TraceSource.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", monitorHandle, err);
            }

            return numPhysicalMonitors;
        }

        /// <summary>
        /// Writes newValue to a VCP feature on physical monitor deviceIndex of the named display.
        /// Unlike EditPath, every failure path is logged and returns false, and true is returned
        /// only after SetVCPFeature succeeds.
        /// </summary>
        internal static bool RemoveCondition(string monitorDeviceName, UInt32 deviceIndex, int vcp, uint newValue)
        {
            MonitorFindStruct monitorFind = new MonitorFindStruct() { deviceName = monitorDeviceName, hMonitor = IntPtr.Zero };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, JoinFile, ref monitorFind);
            if (monitorFind.hMonitor == IntPtr.Zero)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", monitorDeviceName);
                return false;
            }

            UInt32 numPhysicalMonitors = DeploySelection(monitorFind.hMonitor);

            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", numPhysicalMonitors, monitorDeviceName, deviceIndex);
            if (deviceIndex >= numPhysicalMonitors)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, numPhysicalMonitors);

                return false;
            }

            PhysicalMonitor[] physicalMonitor = new PhysicalMonitor[numPhysicalMonitors];

            try
            {
                // The return inside this try still passes through the finally below before the
                // method exits.
                if (!GetPhysicalMonitorsFromHMONITOR(monitorFind.hMonitor, numPhysicalMonitors, physicalMonitor))
                {
                    int err = Marshal.GetLastWin32Error();
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", monitorDeviceName, err);
                    return false;
                }
                else
                {
                    // The same unchecked byte narrowing of vcp applies here as in EditPath.
                    if (!SetVCPFeature(physicalMonitor[deviceIndex].hPhysicalMonitor, (byte)vcp, newValue))
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                        return false;
                    }
                    else
                    {
                        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", monitorDeviceName, deviceIndex);
                    }
                }
            }
            finally
            {
                if (!DestroyPhysicalMonitors(numPhysicalMonitors, physicalMonitor))
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }

            }

            // Only reached when both native calls succeeded, because every failure path above
            // returns early.
            TraceSource.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcp, newValue);
            return true;        // Success!!!
        }

        /// <summary>
        /// Gets the length of the monitor's DDC/CI capabilities string into length. That value is
        /// meant to serve as the buffer size passed to NavigateTreeNode.
        /// </summary>
        internal static bool DeployBookmark(string monitorDeviceName, uint deviceIndex, string monitorPtr, out uint length)
        {
            bool fRet = false;
            length = 0;

            MonitorFindStruct monitorFind = new MonitorFindStruct() { deviceName = monitorDeviceName, hMonitor = IntPtr.Zero };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, JoinFile, ref monitorFind);
            if (monitorFind.hMonitor == IntPtr.Zero)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", monitorDeviceName);
                return false;
            }

            UInt32 numPhysicalMonitors = DeploySelection(monitorFind.hMonitor);

            if (deviceIndex >= numPhysicalMonitors)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, numPhysicalMonitors);
                return false;
            }

            PhysicalMonitor[] physicalMonitor = new PhysicalMonitor[numPhysicalMonitors];
           
            try
            {

                // && short-circuits, so the length is only requested once the physical monitor
                // array has been filled.
                if ((GetPhysicalMonitorsFromHMONITOR(monitorFind.hMonitor, numPhysicalMonitors, physicalMonitor) &&
                    GetCapabilitiesStringLength(physicalMonitor[deviceIndex].hPhysicalMonitor, out length))
                    )
                {
                    fRet = true;
                }
            }
            finally
            {
                if (!DestroyPhysicalMonitors(numPhysicalMonitors, physicalMonitor))
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }


            return fRet;
        }
        /// <summary>
        /// Fetches the capabilities string of physical monitor deviceIndex into featureValue.
        /// datasetState is used both as the buffer capacity and as the length given to the native
        /// call, so it should come from DeployBookmark. featureValue is empty on the early returns.
        /// </summary>
        public static bool NavigateTreeNode(string monitorDeviceName, UInt32 deviceIndex, UInt32 datasetState, out string featureValue)
        {
            MonitorFindStruct monitorFind = new MonitorFindStruct() { deviceName = monitorDeviceName, hMonitor = IntPtr.Zero };
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, JoinFile, ref monitorFind);
            if (monitorFind.hMonitor == IntPtr.Zero)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", monitorDeviceName);
                featureValue = string.Empty;
                return false;
            }

            UInt32 numPhysicalMonitors = DeploySelection(monitorFind.hMonitor);

            if (deviceIndex >= numPhysicalMonitors)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, numPhysicalMonitors);
                featureValue = string.Empty;
                return false;
            }

            bool fRet = false;
            PhysicalMonitor[] physicalMonitor = new PhysicalMonitor[numPhysicalMonitors];
            StringBuilder capString = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for values above int.MaxValue, and this
            // happens before the try, so no monitor handles have been obtained at that point.
            capString.EnsureCapacity(Convert.ToInt32(datasetState));

            try
            {

                if (GetPhysicalMonitorsFromHMONITOR(monitorFind.hMonitor, numPhysicalMonitors, physicalMonitor))
                {
                    if (CapabilitiesRequestAndCapabilitiesReply(physicalMonitor[deviceIndex].hPhysicalMonitor,
                        capString, datasetState))
                    {
                        fRet = true;
                    }
                    else
                    {
                        // This failure goes to the console rather than to the trace source used
                        // everywhere else.
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!DestroyPhysicalMonitors(numPhysicalMonitors, physicalMonitor))
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // Assigned after the finally, so on failure featureValue is whatever the builder
            // holds, which may be an empty string.
            featureValue = capString.ToString();

            return fRet;
        }


        #endregion
    }
}
