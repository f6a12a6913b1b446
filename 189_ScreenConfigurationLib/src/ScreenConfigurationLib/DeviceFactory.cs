/*
 * Wraps the Win32 display-configuration and monitor APIs so callers get a display's names, its
 * preferred mode and its monitor settings without handling the native request structs. The four
 * DisplayConfig getters each fill a request header, make one native call, trace the outcome and
 * return the struct. Reading or setting a VCP value takes three steps: EnumDisplayMonitors with
 * MonitorEnumFindProc turns a GDI device name into an HMONITOR, that handle is turned into a
 * physical monitor handle, and the feature call is made on it. All methods trace through one
 * shared source.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using static PRIRORA.ScreenConfigurationLib.Win32API;

namespace PRIRORA.ScreenConfigurationLib
{
    static class  DeviceFactory
    {
        /// <summary>
        /// Shared by every method here: errors, warnings and verbose results all go to the
        /// "ScreenConfigWin32Calls" source.
        /// </summary>
        static readonly SeverityTraceSource      traceSource = new SeverityTraceSource("ScreenConfigWin32Calls", true);

 
        /// <summary>
        /// This function returns the device name of a display adapter.
        /// </summary>
        internal static DisplayConfigSourceDeviceName GetSourceDeviceName(LUID adapaterId, uint id)
        {
            // The header tells the native call which record to fill in (type) and how large the
            // buffer is (size); adapterId and id pick the source.
            DisplayConfigSourceDeviceName deviceName = new DisplayConfigSourceDeviceName();
            deviceName.header.type = DisplayConfigDeviceInfoType.SourceName;
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName));
            deviceName.header.adapterId = adapaterId;
            deviceName.header.id = id;

            int error = Win32API.DisplayConfigGetSourceDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != error)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);

                // The struct is returned whether or not the call worked, so a failed call gives
                // back the header with unfilled name fields; only the trace records the error
                // code.
                return deviceName;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}",
                deviceName.viewGdiDeviceName);

            return deviceName;
        }


        /// <summary>
        /// This function gets the target device name.
        /// </summary>
        internal static DisplayConfigTargetDeviceName GetTargetDeviceName(LUID adapaterId, uint id)
        {
            // Same header pattern as GetSourceDeviceName, with type TargetName and id naming a
            // target rather than a source.
            DisplayConfigTargetDeviceName deviceName = new DisplayConfigTargetDeviceName();
            deviceName.header.type = DisplayConfigDeviceInfoType.TargetName;
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName));
            deviceName.header.adapterId = adapaterId;
            deviceName.header.id = id;
            
            int error = Win32API.DisplayConfigGetTargetDeviceName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != error)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);
                
                return deviceName;
            }
            
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}",
                deviceName);
            
            return deviceName;
        }


        internal static DisplayConfigAdapterName GetAdapterName(LUID adapaterId, uint id)
        {
            // The adapter path comes back in adapterDevicePath, which is what gets traced.
            DisplayConfigAdapterName deviceName = new DisplayConfigAdapterName();
            deviceName.header.type = DisplayConfigDeviceInfoType.AdapterName;
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName));
            deviceName.header.adapterId = adapaterId;
            deviceName.header.id = id;

            int error = Win32API.DisplayConfigGetAdapterName(ref deviceName);
            if (Win32API.ERROR_SUCCESS != error)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);

                return deviceName;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}",
                deviceName.adapterDevicePath);

            return deviceName;
        }


        /// <summary>
        /// This call returns the preferred mode for a given target Id.
        /// </summary>
        internal static DisplayConfigTargetPreferredMode GetPreferredMode(LUID adapaterId, uint id)
        {
            // The size must be that of DisplayConfigTargetPreferredMode, or the native call cannot
            // tell how much to write.
            DisplayConfigTargetPreferredMode preferredMode = new DisplayConfigTargetPreferredMode();
            preferredMode.header.type = DisplayConfigDeviceInfoType.TargetPrefferedMode;
            preferredMode.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode));
            preferredMode.header.adapterId = adapaterId;
            preferredMode.header.id = id;

            int error = Win32API.DisplayConfigGetTargetPreferredMode(ref preferredMode);
            if (Win32API.ERROR_SUCCESS != error)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", error);

                return preferredMode;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}",
                preferredMode);

            return preferredMode;
        }


        /// <summary>
        /// Function to find the screen from its device name.
        /// </summary>
        internal static bool MonitorEnumFindProc(
              IntPtr hMonitor, 
              IntPtr hdcMonitor, 
              ref Win32API.RECT lprcMonitor,
              ref Win32API.MonitorFindStruct statusRes)
        {
            Win32API.MonitorInfoEx   hostAddr = new MonitorInfoEx();
            // MonitorInfoEx must carry its own size before GetMonitorInfo is called; the call uses
            // it to know the extended form is wanted.
            hostAddr.size = (uint)Marshal.SizeOf<MonitorInfoEx>(hostAddr);
            
            // An empty or null name matches nothing, so enumeration goes on over every monitor and
            // hMonitor is left as set by the caller.
            if (string.IsNullOrEmpty(statusRes.deviceName))
            {
                return true;
            }
            
            if (Win32API.GetMonitorInfo(hMonitor, ref hostAddr))
            {
                // The match is an exact, case-sensitive string comparison with the GDI device name
                // that GetMonitorInfo reports.
                if (statusRes.deviceName.Equals(hostAddr.szDevice))
                {
                    statusRes.hMonitor = hMonitor;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}",
                            statusRes.deviceName);
                    
                    // Returning false stops EnumDisplayMonitors, so the first matching monitor
                    // wins and its handle stays in statusRes for the caller to read.
                    return false;
                }
            }
            else
            {
                // A monitor whose info cannot be read is logged and skipped; enumeration continues
                // with the next one.
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "MonitorEnumFindProc failed to find screen {0}: code {1}", 
                    statusRes.deviceName,
                    Marshal.GetLastWin32Error());
            }
            
            return true;
        }
        
        
        /// <summary>
        /// This function gets the physical monitor handle from a device name 
        /// </summary>
        internal static bool GetVCPFeatureFromGDIDeviceName(string deviceName, 
		                            int vcpCode, 
		                            out uint curValue, 
		                            out uint maxValue)
		{
			// Out parameters get zero first, so every path that returns false, such as no matching
			// monitor, hands back 0 and 0.
			curValue = 0;
			maxValue = 0;
			
			bool bReturnValue = false;
			
			Win32API.MonitorFindStruct findStruct = new MonitorFindStruct();
			findStruct.deviceName = deviceName;
			findStruct.hMonitor = IntPtr.Zero;
			
			// The search result comes back through findStruct.hMonitor; IntPtr.Zero afterwards
			// means no monitor had this device name.
			Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStruct);

			if (findStruct.hMonitor != IntPtr.Zero)
			{
				// Room for one physical monitor only, so if the HMONITOR has several, only the
				// first one is read.
				PhysicalMonitor[] physicalMonitor = new PhysicalMonitor[1];
				
				if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, 1, 
								physicalMonitor))
				{
					PhysicalMonitor monitor = physicalMonitor[0];
					// The VCP code is cut to its low byte, so 300 becomes 44 (300 minus 256) and
					// reads a different feature.
					byte code = (byte)vcpCode;
					
					VirtualControlPanelType vcpType;
					uint currentValue;
					uint maximumValue;
						
					if( Win32API.GetVCPFeatureAndVCPFeatureReply(monitor.hPhysicalMonitor, code, 
						out vcpType, out currentValue, out maximumValue))
					{
						curValue = currentValue;
						maxValue = maximumValue;
						bReturnValue = true;
					}
					else
					{
                        traceSource.TraceEvent(TraceEventType.Warning, 0,
							"GetVCPFeatureAndVCPFeatureReply failed, error code: {0}",
							Marshal.GetLastWin32Error());
					}
						
					// The physical monitor handle is released only on the branch where
					// GetPhysicalMonitorsFromHMONITOR succeeded, and it is released whether the
					// feature read worked or not.
					Win32API.DestroyPhysicalMonitors(1, physicalMonitor);
				}
			}
			
			return bReturnValue;
		}
		
		
		/// <summary>
		/// This method sets the VCP Feature on the given device name.
		/// </summary>
		internal static bool SetVCPFeatureFromGDIDeviceName(string deviceName, 
		                            int vcpCode, 
		                            uint newValue)
		{			
			bool bReturnValue = false;
			
			Win32API.MonitorFindStruct findStruct = new MonitorFindStruct();
			findStruct.deviceName = deviceName;
			findStruct.hMonitor = IntPtr.Zero;
			
			// Same name-to-monitor search as in GetVCPFeatureFromGDIDeviceName, with the same
			// empty-name and first-match rules.
			Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findStruct);

			if (findStruct.hMonitor != IntPtr.Zero)
			{
				PhysicalMonitor[] physicalMonitor = new PhysicalMonitor[1];
				
				// As in the getter, one physical monitor is requested and only the first is used.
				if (Win32API.GetPhysicalMonitorsFromHMONITOR(findStruct.hMonitor, 1, 
								physicalMonitor))
				{					
					PhysicalMonitor monitor = physicalMonitor[0];	
						
					// As in the getter, vcpCode is cut to its low byte, and newValue goes to the
					// monitor unchanged, with no range check against the feature's maximum.
					if( Win32API.SetVCPFeature(monitor.hPhysicalMonitor, 
					                           (byte)vcpCode, newValue))
					{
						bReturnValue = true;
					}
						
					// Released after the set call on both its outcomes, matching the single
					// monitor requested above.
					Win32API.DestroyPhysicalMonitors(1, physicalMonitor);
				}
			}
			
			// False covers no matching monitor, no physical monitor and a failed set alike, and
			// none of these is traced.
			return bReturnValue;
		}
    }
}
