/*
 * Wraps Win32 display-configuration queries and DDC/CI monitor-control calls for one named
 * display, logging each failure to a shared trace source. The four DisplayConfig query methods
 * fill a request header with a type tag, the struct's marshalled size, the adapter LUID and an id,
 * pass the struct by ref, and return it whether or not the call succeeded. The VCP methods share
 * one sequence: enumerate monitors with AllocateBookmark as the callback to find the HMONITOR
 * whose device name matches, count its physical monitors with OrderToolbar, check the requested
 * index against that count, and fill a physical-monitor array. They then make the single feature
 * or capabilities call and release the array's handles in a finally block.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using static PRIRORA.ScreenConfigurationLib.Win32API;

namespace PRIRORA.ScreenConfigurationLib
{
    internal static class SelectionListMethodTree
    {
        /// <summary>
        /// Shared by every method here. Several parameters are also named outputCollection and hide
        /// this field inside method bodies, which is why each trace call qualifies it with the
        /// class name.
        /// </summary>
        static readonly SeverityTraceSource outputCollection = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);

        /// <summary>
        /// Returns the number of physical monitors behind an HMONITOR. Callers use it both as the
        /// array length and as the exclusive upper bound for the physical index. On failure, the
        /// returned value is whatever the API left in the out parameter. If that count is 0, every
        /// index fails the callers' range check.
        /// </summary>
        private static uint OrderToolbar(IntPtr outputCollection)
        {
            if (GetNumberOfPhysicalMonitorsFromHMONITOR(outputCollection, out uint logCollection))
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Information, 0,
                            "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", logCollection, outputCollection.ToString());
            }
            else
            {
                // The last Win32 error is read into a local before tracing, so the trace call
                // cannot change it first.
                var networkType = Marshal.GetLastWin32Error();
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                    "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", outputCollection.ToString(), networkType);
            }
            return logCollection;
        }

        /// <summary>
        /// Looks up the source (GDI view) device name for a source id on an adapter. The returned
        /// struct carries no status, so on failure the caller gets the struct with only its header
        /// filled by this code and only the log records the error code.
        /// </summary>
        internal static DisplayConfigSourceDeviceName PublishLine(LUID outputCollection, uint childWrapper )
        {
            // get the name of the source device 

            var fragment = new DisplayConfigSourceDeviceName();
            fragment.header.type = DisplayConfigDeviceInfoType.SourceName;
            // The size field must match the marshalled layout of the exact struct type so the API
            // knows how much it may write. Each query method computes it from its own type.
            fragment.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName));
            fragment.header.adapterId = outputCollection;
            fragment.header.id = childWrapper;
            var subExpression = fragment;
            // The API writes its result into the ref local, and the method returns that local.
            var substrateDocuments = DisplayConfigGetSourceDeviceName(ref subExpression);
            if (ERROR_SUCCESS != substrateDocuments)
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                    "Error in GetSourceDeviceName error code {0}", substrateDocuments);
            }
            else
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}",
                    subExpression.viewGdiDeviceName);
            }
            return subExpression;
        }

        /// <summary>
        /// Same request pattern as PublishLine, but it asks for the target (monitor) name of a
        /// target id. Success is logged using the struct's own string form.
        /// </summary>
        internal static DisplayConfigTargetDeviceName RebuildServer( Win32API.LUID outputCollection,  uint childWrapper)
        {
            var fragment = new DisplayConfigTargetDeviceName();
            fragment.header.type = DisplayConfigDeviceInfoType.TargetName;
            fragment.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
            fragment.header.adapterId = outputCollection;
            fragment.header.id = childWrapper;
            var subExpression = fragment;
            var substrateDocuments = DisplayConfigGetTargetDeviceName(ref subExpression);
            if (ERROR_SUCCESS != substrateDocuments)
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", substrateDocuments);
            }
            else
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", subExpression);
            }
            return subExpression;
        }
        /// <summary>
        /// Same request pattern, but it asks for the adapter's device path. The id is placed in the
        /// header along with the adapter LUID.
        /// </summary>
        internal static DisplayConfigAdapterName CheckDatabase(LUID outputCollection, uint childWrapper)
        {
            var fragment = new DisplayConfigAdapterName();
            fragment.header.type = DisplayConfigDeviceInfoType.AdapterName;
            fragment.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName));
            fragment.header.adapterId = outputCollection;
            fragment.header.id = childWrapper;
            var subExpression = fragment;
            var substrateDocuments = DisplayConfigGetAdapterName(ref subExpression);
            if (ERROR_SUCCESS != substrateDocuments)
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                    "Error in GetAdapterName error code {0}", substrateDocuments);
            }
            else
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}",
                    subExpression.adapterDevicePath);
            }
            return subExpression;
        }
        /// <summary>
        /// Same request pattern, but it asks for the preferred mode of a target id. Failures are
        /// logged under the name GetPreferredMode.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode SelectDockingPane(LUID outputCollection,  uint childWrapper)
        {
            var fragment = new DisplayConfigTargetPreferredMode();
            fragment.header.type = DisplayConfigDeviceInfoType.TargetPrefferedMode;
            fragment.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode));
            fragment.header.adapterId = outputCollection;
            fragment.header.id = childWrapper;
            var subExpression = fragment;
            var substrateDocuments = DisplayConfigGetTargetPreferredMode(ref subExpression);
            if (ERROR_SUCCESS != substrateDocuments)
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                    "Error in GetPreferredMode error code {0}", substrateDocuments);
            }
            else
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", subExpression);
            }
            return subExpression;
        }
        /// <summary>
        /// Callback for EnumDisplayMonitors, with the matching state passed by ref. Returning true
        /// continues the enumeration and returning false stops it. On a match, the handle is stored
        /// in the state. Callers check whether hMonitor is still zero to tell whether a monitor was
        /// found.
        /// </summary>
        internal static bool AllocateBookmark(IntPtr outputCollection, IntPtr childWrapper, ref Win32API.RECT previousLine, ref MonitorFindStruct logCollection)
        {
            // The size field must be set before GetMonitorInfo so the API fills the extended form,
            // which includes the szDevice name compared below.
            var cancelDisposed = new Win32API.MonitorInfoEx
            {
                size = (uint)Marshal.SizeOf(new Win32API.MonitorInfoEx())
            };
            // With no name to match, enumeration runs to the end without any GetMonitorInfo call,
            // so hMonitor stays zero and every caller treats the lookup as failed.
            if (string.IsNullOrEmpty(logCollection.deviceName))
            {
                return true;
            }
            if (Win32API.GetMonitorInfo(outputCollection, ref cancelDisposed))
            {
                // string.Equals(string) is an ordinal, case-sensitive comparison, so the name must
                // match the szDevice text exactly.
                if (logCollection.deviceName.Equals(cancelDisposed.szDevice))
                {
                    logCollection.hMonitor = outputCollection;
                    SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Verbose, 0,
                        "MonitorEnumFindProc found monitor: {0}", logCollection.deviceName);
                    return false;
                }
            }
            else
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                     "MonitorEnumFindProc failed to find screen {0}: code {1}", logCollection.deviceName, Marshal.GetLastWin32Error());
            }
            // A name mismatch or a failed GetMonitorInfo both let enumeration go on to the next
            // monitor.
            return true;
        }

        /// <summary>
        /// Reads one VCP feature from the physical monitor at index childWrapper of the named
        /// display. The out values receive the current and maximum values of the reply. Both are 0
        /// and the result is false unless the reply succeeds. Unlike the other VCP methods, it does
        /// not log when no monitor matches the name.
        /// </summary>
        internal static bool DisconnectBitmap(string outputCollection, uint childWrapper, int previousLine, out uint logCollection, out uint cancelDisposed)
        {
            logCollection = 0;
            cancelDisposed = 0;
            var arrangementIndices = false;
            var logEntries =
                new MonitorFindStruct
                {
                    deviceName = outputCollection,
                    hMonitor = IntPtr.Zero
                };
            Win32API.EnumDisplayMonitors(new IntPtr(0), new IntPtr(0), AllocateBookmark, ref logEntries);
            if (logEntries.hMonitor != IntPtr.Zero)
            {
                var networkPayload = OrderToolbar(logEntries.hMonitor);
                // The index is zero-based and must be below the count. For example, with 2
                // physical monitors, index 2 is rejected and indices 0 and 1 go ahead.
                if (childWrapper >= networkPayload)
                {
                    SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                        "GetVCPParameter has invalid deviceIndex {0} {1}", childWrapper, networkPayload);
                    return false;
                }
                var physicalData = new Win32API.PhysicalMonitor[networkPayload];
                try
                {
                    // If filling the array fails, nothing is logged here and the method returns
                    // false.
                    if (Win32API.GetPhysicalMonitorsFromHMONITOR(logEntries.hMonitor, networkPayload, physicalData))
                    {
                        var physicalMonitor = physicalData[childWrapper];
                        // The feature code is narrowed to a byte without overflow checking, so
                        // only its low 8 bits are sent. For example, 272 (0x110) becomes 16
                        // (0x10), and -1 becomes 255.
                        var digitOffsets = previousLine;
                        if (Win32API.GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, (byte)digitOffsets,
                            out VirtualControlPanelType vcPanelType, out uint latest, out uint lastProperty))
                        {
                            logCollection = latest;
                            cancelDisposed = lastProperty;
                            arrangementIndices = true;
                        }
                        else
                        {
                            SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                                   "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // The finally block runs on every exit once the array exists, including the
                    // early false result when the array could not be filled.
                    if (!Win32API.DestroyPhysicalMonitors(networkPayload, physicalData))
                    {
                        SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                            "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }
            return arrangementIndices;
        }

        /// <summary>
        /// Writes the value logCollection to VCP feature code previousLine on the physical monitor
        /// at index childWrapper of the named display. It returns true only when the monitor is
        /// found, the index is in range, the array is filled and SetVCPFeature succeeds.
        /// </summary>
        internal static bool CopyConnection(string outputCollection, uint childWrapper, int previousLine, uint logCollection)
        {
            var logEntries =
                new MonitorFindStruct
                {
                    deviceName = outputCollection,
                    hMonitor = IntPtr.Zero
                };
            Win32API.EnumDisplayMonitors(new IntPtr(0), new IntPtr(0), AllocateBookmark, ref logEntries);
            if (logEntries.hMonitor == IntPtr.Zero)
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                    "SetVCPParameter failed: Unable to get handle to monitor for {0}", outputCollection);
                return false;
            }
            // The count bounds the index check and also sizes the array that the finally block
            // releases.
            var networkPayload = OrderToolbar(logEntries.hMonitor);
           
            SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Verbose, 0,
                "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", networkPayload, outputCollection, childWrapper);
            if (childWrapper >= networkPayload)
            {
                 SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                     "SetVCPParameter has invalid deviceIndex {0} {1}", childWrapper, networkPayload);
                return false;
            }

            var physicalData = new Win32API.PhysicalMonitor[networkPayload];
            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(logEntries.hMonitor, networkPayload, physicalData))
                {
                    var networkType = Marshal.GetLastWin32Error();
                    SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                        "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", outputCollection, networkType);
                    // These returns from inside try still run the finally block, so the handles
                    // are released before false reaches the caller.
                    return false;
                }
                // As in DisconnectBitmap, the code is truncated to its low byte before it is sent.
                if (Win32API.SetVCPFeature(physicalData[childWrapper].hPhysicalMonitor, (byte)previousLine, logCollection) == false)
                {
                    SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                        "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Verbose, 0,
                    "SetVCPParameter success for device {0} index {1}", outputCollection, childWrapper);
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(networkPayload, physicalData))
                {
                    SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                        "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // This point is reached only on the success path, because every failure inside the try
            // has already returned.
            SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Information, 0,
                "SetVCPParameter success: set param {0} to {1}", previousLine, logCollection);
            return true;

        }

        /// <summary>
        /// Gets the length of the monitor's capabilities string into logCollection. The length is
        /// set to 0 first, so every early return leaves it defined.
        /// </summary>
        internal static bool JoinView(string outputCollection, uint childWrapper, string previousLine, out uint logCollection)
        {
            var arrangementIndices = false;
            logCollection = 0;
            var logEntries =
                new MonitorFindStruct
                {
                    deviceName = outputCollection,
                    hMonitor = IntPtr.Zero
                };
            Win32API.EnumDisplayMonitors(new IntPtr(0), new IntPtr(0), AllocateBookmark, ref logEntries);
            if (logEntries.hMonitor == IntPtr.Zero)
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                    "GetCapabilitiesStringLength has invalid monitor handle for {0}", outputCollection);
                return false;
            }
            var networkPayload = OrderToolbar(logEntries.hMonitor);
            if (childWrapper >= networkPayload)
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                    "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", childWrapper, networkPayload);
                return false;
            }
            var physicalData = new Win32API.PhysicalMonitor[networkPayload];
            try
            {
                // The && short-circuits, so the length is queried only after the array has been
                // filled. A failure at either step returns false without a log entry of its own.
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(logEntries.hMonitor, networkPayload, physicalData)
                && Win32API.GetCapabilitiesStringLength(physicalData[childWrapper].hPhysicalMonitor, out logCollection))
                {
                    arrangementIndices = true;
                }
            }
            finally
            {
                if (!Win32API.DestroyPhysicalMonitors(networkPayload, physicalData))
                {
                    SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                        "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            return arrangementIndices;
        }

        /// <summary>
        /// Fetches the capabilities string of the physical monitor at index childWrapper.
        /// previousLine sets both the builder's capacity and the length passed to the API, for
        /// example a length reported by JoinView. On the early returns, the output is the empty
        /// string.
        /// </summary>
        public static bool DisableDirectory(string outputCollection, uint childWrapper, uint previousLine, out string logCollection)
        {
            var logEntries =
                new MonitorFindStruct
                {
                    deviceName = outputCollection,
                    hMonitor = IntPtr.Zero
                };
            Win32API.EnumDisplayMonitors(new IntPtr(0), new IntPtr(0), AllocateBookmark, ref logEntries);
            if (logEntries.hMonitor == IntPtr.Zero)
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                    "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", outputCollection);
                logCollection = string.Empty;
                return false;
            }
            var networkPayload = OrderToolbar(logEntries.hMonitor);
            if (childWrapper >= networkPayload)
            {
                SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                    "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", childWrapper, networkPayload);
                logCollection = string.Empty;
                return false;
            }
            var arrangementIndices = false;
            var physicalData = new Win32API.PhysicalMonitor[networkPayload];
            var latest = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for lengths above int.MaxValue. This
            // happens before the try, so no monitor handles have been obtained yet.
            latest.EnsureCapacity(Convert.ToInt32(previousLine));
            try
            {
                if (Win32API.GetPhysicalMonitorsFromHMONITOR(logEntries.hMonitor, networkPayload, physicalData)
                    )
                {
                    if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physicalData[childWrapper].hPhysicalMonitor, latest, previousLine))
                    {
                        arrangementIndices = true;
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
                if (!Win32API.DestroyPhysicalMonitors(networkPayload, physicalData))
                {
                    SelectionListMethodTree.outputCollection.TraceEvent(TraceEventType.Error, 0,
                        "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // The string is taken after the handles are released. On failure it holds whatever the
            // builder contains, which can be empty.
            logCollection = latest.ToString();
            return arrangementIndices;
        }
    }
}
