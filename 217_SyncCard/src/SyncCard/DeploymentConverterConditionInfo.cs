/*
 * Helper code for the FTDI USB driver library: one property builds the path of FTD2XX.DLL in the
 * Windows system folder, and another reports whether that file exists. An extension method on an
 * FTDI object reads the number of connected devices and then fills an array of that size with
 * their info nodes. Every failure path logs to the given trace source and returns null, so callers
 * must treat null as "no usable device list".
 */
using System;
using System.IO;
using System.Management;
using FTD2XX_NET;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    internal static class DeploymentConverterConditionInfo
    {
        public static string ProcessPlugin
        {
            get
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar + "FTD2XX.DLL";
                PriroraAssert.Assert(path != null);
                return path;
            }
        }
        public static bool DisconnectNetwork
        {
            // Checks the file system again on each read, so the result follows the DLL being added
            // or removed.
            get { return File.Exists(ProcessPlugin); }
        }

        public static FTDI.FT_DEVICE_INFO_NODE[] ReplaceControl(this FTDI activeManager, SeverityTraceSource wrapperSet)
        {
            PriroraAssert.Assert(activeManager != null);
            PriroraAssert.Assert(wrapperSet != null);

            try
            {
                uint numberOfDevices = 0;
                FTDI.FT_STATUS ftStatus = activeManager.GetNumberOfDevices(ref numberOfDevices);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetDeviceInfoList: Failed to get number of FTDI devices error: " + ftStatus);
                    return null;
                }

                // Zero devices is logged only as a warning, but still returns null and not an
                // empty array.
                if (numberOfDevices == 0)
                {
                    wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "GetDeviceInfoList: number of FTDI devices is 0");
                    return null;
                }

                // The array is sized from the count just read and GetDeviceList fills it; a non-OK
                // status there returns null silently, without a trace message.
                FTDI.FT_DEVICE_INFO_NODE[] returned_device_list = new FTDI.FT_DEVICE_INFO_NODE[numberOfDevices];
                ftStatus = activeManager.GetDeviceList(returned_device_list);
                return ftStatus != FTDI.FT_STATUS.FT_OK ? null : returned_device_list;
            }
            catch (Exception ex)
            {
                wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetDeviceInfoList: Exception: " + ex.Message);
                return null;
            }
        }
    }
}
