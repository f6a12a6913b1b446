using System;
using System.Diagnostics;
using System.IO;
using FTD2XX_NET;
using PRIRORA.Severity;

namespace SyncCard
{
	using CardInfoNode = FTDI.FT_DEVICE_INFO_NODE;

	internal static class XmlFileContextServerLayout
	{
		/// <summary>
		/// Gets the path of the FTD2XX.DLL driver file.
		/// </summary>
		/// <value>
		/// The FTD2XX.DLL file path.
		/// </value>
		public static string EnablePane
		{
			get
			{
				// The driver DLL is expected in the Windows system folder; LoadPage only checks
				// that this file exists.
				return Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar +
					"FTD2XX.DLL";
			}
		}

		/// <summary>
		/// Determines whether the card drivers are present.
		/// </summary>
		/// <returns>
		///   <c>true</c> if the card drivers are present; otherwise, <c>false</c>.
		/// </returns>
		public static bool LoadPage { get { return File.Exists(EnablePane); } }

		/// <summary>
		/// Searches for presence of all connected FTDI devices
		/// </summary>
		/// <param name="ftdi">The FTDI driver object.</param>
		/// <param name="trace">The trace source to log to.</param>
		/// <returns>The device info list, or null if there are no devices or an error occurred.</returns>
		public static CardInfoNode[] SearchPartition(this FTDI ftdi,
													  SeverityTraceSource trace)
		{
			try
			{
				// Find out how many devices there are
				var devCount = 0u;
				// A failed count, a count of zero, a failed list fetch and an exception all return
				// null, so callers cannot tell these cases apart.
				var status = ftdi.GetNumberOfDevices(ref devCount);
				if (status != FTDI.FT_STATUS.FT_OK)
				{
					trace.TraceEvent(TraceEventType.Error, 0,
						"GetDeviceInfoList: Failed to get number of FTDI devices error: " + status);
					return null;
				}

				// Found something - see if there are any actual devices
				if (devCount == 0)
				{
					trace.TraceEvent(TraceEventType.Warning, 0,
						"GetDeviceInfoList: number of FTDI devices is 0");
					return null;
				}

				// Allocate storage for device info list
				var devInfoList = new CardInfoNode[devCount];

				// Populate device info list
				status = ftdi.GetDeviceList(devInfoList);
				// This failure is not logged, unlike the others.
				if (status != FTDI.FT_STATUS.FT_OK)
				{
					// Sometimes if someone has just connected a card, the device list will not be populated.
					return null;
				}

				return devInfoList;
			}
			catch (Exception exception)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
					"GetDeviceInfoList: Exception: " + exception.Message);
				return null;
			}
		}
	}
}
