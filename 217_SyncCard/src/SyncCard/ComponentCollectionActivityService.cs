/*
 * Lists the attached FTDI devices and checks for the FTDI driver library. LoadActivity is an
 * extension on an FTDI instance: it asks for the device count, sizes an array to that count and
 * has the driver fill it. It returns null when the count or the list call fails, when no devices
 * are found, or when any exception is thrown, and it logs each of these cases to the supplied
 * trace source. BuildMemory gives the path FTD2XX.DLL would have in the system folder, and
 * ClonePane tells whether a file exists at that path.
 */
using System;
using System.Diagnostics;
using System.IO;

using FTD2XX_NET;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    internal static class ComponentCollectionActivityService
    {
        /// <summary>
        ///     Static extension method to return the device information list.
        /// </summary>
        public static FTDI.FT_DEVICE_INFO_NODE[] LoadActivity(this FTDI ftdi, SeverityTraceSource trace)
        {
            PriroraAssert.Assert(ftdi != null);
            PriroraAssert.Assert(trace != null);

            try
            {
                uint deviceCount = 0;
                // The count is read first because GetDeviceList needs an array of the right
                // length.
                FTDI.FT_STATUS status = ftdi.GetNumberOfDevices(ref deviceCount);
                if (status != FTDI.FT_STATUS.FT_OK)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Failed to get number of FTDI devices error: " + status);
                    return null;
                }
            
                // No devices gives null rather than an empty array, so callers must check for null
                // and not rely on Length.
                if (deviceCount == 0)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "GetDeviceInfoList: number of FTDI devices is 0");
                    return null;
                }
            
                FTDI.FT_DEVICE_INFO_NODE[] deviceList = new FTDI.FT_DEVICE_INFO_NODE[deviceCount];
                status = ftdi.GetDeviceList(deviceList);
                // If the list call fails, the partly filled array is dropped and null is returned;
                // the status itself is not logged here.
                return (status != FTDI.FT_STATUS.FT_OK) ? null : deviceList;
            }
            catch (Exception ex)
            {
                // Any exception from the driver calls is logged with its message only and turned
                // into null, so nothing is thrown past the asserts.
                trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Exception: " + ex.Message);
                return null;
            }
        }


        public static string BuildMemory
        {
            get
            {
                string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
                char separator = Path.DirectorySeparatorChar;
                // Plain string concatenation: for a system folder "C:\Windows\system32" the result
                // is "C:\Windows\system32\FTD2XX.DLL".
                string driverPath  = systemFolder + separator + "FTD2XX.DLL";
                PriroraAssert.Assert(driverPath != null);
                return driverPath;
            }
        }

        /// <summary>
        /// Checks the disk on every read; nothing is cached.
        /// </summary>
        public static bool ClonePane => File.Exists(BuildMemory);
    }
}
