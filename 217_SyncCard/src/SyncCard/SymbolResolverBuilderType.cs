/*
 * Finds the FTDI driver DLL in the Windows system folder and lists attached FTDI devices through
 * an extension method on FTDI. Every failure returns null: a failed count query, zero devices, a
 * failed list call or any exception, each logged to the caller's trace.
 */
using System;
using System.Diagnostics;
using System.IO;
using FTD2XX_NET;
using PRIRORA.Severity;

namespace SyncCard
{
    internal static class SymbolResolverBuilderType
    {
        //Properties

        public static string SplitReference => Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar + "FTD2XX.DLL";

        /// <summary>
        /// This rebuilds the path and checks the disk on every read, so the result can change
        /// between calls.
        /// </summary>
        public static bool ClearCommand => File.Exists(SplitReference);

        //Methods

        public static FTDI.FT_DEVICE_INFO_NODE[] IncreaseProcess(this FTDI ftdi, SeverityTraceSource trace)

        {
            try
            {
                uint nCount = 0;
                var ftStatus = ftdi.GetNumberOfDevices(ref nCount);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Failed to get number of FTDI devices error: " + ftStatus);
                    return null;
                }
                if (nCount == 0)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "GetDeviceInfoList: number of FTDI devices is 0");
                    return null;
                }
                // The array is sized to the reported count; if GetDeviceList then fails, the whole
                // array is discarded and null is returned.
                var ftDeviceInfo = new FTDI.FT_DEVICE_INFO_NODE[nCount];
                ftStatus = ftdi.GetDeviceList(ftDeviceInfo);
                return ftStatus == FTDI.FT_STATUS.FT_OK ? ftDeviceInfo : null;
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetDeviceInfoList: Exception: " + e.Message);
                return null;
            }
        }
    }
}
