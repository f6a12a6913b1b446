using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using static PRIRORA.UtilsLib.ProcessUtil;

namespace PRIRORA.NetworkUtils.Platform
{
    public static class ConfigDspAdapter
    {
        // IP address of the main DSP
        public const string LIVE_MAIN_DSP_IP_ADDR = "198.51.100.1";


        // They MUST be the same as the ones in the DSP setup control
        public const string OWN_IP_ADDR = "198.51.100.0";
        public const string OWN_SUB_NET_MASK = "255.255.0.0";

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ConfigDspAdapter", SourceLevels.Information);
     
        private static readonly object s_restartInProgressLock = new object();


        /// <summary>
        /// Checks if the given dsp adapter is in error state. 
        /// If it is in error state, it attempts to restart.
        /// </summary>
        /// <param name="id">Dsp adapter id</param>
        /// <param name="restartAttempts">Number of restart attempts</param>
        /// <returns>True if all is OK, false otherwise</returns>
        public static bool CheckAdapterAndRestart(NetAdapterId id, int restartAttempts)
        {
            // if we are in native mode (no embedded hardware). There is no DSP network adapter.
            if (!HasEmbeddedNetworkHardware)
            {
                return true;
            }

            // Stays InvalidOrError unless a detected adapter reports its own code.
            ConfigManagerErrorCode configManagerErrCode = ConfigManagerErrorCode.InvalidOrError;
            AdapterConfig config = NetworkAdapters.Instance.GetAdapterConfig(id);

            if (config != null && config.HardwareDetected)
                configManagerErrCode = config.GetConfigManagerErrorCode();
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Dsp adapter '{0}' not found!", id);
                return false;
            }

            if (configManagerErrCode == ConfigManagerErrorCode.DeviceOk)
                return true;

            s_trace.TraceEvent(TraceEventType.Error, 0, "Dsp adapter error code: {0}", configManagerErrCode);

            // With restartAttempts of zero or less, no restart is tried and an adapter in error
            // returns false.
            for (int i = 0; i < restartAttempts; i++)
            {
                RestartAdapter(config);

                // Gives the device 5 seconds to come back before the error code is read again.
                // With 3 attempts, a failing adapter blocks the caller for at least 15 seconds
                // plus devcon run time.
                Thread.Sleep(5000);

                configManagerErrCode = config.GetConfigManagerErrorCode();

                if (configManagerErrCode == ConfigManagerErrorCode.DeviceOk)
                    return true;
                
                s_trace.TraceEvent(TraceEventType.Error, 0, "Dsp adapter error code: {0}", configManagerErrCode);
            }

            s_trace.TraceEvent(TraceEventType.Critical, 0, "Dsp adapter is in an error state: {0}", configManagerErrCode);

            return false;
        }


        private static void RestartAdapter(AdapterConfig config)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "RestartAdapter called for {0}", config.ConnectionName);
            RestartAdapter(config.PnpDeviceId);
        }


        public static bool RestartAdapter(string pnpDeviceId)
        {
            if (String.IsNullOrWhiteSpace(pnpDeviceId))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "RestartAdapter: Failed to get pnp device id");
                return false;
            }

            // only one restart at a time
            bool bGotLock = Monitor.TryEnter(s_restartInProgressLock);

            if (!bGotLock)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "RestartAdapter, cannot perform restart, there is one already in progress");
                return false;
            }

            try
            {
                // Drops the last backslash-separated segment of the PnP device id, so the pattern
                // passed to devcon below matches every instance under that parent path. A
                // pnpDeviceId with no backslash makes LastIndexOf return -1 and Substring throw,
                // which is caught and logged below.
                pnpDeviceId = pnpDeviceId.Substring(0, (pnpDeviceId.LastIndexOf("\\")));

                Process restartAdapterProcess = new Process();

                // devcon.exe must sit under Utils\Tools next to the running executable.
                restartAdapterProcess.StartInfo.FileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\Utils\\Tools\\devcon.exe";
                // Any double quotes are removed from the id so it cannot close the quoted argument
                // early. The trailing '*' makes devcon treat the id as a wildcard pattern.
                restartAdapterProcess.StartInfo.Arguments = "restart \"" + pnpDeviceId.Replace("\"", "") + "*\"";
                restartAdapterProcess.StartInfo.UseShellExecute = true;
                restartAdapterProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                restartAdapterProcess.StartInfo.RedirectStandardOutput = false;
                restartAdapterProcess.StartInfo.RedirectStandardError = false;

                s_trace.TraceEvent(TraceEventType.Information, 0, "RestartAdapter: launching external devcon.exe process to restart adapter device '{0}'", pnpDeviceId);

                restartAdapterProcess.Start();

                // Polls once a second until devcon exits, with no timeout, so a devcon that hangs
                // blocks this thread and holds the restart lock.
                while (!restartAdapterProcess.HasExited)
                {
                    Thread.Sleep(1000);
                }

                restartAdapterProcess.Close();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
                return false;
            }
            finally
            {
                Monitor.Exit(s_restartInProgressLock);
            }

            // This is reached only when devcon ran to completion, so true means a restart was
            // attempted, not that the device came back.
            return true;
        }
    }
}
