/*
 * Holds shared address constants for the DSP link and restarts a faulty network adapter.
 * CheckAdapterAndRestart looks the adapter up through the NetworkAdapters singleton and reads its
 * configuration manager error code. While that code is not DeviceOk, it calls RestartAdapter,
 * which runs devcon.exe from the Utils\Tools folder beside the executable against the device's PnP
 * id. A static lock lets only one restart run at a time, and a second caller gets false at once
 * rather than waiting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.CmdInterp;

using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// constants and code shared by multiple projects
    /// </summary>
    public static class ConfigDspAdapter
    {
        /// <summary>
        /// target EGU box
        /// </summary>
        public const string MAIN_DSP_IP_ADDR = "198.51.100.1";

        /// <summary>
        /// "locall" ip address
        /// </summary>
        public const string OWN_IP_ADDR = "198.51.100.0";

        /// <summary>
        /// "loaclal" subnet "netmask"
        /// </summary>
        public const string OWN_SUB_NET_MASK = "255.255.0.0";

        public const string LIVE_DSP_IP_NETWORK_PREFIX = "198.51.100";

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ConfigDspAdapter", SourceLevels.Information);
        /// <summary>
        /// Used only with Monitor.TryEnter and never waited on, so concurrent restart requests are
        /// refused instead of queued.
        /// </summary>
        private static readonly object s_restartInProgressLock = new object();
        

        /// <summary>
        /// Checks the adapter for a config manager error and restarts it
        /// up to the given number of attempts while the error persists.
        /// </summary>
        /// <returns>True, if check succeeded; else, False</returns>
        public static bool CheckAdapterAndRestart(NetAdapterId id, int restartAttempts)
        {
            // On machines without embedded network hardware the check is skipped and reported as
            // success.
            if (!ProcessUtil.HasEmbeddedNetworkHardware)
            {
                return true;
            }
            ConfigManagerErrorCode configError = ConfigManagerErrorCode.InvalidOrError;
            AdapterConfig adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(id);
            // A missing config or undetected hardware returns false before any restart is tried.
            if (adapterConfig != null && adapterConfig.HardwareDetected)
            {
                configError = adapterConfig.GetConfigManagerErrorCode();
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Dsp adapter '{0}' not found!", id);
                return false;
            }
            if (configError == ConfigManagerErrorCode.DeviceOk)
            {
                return true;
            }
            s_trace.TraceEvent(TraceEventType.Error, 0, "Dsp adapter error code: {0}", configError);
            // With restartAttempts of 0 or less the loop is skipped, so an adapter already in
            // error returns false without a restart. Each attempt waits 5 seconds before
            // re-reading the code, so 3 attempts block the caller for at least 15 seconds plus
            // devcon run time.
            for (int count = 0; count < restartAttempts; ++count)
            {
                // The private overload discards the public method's bool, so a refused or failed
                // restart shows up only through the re-read error code.
                RestartAdapter(adapterConfig);
                Thread.Sleep(5000);
                configError = adapterConfig.GetConfigManagerErrorCode();
                if (configError == ConfigManagerErrorCode.DeviceOk)
                {
                    return true;
                }
                s_trace.TraceEvent(TraceEventType.Error, 0, "Dsp adapter error code: {0}", configError);
            }

            s_trace.TraceEvent(TraceEventType.Critical, 0, "Dsp adapter is in an error state: {0}", configError);

            return false;
        }

        private static void RestartAdapter(AdapterConfig config)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "RestartAdapter called for {0}", config.Id);
            RestartAdapter(config.PnpDeviceId);
        }      
        public static bool RestartAdapter(string pnpDeviceId)
        {
            if (string.IsNullOrWhiteSpace(pnpDeviceId))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "RestartAdapter: Failed to get pnp device id");
                return false;
            }

            if (!Monitor.TryEnter(s_restartInProgressLock))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "RestartAdapter, cannot perform restart, there is one already in progress");
                return false;
            }

            try
            {
                // Drops the last backslash segment, e.g. PCI\VEN_X&DEV_Y\4&ABC becomes
                // PCI\VEN_X&DEV_Y, and the trailing * in the arguments then matches every instance
                // under that prefix. An id with no backslash makes Substring throw, which the
                // catch turns into false.
                pnpDeviceId = pnpDeviceId.Substring(0, pnpDeviceId.LastIndexOf("\\"));
                Process process = new Process();
                process.StartInfo.FileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\Utils\Tools\devcon.exe";
                // Quotes are stripped from the id so the argument stays a single quoted token.
                process.StartInfo.Arguments = "restart \"" + pnpDeviceId.Replace("\"", "") + "*\"";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.RedirectStandardError = false;
                s_trace.TraceEvent(TraceEventType.Information, 0, "RestartAdapter: launching external devcon.exe process to restart adapter device '{0}'", pnpDeviceId);
                process.Start();
                // Polls once a second until devcon exits, with no timeout, so this thread and the
                // restart lock are held for as long as devcon runs.
                while (!process.HasExited)
                {
                    Thread.Sleep(1000);
                }
                process.Close();
            }
            catch (Exception err)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", err);
                return false;
            }
            finally
            {
                // Released in finally so an exception during launch still frees the lock for later
                // restarts.
                Monitor.Exit(s_restartInProgressLock);
            }

            // Returns true whenever devcon ran to exit, even if devcon itself failed.
            // False means an empty id, a restart already in progress, or an exception during the restart.
            return true;
        }
    }
}
