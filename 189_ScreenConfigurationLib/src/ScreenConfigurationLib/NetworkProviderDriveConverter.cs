/*
 * Wraps Win32 display-configuration queries and DDC/CI monitor control behind static helpers that
 * trace failures instead of throwing. The four DisplayConfig getters each fill a request header
 * with the info type, the struct's marshaled size, the adapter LUID and an id, then call the
 * native function and return the struct whether or not it succeeded. The monitor-control methods
 * share one sequence: enumerate monitors with MonitorEnumFindProc to turn a GDI device name into
 * an HMONITOR, count its physical monitors, validate the index, fetch the physical handles, send
 * one request, and release the handles in a finally block. Capabilities are read in two calls:
 * GetCapabilitiesStringLength gives the length that CapabilitiesRequestAndCapabilitiesReply then
 * uses to size its buffer. The TRACE symbol is defined here because TraceSource.TraceEvent is
 * conditional on it, so without it every trace call in this file would be compiled out.
 */
#define TRACE

namespace PRIRORA.ScreenConfigurationLib
{
   using System;
   using System.Runtime.InteropServices;
   using System.Diagnostics;
   using System.Text;
   using PRIRORA.ScreenConfigurationLib;
   
   internal static class NetworkProviderDriveConverter
   {
      /// <summary>
      /// Shared by every method here and built with SourceLevels.Warning, so under a standard
      /// TraceSource switch at that level the Verbose and Information events below are dropped and
      /// only Error events reach listeners.
      /// </summary>
      private static readonly TraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("Win32Calls", SourceLevels.Warning);

      /// <summary>
      /// On failure the native error code is only traced; the caller gets back the struct holding
      /// the request header plus whatever the native call wrote, and has no return code to check.
      /// </summary>
      internal static Win32API.DisplayConfigSourceDeviceName GetSourceDeviceName(Win32API.LUID adapter, uint sourceId)
      {
          // The native call checks header.size against the layout it expects, so the size must
          // come from Marshal.SizeOf of this exact struct type and not from another DisplayConfig
          // struct.
          var sourceName = new Win32API.DisplayConfigSourceDeviceName
                              {
                                  header =
                                     {
                                        type = Win32API.DisplayConfigDeviceInfoType.SourceName,
                                        size =
                                           (uint)
                                           Marshal.SizeOf(
                                              typeof(Win32API.DisplayConfigSourceDeviceName)),
                                        adapterId = adapter,
                                        id = sourceId
                                     }
                              };

          // Passed by ref because the native function writes its answer into the same struct that
          // carries the request header.
          int retVal = Win32API.DisplayConfigGetSourceDeviceName(ref sourceName);
          if (Win32API.ERROR_SUCCESS != retVal)
          {
              traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetSourceDeviceName error code {0}", retVal);
              return sourceName;
          }
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSourceDeviceName = {0}", sourceName.viewGdiDeviceName);

          return sourceName;
      }

      /// <summary>
      /// Same header-then-query pattern as GetSourceDeviceName, but targetId selects a target, so
      /// the whole struct is traced rather than one name field.
      /// </summary>
      internal static Win32API.DisplayConfigTargetDeviceName GetTargetDeviceName(Win32API.LUID adapter, uint targetId)
      {
          var targetName = new Win32API.DisplayConfigTargetDeviceName
          {
              header =
              {
                  type = Win32API.DisplayConfigDeviceInfoType.TargetName,
                  size =
                  (uint)
                  Marshal.SizeOf(
                  typeof(Win32API.DisplayConfigTargetDeviceName)),
                  adapterId = adapter,
                  id = targetId
              }
          };

          int retVal = Win32API.DisplayConfigGetTargetDeviceName(ref targetName);
          if (Win32API.ERROR_SUCCESS != retVal)
          {
              traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetTargetDeviceName error code {0}", retVal);
              return targetName;
          }
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetTargetDeviceName: {0}", targetName);

          return targetName;
      }

      /// <summary>
      /// The id is copied into the header as given; the answer of interest is adapterDevicePath,
      /// which is what gets traced on success.
      /// </summary>
      internal static Win32API.DisplayConfigAdapterName GetAdapterName(Win32API.LUID adapter, uint id)
      {
          var adaptorName = new Win32API.DisplayConfigAdapterName
          {
              header =
              {
                  type =
                  Win32API.DisplayConfigDeviceInfoType.
                  AdapterName,
                  size = (uint)Marshal.SizeOf(typeof(Win32API.DisplayConfigAdapterName)),
                  adapterId = adapter,
                  id = id
              }
          };

          int retVal = Win32API.DisplayConfigGetAdapterName(ref adaptorName);
          if (Win32API.ERROR_SUCCESS != retVal)
          {
              traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetAdapterName error code {0}", retVal);
              return adaptorName;
          }
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAdapterName: {0}", adaptorName.adapterDevicePath);

          return adaptorName;
      }

      /// <summary>
      /// Uses the enum member TargetPrefferedMode as spelled; on failure the returned struct again
      /// holds only the header and whatever the native call wrote.
      /// </summary>
      internal static Win32API.DisplayConfigTargetPreferredMode GetTargetPreferredMode(Win32API.LUID adapter, uint targetId)
      {
          var preferredMode =
             new Win32API.DisplayConfigTargetPreferredMode
             {
                 header =
                    {
                       type =
                          Win32API.
                          DisplayConfigDeviceInfoType.
                          TargetPrefferedMode,
                       size =
                          (uint)
                          Marshal.SizeOf(
                             typeof(
                                Win32API.
                                   DisplayConfigTargetPreferredMode)),
                       adapterId = adapter,
                       id = targetId
                    }
             };

          int retVal = Win32API.DisplayConfigGetTargetPreferredMode(ref preferredMode);
          if (Win32API.ERROR_SUCCESS != retVal)
          {
              traceSource.TraceEvent(TraceEventType.Error, 0, "Error in GetPreferredMode error code {0}", retVal);
              return preferredMode;
          }
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPreferredMode: {0}", preferredMode);

          return preferredMode;
      }

      /// <summary>
      /// EnumDisplayMonitors callback: returning true continues enumeration and returning false
      /// stops it. finder is passed by ref so the matched hMonitor is visible to the caller once
      /// enumeration returns. With an empty or null deviceName every monitor is skipped and
      /// hMonitor stays IntPtr.Zero.
      /// </summary>
      internal static bool MonitorEnumFindProc(IntPtr hMonitor, IntPtr hdcMonitor, ref Win32API.RECT monitorRect, ref Win32API.MonitorFindStruct finder)
      {
          var mi = new Win32API.MonitorInfoEx();
          // The size field tells GetMonitorInfo which structure variant it was given; it has to be
          // set to the extended struct's size before the call so that szDevice is filled in.
          mi.size = (uint)Marshal.SizeOf(mi);

          if (string.IsNullOrEmpty(finder.deviceName))
          {
              return true;
          }

          if ( Win32API.GetMonitorInfo(hMonitor, ref mi))
          {
              // string.Equals is an ordinal, case-sensitive comparison, so deviceName must match
              // szDevice exactly, including case.
              if (finder.deviceName.Equals(mi.szDevice))
              {
                  finder.hMonitor = hMonitor;
                  traceSource.TraceEvent(TraceEventType.Verbose, 0, "MonitorEnumFindProc found monitor: {0}", finder.deviceName);
                  return false;
              }
          }
          else
          {
              int err = Marshal.GetLastWin32Error();
              traceSource.TraceEvent(TraceEventType.Error, 0, "MonitorEnumFindProc failed to find screen {0}: code {1}", finder.deviceName, err);
          }

          return true;
      }

      /// <summary>
      /// Both outputs start at zero and stay zero unless the VCP query succeeds. A device name that
      /// matches no monitor returns false without any trace event, unlike the other monitor-control
      /// methods.
      /// </summary>
      internal static bool GetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, out uint currentValue, out uint maximumValue)
      {
          currentValue = 0;
          maximumValue = 0;

          bool bRet = false;

          var finder = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
          // Null HDC and null clip rectangle make EnumDisplayMonitors visit every display monitor,
          // calling MonitorEnumFindProc until it returns false.
          Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref finder);

          if (finder.hMonitor != IntPtr.Zero)
          {
              uint physStorageCount = GetNumberOfPhysicalMonitors(finder.hMonitor);

              // deviceIndex is zero-based: with a count of 2, indexes 0 and 1 pass and 2 is
              // rejected. A count of 0 rejects every index, including 0.
              if (deviceIndex >= physStorageCount)
              {
                  traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physStorageCount);
                  return false;
              }

              // The array length must equal the count passed to GetPhysicalMonitorsFromHMONITOR
              // and DestroyPhysicalMonitors, since both APIs use that count for the same array.
              var physStore = new Win32API.PhysicalMonitor[physStorageCount];

              // Physical monitor object retrieved from GetPhysicalMonitorsFromHMONITOR API has to be released/destroyed using DestroyPhysicalMonitors API.
              try
              {
                  // If fetching the handles fails, bRet stays false and nothing is traced, but the
                  // finally block still runs.
                  if (Win32API.GetPhysicalMonitorsFromHMONITOR(finder.hMonitor, physStorageCount, physStore))
                  {
                      Win32API.PhysicalMonitor ground = physStore[deviceIndex];

                      Win32API.VirtualControlPanelType vcpType;
                      uint current;
                      uint maximum;

                      // The int is narrowed to a byte; in an unchecked context only the low byte
                      // survives, so 0x110 becomes 0x10.
                      var code = (byte)vcpCode;
                      // The reply's VCP type is not passed on; only the current and maximum values
                      // reach the caller.
                      if (Win32API.GetVCPFeatureAndVCPFeatureReply(ground.hPhysicalMonitor, code, out vcpType, out current, out maximum))
                      {
                          currentValue = current;
                          maximumValue = maximum;
                          bRet = true;
                      }
                      else
                      {
                          traceSource.TraceEvent(TraceEventType.Error, 0, "GetVCPFeatureAndVCPFeatureReply failed, error code: {0}", Marshal.GetLastWin32Error());
                      }
                  }
              }
              finally
              {
                  // close the monitor handle
                  if (!Win32API.DestroyPhysicalMonitors(physStorageCount, physStore))
                  {
                      traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
                  }
              }
          }

          return bRet;
      }

      /// <summary>
      /// The count is returned even when the native call fails, after only an error trace, so
      /// callers rely on their index check against that count.
      /// </summary>
      private static uint GetNumberOfPhysicalMonitors(IntPtr hMonitor)
      {
          uint physStorageCount;
          if (Win32API.GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out physStorageCount))
          {
             traceSource.TraceEvent(TraceEventType.Information, 0, "GetNumberOfPhysicalMonitors detected {0} physical monitors for handle {1}.", physStorageCount, hMonitor);
          }
          else
          {
              int retVal = Marshal.GetLastWin32Error();
              traceSource.TraceEvent(TraceEventType.Error, 0, "GetNumberOfPhysicalMonitors failed: Unable to get number of physical monitors from handle for {0}. Error {1}", hMonitor, retVal);
          }

          return physStorageCount;
      }

      /// <summary>
      /// Returns true only when the monitor is found, the index is in range, the handles are
      /// fetched and SetVCPFeature succeeds. A DestroyPhysicalMonitors failure is traced but does
      /// not change the result.
      /// </summary>
      internal static bool SetVCPParameter(string deviceName, uint deviceIndex, int vcpCode, uint newValue)
      {
          var finder = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
          Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref finder);

          if (finder.hMonitor == IntPtr.Zero)
          {
              traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get handle to monitor for {0}", deviceName);
              return false;
          }

          uint physStorageCount = GetNumberOfPhysicalMonitors(finder.hMonitor);
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter found {0} physical monitors for {1}. Targeting {2}", physStorageCount, deviceName, deviceIndex);

          if (deviceIndex >= physStorageCount)
          {
             traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter has invalid deviceIndex {0} {1}", deviceIndex, physStorageCount);
             return false;
          }

          var physStore = new Win32API.PhysicalMonitor[physStorageCount];

          // Physical monitor object retrieved from GetPhysicalMonitorsFromHMONITOR API has to be released/destroyed using DestroyPhysicalMonitors API.
          try
          {
              if (!Win32API.GetPhysicalMonitorsFromHMONITOR(finder.hMonitor, physStorageCount, physStore))
              {
                  int retVal = Marshal.GetLastWin32Error();
                  traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: Unable to get physical monitor from handle for {0}. Error {1}", deviceName, retVal);
                  return false;
              }

              // vcpCode is narrowed to a byte the same way as in GetVCPParameter.
              if (!Win32API.SetVCPFeature(physStore[deviceIndex].hPhysicalMonitor, (byte)vcpCode, newValue))
              {
                  traceSource.TraceEvent(TraceEventType.Error, 0, "SetVCPParameter failed: SetVCPFeature error code: {0}", Marshal.GetLastWin32Error());
                  return false;
              }

              traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetVCPParameter success for device {0} index {1}", deviceName, deviceIndex);
          }
          finally
          {
              // close the monitor handle
              if (!Win32API.DestroyPhysicalMonitors(physStorageCount, physStore))
              {
                  traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
              }
          }

          // Reached only when the try block finishes without any of its early returns, and after
          // the finally block has released the handles.
          traceSource.TraceEvent(TraceEventType.Information, 0, "SetVCPParameter success: set param {0} to {1}", vcpCode, newValue);
          return true;
      }

      /// <summary>
      /// Returns the length that CapabilitiesRequestAndCapabilitiesReply expects as its
      /// capabilitiesLength argument. The length stays 0 on every failure path.
      /// </summary>
      internal static bool GetCapabilitiesStringLength(string deviceName, uint deviceIndex, string capabilities, out uint length)
      {
          bool bRet = false;
          length = 0;

          var finder = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
          Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref finder);

          if (finder.hMonitor == IntPtr.Zero)
          {
              traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid monitor handle for {0}", deviceName);
              return false;
          }

          uint physStorageCount = GetNumberOfPhysicalMonitors(finder.hMonitor);
          if (deviceIndex >= physStorageCount)
          {
              traceSource.TraceEvent(TraceEventType.Error, 0, "GetCapabilitiesStringLength has invalid deviceIndex {0} {1}", deviceIndex, physStorageCount);
              return false;
          }

          var physStore = new Win32API.PhysicalMonitor[physStorageCount];

          // Physical monitor object retrieved from GetPhysicalMonitorsFromHMONITOR API has to be released/destroyed using DestroyPhysicalMonitors API.
          try
          {
              // The && short-circuits, so the length is queried only after the handles are
              // fetched. A failure in either call leaves bRet false without its own trace event.
              if (Win32API.GetPhysicalMonitorsFromHMONITOR(finder.hMonitor, physStorageCount, physStore) &&
                  Win32API.GetCapabilitiesStringLength(physStore[deviceIndex].hPhysicalMonitor, out length))
              {
                  bRet = true;
              }
          }
          finally
          {
              // close the monitor handle
              if (!Win32API.DestroyPhysicalMonitors(physStorageCount, physStore))
              {
                  traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
              }
          }

          return bRet;
      }

      /// <summary>
      /// public on an internal class, so callers outside the assembly still cannot reach it.
      /// capabilities is assigned on every path: String.Empty on the early exits, otherwise the
      /// buffer's contents, which may be empty if the native call failed.
      /// </summary>
      public static bool CapabilitiesRequestAndCapabilitiesReply(string deviceName, uint deviceIndex, uint capabilitiesLength, out string capabilities)
      {
          var finder = new Win32API.MonitorFindStruct() { deviceName = deviceName, hMonitor = IntPtr.Zero };
          Win32API.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumFindProc, ref finder);

          if (finder.hMonitor == IntPtr.Zero)
          {
             traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid monitor handle for {0}", deviceName);
             capabilities = String.Empty;
             return false;
          }

          uint physStorageCount = GetNumberOfPhysicalMonitors(finder.hMonitor);
          if (deviceIndex >= physStorageCount)
          {
             traceSource.TraceEvent(TraceEventType.Error, 0, "CapabilitiesRequestAndCapabilitiesReply has invalid deviceIndex {0} {1}", deviceIndex, physStorageCount);
             capabilities = String.Empty;
             return false;
          }

          bool bRet = false;
          var physStore = new Win32API.PhysicalMonitor[physStorageCount];
          var capsReply = new StringBuilder();
          // The StringBuilder is the native output buffer, so its capacity is raised to the
          // reported length first; a length of 200 yields a capacity of at least 200.
          // Convert.ToInt32 throws OverflowException for lengths above int.MaxValue.
          capsReply.EnsureCapacity(Convert.ToInt32(capabilitiesLength));

          // Physical monitor object retrieved from GetPhysicalMonitorsFromHMONITOR API has to be released/destroyed using DestroyPhysicalMonitors API.
          try
          {
              if (Win32API.GetPhysicalMonitorsFromHMONITOR(finder.hMonitor, physStorageCount, physStore))
              {
                  if (Win32API.CapabilitiesRequestAndCapabilitiesReply(physStore[deviceIndex].hPhysicalMonitor, capsReply, capabilitiesLength))
                  {
                      bRet = true;
                  }
                  else
                  {
                     // This failure goes to standard output, not to traceSource, so trace
                     // listeners do not see it.
                     Console.WriteLine("CapabilitiesRequestAndCapabilitiesReply Failed because {0}", Marshal.GetLastWin32Error());
                  }
              }
          }
          finally
          {
              // close the monitor handle
              if (!Win32API.DestroyPhysicalMonitors(physStorageCount, physStore))
              {
                  traceSource.TraceEvent(TraceEventType.Error, 0, "DestroyPhysicalMonitors failed : error code: {0}", Marshal.GetLastWin32Error());
              }
          }

          // Read after the finally block; the text is already held in the managed StringBuilder,
          // so destroying the physical monitor handles does not affect it.
          capabilities = capsReply.ToString();
          return bRet;
      }

   }
}
