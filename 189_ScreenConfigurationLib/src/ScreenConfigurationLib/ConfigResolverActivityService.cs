/*
 * Wraps Windows display calls in two groups. Four methods fill a DisplayConfig request header with
 * an adapter LUID and a source, target or adapter id, then return the queried struct. The other
 * four methods reach a physical monitor over DDC/CI to read or write a VCP feature or read its
 * capabilities. Those share one flow: EnumDisplayMonitors runs QuoteOptions until a monitor with
 * the wanted device name is found, then the physical monitor count is fetched and deviceIndex is
 * bounds-checked. The physical monitors are then fetched into an array, the chosen one is used,
 * and the array is destroyed in a finally block. Failures are logged to the shared trace source
 * and reported by a false return, not by exceptions.
 */
namespace PRIRORA.ScreenConfigurationLib
{
	using System;
	using System.Diagnostics;
	using System.Text;
	using System.Runtime.InteropServices;
	using PRIRORA.ScreenConfigurationLib;
	using PRIRORA.Severity;
	using static PRIRORA.ScreenConfigurationLib.Win32API;

	internal static class ConfigResolverActivityService
	{
		/// <summary>
		/// Shared by every method here for Verbose and Information success messages and Error
		/// failure messages; the Warning level is given once at construction.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("Win32Calls", SourceLevels.Warning);

		internal static DisplayConfigSourceDeviceName ClonePane(LUID adapterId, uint sourceId)
		{
			var request = new DisplayConfigSourceDeviceName() {  };
			// The header type selects which kind of device info the OS fills. The size must equal
			// the marshaled size of the whole struct so the OS can match the buffer to that type.
			request.header.type = DisplayConfigDeviceInfoType.SourceName;
			request.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigSourceDeviceName));
			request.header.adapterId = adapterId;
			request.header.id = sourceId;

			DisplayConfigSourceDeviceName sourceName = request;
			int errorCode = DisplayConfigGetSourceDeviceName(ref sourceName);

			// On failure the struct is still returned with its header set, so the trace entry is
			// the only sign of the error; callers get no error code.
			if (ERROR_SUCCESS != errorCode)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", errorCode);
				return sourceName;
			}

			trace.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", sourceName.viewGdiDeviceName);

			return sourceName;
		}

		internal static DisplayConfigTargetDeviceName LoadActivity(LUID adapterId, uint targetId)
		{
			var request = new DisplayConfigTargetDeviceName() {  };
			// Same request shape as ClonePane, with a target id in place of a source id; failure
			// is handled the same way.
			request.header.type = DisplayConfigDeviceInfoType.TargetName;
			request.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetDeviceName));
			request.header.adapterId = adapterId;
			request.header.id = targetId;

			DisplayConfigTargetDeviceName targetName = request;
			int errorCode = DisplayConfigGetTargetDeviceName(ref targetName);

			if (ERROR_SUCCESS != errorCode)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", errorCode);
				return targetName;
			}

			trace.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", targetName);

			return targetName;
		}

		internal static DisplayConfigAdapterName IncreaseAction(LUID adapterId, uint id)
		{
			var request = new DisplayConfigAdapterName() {  };
			// The id is passed through as given; the header still needs the adapter LUID to
			// address the adapter.
			request.header.type = DisplayConfigDeviceInfoType.AdapterName;
			request.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigAdapterName));
			request.header.adapterId = adapterId;
			request.header.id = id;

			DisplayConfigAdapterName adapterName = request;
			int errorCode = DisplayConfigGetAdapterName(ref adapterName);

			if (ERROR_SUCCESS != errorCode)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", errorCode);
				return adapterName;
			}

			trace.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", adapterName.adapterDevicePath);

			return adapterName;
		}

		internal static DisplayConfigTargetPreferredMode CloseStub(LUID adapterId, uint targetId)
		{
			var request = new DisplayConfigTargetPreferredMode() {  };
			// Preferred mode query for a target, with the same header rules and the same failure
			// behavior as the other three queries.
			request.header.type = DisplayConfigDeviceInfoType.TargetPrefferedMode;
			request.header.size = (uint)Marshal.SizeOf(typeof(DisplayConfigTargetPreferredMode));
			request.header.adapterId = adapterId;
			request.header.id = targetId;

			DisplayConfigTargetPreferredMode preferredMode = request;
			int errorCode = DisplayConfigGetTargetPreferredMode(ref preferredMode);

			if (ERROR_SUCCESS != errorCode)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", errorCode);
				return preferredMode;
			}

			trace.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);

			return preferredMode;
		}

		/// <summary>
		/// Callback for EnumDisplayMonitors: returning true continues the enumeration and returning
		/// false stops it, so false means found. findData is the by-ref state shared with the
		/// caller, and its hMonitor stays zero unless a match is seen.
		/// </summary>
		internal static bool QuoteOptions(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT monitorRect, ref MonitorFindStruct findData)
		{
			var info = new MonitorInfoEx() {  };
			// GetMonitorInfo reads this size to tell the extended struct from the basic one;
			// without it szDevice would not be filled.
			info.size = (uint)Marshal.SizeOf(info);

			MonitorInfoEx monitorInfo = info;

			// With a null or empty name every monitor is skipped, the enumeration runs to the end,
			// and the caller sees hMonitor as zero.
			if (string.IsNullOrEmpty(findData.deviceName))
			{
				return true;
			}

			if (GetMonitorInfo(hMonitor, ref monitorInfo))
			{
				// Exact, case-sensitive comparison with this monitor's device name; the first
				// match stops the search.
				if (findData.deviceName.Equals(monitorInfo.szDevice))
				{
					findData.hMonitor = hMonitor;

					trace.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", findData.deviceName);
					return false;
				}
			}
			else
			{
				// A monitor whose info can't be read is logged and skipped, and the enumeration
				// continues.
				trace.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", findData.deviceName, Marshal.GetLastWin32Error());
			}

			return true;
		}

		internal static bool DeployDockingPane(string deviceName, uint deviceIndex, int vcpCode, out uint currentValue, out uint maximumValue)
		{
			// Outputs are zeroed first, so every false return leaves both at 0.
			currentValue = 0;
			maximumValue = 0;
			bool result = false;
			var search = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
			MonitorFindStruct findData = search;
			// The enumeration's own result is ignored; only findData.hMonitor decides success. If
			// no monitor matches, the method returns false without a trace entry.
			EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new MonitorEnumDelegate(QuoteOptions), ref findData);

			if (findData.hMonitor != IntPtr.Zero)
			{
				var numberOfPhysicalMonitors = GetPhysicalMonitorCount(findData.hMonitor);
				// Valid indices run from 0 to count-1. With 2 physical monitors, index 2 fails
				// here before any handle is fetched.
				if (deviceIndex >= numberOfPhysicalMonitors)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, numberOfPhysicalMonitors);
					return false;
				}

				PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[numberOfPhysicalMonitors];

				try
				{
					if (GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, numberOfPhysicalMonitors, physicalMonitorArray))
					{
						var physicalMonitor = physicalMonitorArray[deviceIndex];
						VirtualControlPanelType vcpType;
						uint current, maximum;
						// VCP codes are one byte, so the int is truncated: 0x110 would be sent as
						// 0x10.
						byte code = (byte)vcpCode;
						if (GetVCPFeatureAndVCPFeatureReply(physicalMonitor.hPhysicalMonitor, code, out vcpType, out current, out maximum))
						{
							currentValue = current;
							maximumValue = maximum;
							result = true;
						}
						else
						{
							trace.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
						}
					}
				}
				finally
				{
					// Runs on every path after the array is allocated, so the physical monitor
					// handles are released even when the query fails.
					if (!DestroyPhysicalMonitors(numberOfPhysicalMonitors, physicalMonitorArray))
					{
						trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns whatever the out parameter holds, also after a failure that has been logged with
		/// the last Win32 error. If that count is 0, callers reject every deviceIndex.
		/// </summary>
		private static uint GetPhysicalMonitorCount(IntPtr hMonitor)
		{
			if (GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out var count))
			{
				trace.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", count, hMonitor);
			}
			else
			{
				int errorCode = Marshal.GetLastWin32Error();
				trace.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, errorCode);
			}

			return count;
		}

		/// <summary>
		/// Writes newValue to one VCP feature of the physical monitor at deviceIndex under the
		/// named display. It uses the same lookup, bounds check and cleanup as DeployDockingPane,
		/// but every failing step is logged.
		/// </summary>
		internal static bool InsertTeltanex(string deviceName, uint deviceIndex, int vcpCode, uint newValue)
		{
			var search = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
			MonitorFindStruct findData = search;
			EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new MonitorEnumDelegate(QuoteOptions), ref findData);
			if (findData.hMonitor == IntPtr.Zero)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
				return false;
			}

			var numberOfPhysicalMonitors = GetPhysicalMonitorCount(findData.hMonitor);
			trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", numberOfPhysicalMonitors, deviceName, deviceIndex);

			if (deviceIndex >= numberOfPhysicalMonitors)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, numberOfPhysicalMonitors);
				return false;
			}

			PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[numberOfPhysicalMonitors];

			try
			{
				if (!GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, numberOfPhysicalMonitors, physicalMonitorArray))
				{
					int errorCode = Marshal.GetLastWin32Error();
					trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, errorCode);
					// Returning inside try still runs the finally block, so the handles are
					// destroyed before false reaches the caller.
					return false;
				}

				if (!SetVCPFeature(physicalMonitorArray[deviceIndex].hPhysicalMonitor, (byte)vcpCode, newValue))
				{
					trace.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
					return false;
				}

				trace.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
			}
			finally
			{
				if (!DestroyPhysicalMonitors(numberOfPhysicalMonitors, physicalMonitorArray))
				{
					trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
				}
			}
			// Reached only when the write succeeded, since every failure returns inside try.
			trace.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, newValue);

			return true;
		}

		/// <summary>
		/// Reads only the length of the chosen physical monitor's capabilities string;
		/// FormatXmlFile takes a length to size the buffer it reads the string into.
		/// </summary>
		internal static bool EnableTeltanex(string deviceName, uint deviceIndex, string description, out uint capabilitiesLength)
		{
			var result = false;
			capabilitiesLength = 0;
			var search = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
			MonitorFindStruct findData = search;
			EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new MonitorEnumDelegate(QuoteOptions), ref findData);

			if (findData.hMonitor == IntPtr.Zero)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
				return false;
			}

			var numberOfPhysicalMonitors = GetPhysicalMonitorCount(findData.hMonitor);
			if (deviceIndex >= numberOfPhysicalMonitors)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, numberOfPhysicalMonitors);
				return false;
			}

			PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[numberOfPhysicalMonitors];

			try
			{
				// Short-circuit: if fetching the physical monitors fails, the length is not
				// queried and capabilitiesLength keeps its 0. Neither failure is logged.
				if (GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, numberOfPhysicalMonitors, physicalMonitorArray)
					&& GetCapabilitiesStringLength(physicalMonitorArray[deviceIndex].hPhysicalMonitor, out capabilitiesLength))
				{
					result = true;
				}
			}
			finally
			{
				if (!DestroyPhysicalMonitors(numberOfPhysicalMonitors, physicalMonitorArray))
				{
					trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
				}
			}

			return result;
		}

		public static bool FormatXmlFile(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilities)
		{
			var search = new MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
			MonitorFindStruct findData = search;
			EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new MonitorEnumDelegate(QuoteOptions), ref findData);
			if (findData.hMonitor == IntPtr.Zero)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
				// Each early return assigns capabilities, since an out parameter must be set on
				// every path.
				capabilities = string.Empty;
				return false;
			}

			var numberOfPhysicalMonitors = GetPhysicalMonitorCount(findData.hMonitor);
			if (deviceIndex >= numberOfPhysicalMonitors)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, numberOfPhysicalMonitors);
				capabilities = string.Empty;
				return false;
			}

			var result = false;
			PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[numberOfPhysicalMonitors];
			var builder = new StringBuilder();
			// Convert.ToInt32 throws OverflowException for lengths above int.MaxValue, before any
			// handle is fetched. Otherwise the builder gets room for the reply, and the same
			// length is passed to the request.
			builder.EnsureCapacity(Convert.ToInt32(capabilitiesLength));

			try
			{
				if (GetPhysicalMonitorsFromHMONITOR(findData.hMonitor, numberOfPhysicalMonitors, physicalMonitorArray))
				{
					if (CapabilitiesRequestAndCapabilitiesReply(physicalMonitorArray[deviceIndex].hPhysicalMonitor, builder, capabilitiesLength))
					{
						result = true;
					}
					else
					{
						// This failure is written to the console rather than to the trace source.
						Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
					}
				}
			}
			finally
			{
				if (!DestroyPhysicalMonitors(numberOfPhysicalMonitors, physicalMonitorArray))
				{
					trace.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
				}
			}

			// Assigned after the finally block on success and failure alike, so a failed request
			// returns the builder's contents, which stay empty unless the request wrote into them.
			capabilities = builder.ToString();
			return result;
		}
	}
}
