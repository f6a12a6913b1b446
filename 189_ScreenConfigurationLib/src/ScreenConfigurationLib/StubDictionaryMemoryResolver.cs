/*
 * Wraps Win32 display-configuration queries and DDC/CI monitor control, logging each failure to
 * one shared trace source. Four helpers fill a DisplayConfig request header (kind, struct size,
 * adapter LUID, source or target id), pass it by ref to the matching query and hand the struct
 * back. The VCP read, VCP write, capabilities-length and capabilities-string methods all follow
 * the same sequence. They enumerate monitors with ExtractComponent as the callback to turn a GDI
 * device name into an HMONITOR, count its physical monitors with JoinVector, check the index,
 * fetch the physical-monitor array, make one DDC/CI call on the selected entry, and release the
 * array in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using PRIRORA.ScreenConfigurationLib;
using static PRIRORA.ScreenConfigurationLib.Win32API;
using PRIRORA.Severity;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// Every method's first parameter is also named previousKeywords and hides the static field, so
    /// each trace call names the field through the class to reach the logger rather than the
    /// argument.
    /// </summary>
    static class StubDictionaryMemoryResolver
    {
        /// <summary>
        /// Shared logger for every Win32 call in this class, created with SourceLevels.Warning.
        /// </summary>
        static readonly SeverityTraceSource previousKeywords = new SeverityTraceSource("Win32Calls", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        /// Looks up the GDI source name for an adapter and source id. Failure is logged but not
        /// signalled: either way the caller gets the struct, so on error only the header fields set
        /// here are filled.
        /// </summary>
        internal static DisplayConfigSourceDeviceName JoinDirectory(LUID previousKeywords, uint urlInstance)
        {
            int resultCode;

            // The size field must equal the marshalled size of the whole struct; the query uses it
            // to tell which request kind the buffer holds.
            DisplayConfigSourceDeviceName sourceName = new DisplayConfigSourceDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.SourceName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName)),
                    adapterId = previousKeywords,
                    id = urlInstance,
                }
            };

            // The struct goes by ref so the query can write the name fields into the same buffer
            // it reads the header from.
            resultCode = DisplayConfigGetSourceDeviceName(ref sourceName);
            if (ERROR_SUCCESS != resultCode)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", resultCode);
                // Returning the struct rather than throwing leaves callers to spot failure from
                // the empty name fields.
                return sourceName;
            }

            StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", sourceName.viewGdiDeviceName);

            return sourceName;
        }

        /// <summary>
        /// Same request pattern as JoinDirectory, but for target (monitor) names; on failure the
        /// returned struct again carries only the header set here.
        /// </summary>
        internal static DisplayConfigTargetDeviceName LoadEditor(LUID previousKeywords, uint urlInstance)
        {
            int resultCode;

            var deviceName = new DisplayConfigTargetDeviceName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName)),
                    adapterId = previousKeywords,
                    id = urlInstance,
                }
            };

            // On success the target name fields are filled in place; the whole struct is then
            // passed to the verbose trace.
            resultCode = DisplayConfigGetTargetDeviceName(ref deviceName);
            if (ERROR_SUCCESS != resultCode)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", resultCode);
                return deviceName;
            }

            StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", deviceName);

            return deviceName;
        }

        /// <summary>
        /// Same pattern for the adapter's device path; the id is copied into the header as given.
        /// </summary>
        internal static DisplayConfigAdapterName CopyResource(LUID previousKeywords, uint urlInstance)
        {
            int resultCode;

            var adapterName = new DisplayConfigAdapterName
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.AdapterName,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName)),
                    adapterId = previousKeywords,
                    id = urlInstance,
                }
            };

            resultCode = DisplayConfigGetAdapterName(ref adapterName);
            if (ERROR_SUCCESS != resultCode)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", resultCode);
                return adapterName;
            }

            StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapterName.adapterDevicePath);

            return adapterName;
        }

        /// <summary>
        /// Same pattern for a target's preferred mode; the returned struct is logged whole on
        /// success and returned unchanged, header only, on failure.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode CheckPath(LUID previousKeywords, uint urlInstance)
        {
            int resultCode;

            var preferredMode = new DisplayConfigTargetPreferredMode
            {
                header =
                {
                    type = DisplayConfigDeviceInfoType.TargetPrefferedMode,
                    size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode)),
                    adapterId = previousKeywords,
                    id = urlInstance,
                }
            };

            resultCode = DisplayConfigGetTargetPreferredMode(ref preferredMode);
            if (ERROR_SUCCESS != resultCode)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", resultCode);
                return preferredMode;
            }

            StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);

            return preferredMode;
        }

        /// <summary>
        /// EnumDisplayMonitors callback, given the monitor handle, a device-context handle, the
        /// monitor rectangle and the caller's search struct by ref. Returning true asks for the
        /// next monitor; returning false stops the enumeration once a match is stored in hMonitor.
        /// </summary>
        internal static bool ExtractComponent(IntPtr previousKeywords, IntPtr urlInstance, ref RECT generatorCache, ref MonitorFindStruct lastUri)
        {
            // GetMonitorInfo reads the size field to know it may fill the extended form that
            // includes szDevice.
            var info = new MonitorInfoEx
            {
                size = (uint)Marshal.SizeOf<MonitorInfoEx>(new MonitorInfoEx())
            };

            // if no device specified, we're hunting for a new entry; continue
            if (string.IsNullOrEmpty(lastUri.deviceName))
            {
                // With no name to match, every monitor is skipped, so hMonitor stays IntPtr.Zero
                // and callers treat this as not found.
                return true;
            }

            //get info on the monitor we're currently checking
            if (GetMonitorInfo(previousKeywords, ref info))
            {
                // if it's the one we're looking for, note it down and stop searching
                if (lastUri.deviceName.Equals(info.szDevice))
                {
                    // Storing the handle in the ref struct is the only way the match reaches the
                    // caller, which tests hMonitor against IntPtr.Zero after enumerating.
                    lastUri.hMonitor = previousKeywords;
                    StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", lastUri.deviceName);
                    // The name comparison is ordinal and case-sensitive, so the device name must
                    // be spelled exactly as GetMonitorInfo reports it.
                    return false;
                }
            }
            else
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", lastUri.deviceName, Marshal.GetLastWin32Error());
            }

            // otherwise, continue with the next display
            return true;
        }

        /// <summary>
        /// Reads one VCP feature from the physical monitor at index urlInstance behind a GDI device
        /// name. It returns true only when the read succeeds; both out values start at 0 and stay 0
        /// on any failure.
        /// </summary>
        internal static bool ListProcess(string previousKeywords, uint urlInstance, int generatorCache, out uint lastUri, out uint childSession)
        {
            lastUri = 0;
            childSession = 0;
            bool builder = false;
            // The search struct starts with a zero handle so the check after enumeration can tell
            // whether ExtractComponent found a match.
            var aWithRun = new MonitorFindStruct { deviceName = previousKeywords, hMonitor = IntPtr.Zero };

            // for each display, call our callback
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, ExtractComponent, ref aWithRun);

            // Unlike the other VCP methods, a monitor that is not found skips everything here and
            // returns false without a log entry.
            if (aWithRun.hMonitor != IntPtr.Zero)
            {
                uint builder1 = JoinVector(aWithRun.hMonitor);

                // The index is zero-based: with 2 physical monitors, indexes 0 and 1 pass and 2 is
                // rejected. A count of 0 rejects every index, so the array code below never runs
                // with an empty array.
                if (urlInstance >= builder1)
                {
                    StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", urlInstance, builder1);
                    return false;
                }

                // The array is sized to the reported count because the fetch call is told that
                // same count.
                var componentStream = new PhysicalMonitor[builder1];

                try
                {
                    // If this fetch fails, nothing is read and builder stays false, but the
                    // finally block still runs.
                    if (GetPhysicalMonitorsFromHMONITOR(aWithRun.hMonitor, builder1, componentStream))
                    {
                        var target = componentStream[urlInstance];

                        // The feature code is cast to byte, which keeps only the low 8 bits: 0x110
                        // becomes 0x10. In the Windows API the outs after the code type are the
                        // current value and then the maximum, copied here into lastUri and
                        // childSession.
                        if (GetVCPFeatureAndVCPFeatureReply(target.hPhysicalMonitor, (byte)generatorCache, out var construct, out var distDirectory, out var childSeeking))
                        {
                            lastUri = distDirectory;
                            childSession = childSeeking;
                            builder = true;
                        }
                        else
                        {
                            StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                        }
                    }
                }
                finally
                {
                    // Runs on every path once the array exists, including a failed fetch and any
                    // exception, so physical-monitor handles are always released after use.
                    if (!DestroyPhysicalMonitors(builder1, componentStream))
                    {
                        StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                    }
                }
            }

            // Carries the result of the feature read; any earlier failure leaves it false.
            return builder;
        }

        /// <summary>
        /// Returns how many physical monitors sit behind one HMONITOR, logging success at
        /// Information level and failure with the Win32 error code.
        /// </summary>
        static uint JoinVector(IntPtr previousKeywords)
        {
            uint builder;
            // It's documented that monitors > 1 requires Windows 8.1
            if (GetNumberOfPhysicalMonitorsFromHMONITOR(previousKeywords, out builder))
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", builder, previousKeywords);
            }
            else
            {
                var genericSerializationDebt = Marshal.GetLastWin32Error();
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", previousKeywords, genericSerializationDebt);
            }

            // Whatever the API wrote to the out value comes back on failure too; callers rely only
            // on their index check against it.
            return builder;
        }

        /// <summary>
        /// Writes value lastUri to VCP feature code generatorCache on the physical monitor at index
        /// urlInstance. It returns false on a missing monitor, an out-of-range index, a failed
        /// fetch or a failed write, and logs each case.
        /// </summary>
        internal static bool ListConnection(string previousKeywords, uint urlInstance, int generatorCache, uint lastUri)
        {
            var aWithRun = new MonitorFindStruct { deviceName = previousKeywords, hMonitor = IntPtr.Zero };

            // for each display, call our callback
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, ExtractComponent, ref aWithRun);

            // A zero handle means ExtractComponent matched no monitor, including when the device
            // name was empty.
            if (aWithRun.hMonitor == IntPtr.Zero)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", previousKeywords);
                return false;
            }

            uint builder = JoinVector(aWithRun.hMonitor);
            StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", builder, previousKeywords, urlInstance);
            // Same zero-based bound as the read: the index must be below the count, so a count of
            // 0 rejects every index.
            if (urlInstance >= builder)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", urlInstance, builder);
                return false;
            }
            var componentStream = new PhysicalMonitor[builder];

            // The early returns inside this try still pass through the finally, so the array is
            // destroyed before false is returned.
            try
            {
                if (!Win32API.GetPhysicalMonitorsFromHMONITOR(aWithRun.hMonitor, builder, componentStream))
                {
                    int resultCode = Marshal.GetLastWin32Error();
                    StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", previousKeywords, resultCode);
                    return false;
                }

                // The feature code is truncated to its low byte as in ListProcess; the value is
                // passed through unchanged as a uint.
                if (!SetVCPFeature(componentStream[urlInstance].hPhysicalMonitor, (byte)generatorCache, lastUri))
                {
                    StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                    return false;
                }

                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", previousKeywords, urlInstance);
            }
            finally
            {
                // Handle release failure is only logged; it does not change the method's return
                // value.
                if (!DestroyPhysicalMonitors(builder, componentStream))
                {
                    StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Reached only after a successful write, since every failure path inside the try has
            // already returned.
            StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", generatorCache, lastUri);
            return true;
        }

        /// <summary>
        /// Gets the length of the capabilities string for the physical monitor at index
        /// urlInstance. The length is written to lastUri, which stays 0 if the monitor array cannot
        /// be fetched.
        /// </summary>
        internal static bool RebuildControl(string previousKeywords, uint urlInstance, string generatorCache, out uint lastUri)
        {
            bool builder = false;
            lastUri = 0;

            var aWithRun = new MonitorFindStruct { deviceName = previousKeywords, hMonitor = IntPtr.Zero };

            // for each display, call our callback
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, ExtractComponent, ref aWithRun);

            if (aWithRun.hMonitor == IntPtr.Zero)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", previousKeywords);
                return false;
            }

            uint builder1 = JoinVector(aWithRun.hMonitor);

            if (urlInstance >= builder1)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", urlInstance, builder1);
                return false;
            }

            var componentStream = new PhysicalMonitor[builder1];

            try
            {
                // The && stops the length query from running when the array fetch fails, so the
                // query never sees an unfilled handle.
                if (GetPhysicalMonitorsFromHMONITOR(aWithRun.hMonitor, builder1, componentStream) &&
                    GetCapabilitiesStringLength(componentStream[urlInstance].hPhysicalMonitor, out lastUri))
                {

                    // The length query writes straight into the out parameter, so only this flag
                    // has to be set here.
                    builder = true;
                }
            }
            finally
            {
                if (!DestroyPhysicalMonitors(builder1, componentStream))
                {
                    StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }

            // Failures after the index check are not logged here, apart from the release failure
            // in the finally.
            return builder;
        }

        /// <summary>
        /// Reads the capabilities string of the physical monitor at index urlInstance into lastUri.
        /// generatorCache is the buffer length given both to the StringBuilder and to the reply
        /// call.
        /// </summary>
        public static bool DisableRegistry(string previousKeywords, uint urlInstance, uint generatorCache, out string lastUri)
        {
            var aWithRun = new MonitorFindStruct { deviceName = previousKeywords, hMonitor = IntPtr.Zero };

            // for each display, call our callback
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, ExtractComponent, ref aWithRun);
            if (aWithRun.hMonitor == IntPtr.Zero)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", previousKeywords);
                lastUri = string.Empty;
                return false;
            }

            uint builder1 = JoinVector(aWithRun.hMonitor);

            if (urlInstance >= builder1)
            {
                StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", urlInstance, builder1);
                lastUri = string.Empty;
                return false;
            }

            bool builder = false;

            var componentStream = new PhysicalMonitor[builder1];

            var txn = new StringBuilder();
            // Convert.ToInt32 throws OverflowException for a length above int.MaxValue, so such a
            // value fails before any monitor handle is fetched.
            txn.EnsureCapacity(Convert.ToInt32(generatorCache));

            try
            {

                if (GetPhysicalMonitorsFromHMONITOR(aWithRun.hMonitor, builder1, componentStream))
                {
                    // The StringBuilder is passed as the output buffer, along with the same length
                    // used to set its capacity.
                    if (CapabilitiesRequestAndCapabilitiesReply(componentStream[urlInstance].hPhysicalMonitor, txn, generatorCache))
                    {

                        builder = true;

                    }
                    else
                    {
                        Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}",
                            Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                if (!DestroyPhysicalMonitors(builder1, componentStream))
                {
                    StubDictionaryMemoryResolver.previousKeywords.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                }
            }
            // Set after the finally on every path that gets this far, so a failed read returns
            // false along with whatever text the buffer holds, which is empty if nothing was
            // written.
            lastUri = txn.ToString();
            return builder;
        }

    }
}
