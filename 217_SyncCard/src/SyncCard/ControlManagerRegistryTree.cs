/*
 * Finds the FTDI driver library in the system folder and lists attached FTDI devices, logging
 * failures to the given trace and returning null instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using FTD2XX_NET;
using PRIRORA.Severity;

namespace SyncCard
{
	static class ControlManagerRegistryTree
	{
		public static string ConnectWindow => Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar + "FTD2XX.DLL";
		public static bool TestStream => File.Exists(ConnectWindow);

		/// <summary>
		/// Returns null on a failed count, zero devices, a failed list query or any exception, so
		/// callers check only for null.
		/// </summary>
		public static FTDI.FT_DEVICE_INFO_NODE[] DetachBookmark(this FTDI ftdi, SeverityTraceSource trace)
		{
			try {
				uint devices = 0;
				FTDI.FT_STATUS status = ftdi.GetNumberOfDevices(ref devices);
				if (status != FTDI.FT_STATUS.FT_OK) {
					trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Failed to get number of FTDI devices error: " + status);
					return null;
				}

				if (devices == 0) {
					trace.TraceEvent(TraceEventType.Warning, 0, "GetDeviceInfoList: number of FTDI devices is 0");
					return null;
				}

				// Sized from the count just read so the driver fills one node per device.
				var deviceInfoList = new FTDI.FT_DEVICE_INFO_NODE[devices];
				status = ftdi.GetDeviceList(deviceInfoList);
				return status == FTDI.FT_STATUS.FT_OK ? deviceInfoList : null;
			} catch (Exception e) {
				trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Exception: " + e.Message);
				return null;
			}
		}
	}
}
