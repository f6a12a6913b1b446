using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using FTD2XX_NET;

namespace SyncCard
{
	internal static class FormAttributeAspectToken
	{
		/// <summary>
		/// the place where applications should be dropping their 
		/// drivers
		/// </summary>
		public static string DeployCommand
		{
			// Builds the path of FTD2XX.DLL in the system folder.
			get { return Environment.GetFolderPath(Environment.SpecialFolder.System)
							+ Path.DirectorySeparatorChar + "FTD2XX.DLL"; }
		}

		/// <summary>
		/// True if IO drivers (ftd2xx.dll) is already installed in the system folder
		/// </summary>
		public static bool AttachFile
		{
			// Only checks that the file exists; the DLL is not loaded here.
			get { return File.Exists(DeployCommand); }
		}

		/// <summary>
		/// Returns null on any failure or when no devices are found, so callers cannot tell "no
		/// devices" from an error.
		/// </summary>
		public static FTDI.FT_DEVICE_INFO_NODE[] ReduceSelection(this FTDI ftdi, SeverityTraceSource trace)
		{
			try
			{
				uint deviceCount = 0;

				FTDI.FT_STATUS status = ftdi.GetNumberOfDevices(ref deviceCount);
				if (status != FTDI.FT_STATUS.FT_OK)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Failed to get number of FTDI devices error: " + status);
					return null;
				}

				if (deviceCount == 0)
				{
					trace.TraceEvent(TraceEventType.Warning, 0, "GetDeviceInfoList: number of FTDI devices is 0");
					return null;
				}

				// Allocate storage for unfiltered device info
				var devicelist = new FTDI.FT_DEVICE_INFO_NODE[deviceCount];

				// populate unfiltered device info and return it
				status = ftdi.GetDeviceList(devicelist);
				return status == FTDI.FT_STATUS.FT_OK ? devicelist : null;
			}
			catch(Exception e)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Exception: " + e.Message);
				return null;
			}
		}
	}
}
