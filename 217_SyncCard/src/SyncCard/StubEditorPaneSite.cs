/*
 * Checks whether the FTDI driver DLL is in the system folder, and extends FTDI with a device
 * listing that returns null instead of throwing.
 */
using System;
using System.IO;
using FTD2XX_NET;
using PRIRORA.Severity;
using System.Diagnostics;

namespace SyncCard
{
    /// <summary>
    /// Simple extension methods
    /// </summary>
    internal static class StubEditorPaneSite
    {
        public static string LoadMenuItem => Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar + "FTD2XX.DLL";

        /// <summary>
        /// Determines if the FTDI driver is installed.
        /// </summary>
        public static bool RebuildNode => File.Exists(LoadMenuItem);

        public static FTDI.FT_DEVICE_INFO_NODE[] DetachMenu(this FTDI ftdi, SeverityTraceSource trace)
        {
            try
            {
                uint deviceCount = 0;
                var status = ftdi.GetNumberOfDevices(ref deviceCount);

                if (status != FTDI.FT_STATUS.FT_OK)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Failed to get number of FTDI devices error: " + status);
                    return null;
                }

                // A zero count also returns null, so to a caller null means either an error or no
                // devices.
                if (deviceCount == 0)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "GetDeviceInfoList: number of FTDI devices is 0");
                    return null;
                }

                // The array is sized from the count just read and filled by GetDeviceList; a
                // non-OK status returns null with no trace entry.
                var devices = new FTDI.FT_DEVICE_INFO_NODE[deviceCount];
                status = ftdi.GetDeviceList(devices);
                return status == FTDI.FT_STATUS.FT_OK ? devices : null;
            }
            catch (Exception ex)
            {
                // Exceptions from the driver wrapper are logged and give the same null result.
                trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Exception: " + ex.Message);
                return null;
            }
        }
    }
}
