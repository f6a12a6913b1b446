/*
 * Queries Windows display configuration data and reads or writes monitor control (VCP) values.
 * Four query helpers set up a request header with the info type, the marshalled struct size, the
 * adapter LUID and the id, then pass the struct by reference to a Win32API call. They return the
 * struct on success and on failure alike, so the error code shows up only in the trace log.
 * GetVcpFeature and SetVcpFeature first find the HMONITOR whose device name matches by running
 * EnumDisplayMonitors with MonitorEnumFindProc. A shared MonitorFindStruct carries the name in and
 * the handle out. They then open one physical monitor for that handle, make one VCP read or write,
 * and release it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PRIRORA.ScreenConfigurationLib;
using Severity = PRIRORA.Severity;

namespace PRIRORA.ScreenConfigurationLib{
	internal static class ProcessInfo{
		/// <summary>
		/// One trace source serves every method here. Query failures are logged at Error,
		/// successful lookups at Verbose, and monitor failures at Warning.
		/// </summary>
		static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("ScreenConfigWin32Calls", true);

		/// <summary> Get the DisplayConfigSourceDeviceName from the LUID and source id  </summary>
		internal static Win32API.DisplayConfigSourceDeviceName GetSourceDeviceName(Win32API.LUID adapterId, uint id){
			Win32API.DisplayConfigSourceDeviceName sourceDeviceName = new Win32API.DisplayConfigSourceDeviceName();
			sourceDeviceName.header.type = Win32API.DisplayConfigDeviceInfoType.SourceName;
			// The header size must match the marshalled layout of this exact struct, because the
			// API uses it together with the type to check which request it received.
			sourceDeviceName.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigSourceDeviceName));
			sourceDeviceName.header.adapterId = adapterId;
			sourceDeviceName.header.id = id;

			// On failure the struct is returned as it is, so callers cannot tell failure from the
			// return value alone.
			int result = Win32API.DisplayConfigGetSourceDeviceName(ref sourceDeviceName);
			if(Win32API.ERROR_SUCCESS != result){
				trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
				return sourceDeviceName;
			}
			trace.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", sourceDeviceName.viewGdiDeviceName);
			return sourceDeviceName;
		}	

		/// <summary> Get the DisplayConfigTargetDeviceName, from the LUID and target id  </summary>
		internal static Win32API.DisplayConfigTargetDeviceName GetTargetDeviceName(Win32API.LUID adapterId, uint id){
			Win32API.DisplayConfigTargetDeviceName target = new Win32API.DisplayConfigTargetDeviceName();
			target.header.type = Win32API.DisplayConfigDeviceInfoType.TargetName;
			target.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetDeviceName));
			target.header.adapterId = adapterId;
			target.header.id = id;

			int result = Win32API.DisplayConfigGetTargetDeviceName(ref target);
			if(Win32API.ERROR_SUCCESS != result){
				trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
				return target;
			}

			trace.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", target);
			return target;
		}	

		/// <summary>
		/// Follows the same header-fill, call and trace pattern as the source and target name
		/// queries, but asks for the adapter's device path.
		/// </summary>
		internal static Win32API.DisplayConfigAdapterName GetAdapterName(Win32API.LUID adapterId, uint id){
			Win32API.DisplayConfigAdapterName adapter = new Win32API.DisplayConfigAdapterName();
			adapter.header.type = Win32API.DisplayConfigDeviceInfoType.AdapterName;
			adapter.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName));
			adapter.header.adapterId = adapterId;
			adapter.header.id = id;
	
			int result = Win32API.DisplayConfigGetAdapterName(ref adapter);
			if(Win32API.ERROR_SUCCESS != result){
				trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
				return adapter;
			}

			trace.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapter.adapterDevicePath);
			return adapter;
		}

		/// <summary>
		/// Asks for the preferred mode of the target selected by adapter LUID and id, again
		/// returning the struct whether or not the call succeeded.
		/// </summary>
		internal static Win32API.DisplayConfigTargetPreferredMode GetTargetPreferredMode(Win32API.LUID adapterId, uint id){
			Win32API.DisplayConfigTargetPreferredMode preferredMode = new Win32API.DisplayConfigTargetPreferredMode();
			preferredMode.header.type = Win32API.DisplayConfigDeviceInfoType.TargetPrefferedMode;
			preferredMode.header.size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigTargetPreferredMode));
			preferredMode.header.adapterId = adapterId;
			preferredMode.header.id = id;

			int result = Win32API.DisplayConfigGetTargetPreferredMode(ref preferredMode);


			if(Win32API.ERROR_SUCCESS != result){
				trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", result);
				return preferredMode;
			}

			trace.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);
			return preferredMode;
		}

		#region Brightness Getting

		/// <summary> Monitor enumeration function that finds the monitor whose device name matches the one in the search data </summary>
		/// <returns> True to keep iterating, false to stop iteration. </returns>
		internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdcMonitor,
			ref Win32API.RECT monitorRect, ref Win32API.MonitorFindStruct findData)
		{
			Win32API.MonitorInfoEx monitorInfoEx = new Win32API.MonitorInfoEx();
			// The size field must be set before GetMonitorInfo so that the call fills the extended
			// structure, including szDevice.
			monitorInfoEx.size = (uint)Marshal.SizeOf(monitorInfoEx);
			// A null or empty name matches nothing, so enumeration runs to the end and hMonitor
			// stays zero. The callers then return false.
			if (string.IsNullOrEmpty(findData.deviceName))
			{
				return true;
			}
			if (Win32API.GetMonitorInfo(hMonitor, ref monitorInfoEx)) // Exactly one monitor should be hit with this.
			{
				// string.Equals here is an exact, case-sensitive ordinal comparison with the GDI
				// device name.
				if (findData.deviceName.Equals(monitorInfoEx.szDevice))
				{
					findData.hMonitor = hMonitor;
					trace.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findData.deviceName);
					// Returning false stops EnumDisplayMonitors, so the first matching monitor
					// wins.
					return false; //! Found it, no need to keep looking
				}
			}
			else
			{
				// A failed GetMonitorInfo only logs and moves on to the next monitor.
				trace.TraceEvent(TraceEventType.Warning, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findData.deviceName, Marshal.GetLastWin32Error());
			}
			return true;
		}

		/// <summary> Gets the current and maximum value of a monitor control feature, such as brightness, from the screen's device name </summary>
		internal static bool GetVcpFeature(string deviceName, int vcpCode, out uint currentValue, out uint maximumValue){
			// The out values are zeroed first so they are defined on every failure path.
			currentValue = 0;
			maximumValue = 0;
			bool returnValue = false;

			Win32API.MonitorFindStruct findData = new Win32API.MonitorFindStruct(){deviceName = deviceName, hMonitor = IntPtr.Zero};

			// The return value of EnumDisplayMonitors is ignored. Success is judged only by
			// whether the callback stored a handle.
			Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findData);
			if(findData.hMonitor != IntPtr.Zero){
				// Only one physical monitor is requested. If the HMONITOR covers several, only the
				// first is used.
				Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[1];
				if(Win32API.GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, 1, physicalMonitors)){
					Win32API.PhysicalMonitor physicalMonitor = physicalMonitors[0];
					// The cast keeps only the low 8 bits of vcpCode. For example, 0x110 becomes
					// 0x10.
					byte code = (byte)vcpCode;
					Win32API.VirtualControlPanelType vcpType;
					uint current;
					uint maximum;
				if(Win32API.GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, code, out vcpType, out current, out maximum)) {
						currentValue = current;
						maximumValue = maximum;
						returnValue = true;
					}
					else{
						trace.TraceEvent(TraceEventType.Warning, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());											
					}
					// The physical monitor handle is released whether the read succeeded or not.
					// It is skipped only when opening the handle failed.
					Win32API.DestroyPhysicalMonitors(1, physicalMonitors);
				}
			}
			return returnValue;
		}
		#endregion

		/// <summary> Set a monitor control feature, such as brightness, based on the screen's device name </summary>
		internal static bool SetVcpFeature(string deviceName, int vcpCode, uint value){
			bool returnValue = false;

			Win32API.MonitorFindStruct findData = new Win32API.MonitorFindStruct(){deviceName = deviceName, hMonitor = IntPtr.Zero};
			// Uses the same name-to-HMONITOR lookup as GetVcpFeature.
			Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref findData);
			if(findData.hMonitor != IntPtr.Zero){
				Win32API.PhysicalMonitor[] physicalMonitors = new Win32API.PhysicalMonitor[1];
				if(Win32API.GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, 1, physicalMonitors)){
					Win32API.PhysicalMonitor physicalMonitor = physicalMonitors[0];
					// A failed write only leaves returnValue false. Unlike the read path, nothing
					// is traced.
					if(Win32API.SetVCPFeature(physicalMonitor.hPhysicalMonitor, (byte)vcpCode, value)) {
						returnValue = true;
					}
					// Releases the handle after every write attempt, successful or not.
					Win32API.DestroyPhysicalMonitors(1, physicalMonitors);
				}
			}
			return returnValue;
		}
	}
}
