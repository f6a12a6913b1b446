using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared
{
    /// <summary>
    /// Manager to kill specified processes.
    /// </summary>
    public static class ProcessKiller
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProcessKiller", SourceLevels.Information);

        /// <summary>
        /// Kill a given process.
        /// It will be restarted automatically by SSS.
        /// </summary>
        /// <param name="sssAppId">The SSS app id defining the specific process to kill.</param>
        /// <param name="processName">The process name to kill.</param>
        public static void KillProcess(string sssAppId, string processName)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(sssAppId));
            PriroraAssert.Assert(!string.IsNullOrEmpty(processName));

            trace.TraceEvent(TraceEventType.Information, 0, "User requested kill process with ID {0}, name {1}", sssAppId, processName);

            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                RequestRestart(sssAppId);
            }
            else
            {
                KillProcessesByName(processName);
            }
        }

        private static void RequestRestart(string sssAppId)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(sssAppId));

            trace.TraceEvent(TraceEventType.Information, 0, "Requesting SSS restart app with ID {0}", sssAppId);
            SystemStartSequencerClient.Instance.RequestRestart(sssAppId, "User requested restart");
        }

        /// <summary>
        /// Find and kill the process.
        /// WARNING: We should only do this as a fall back because there is a risk of duplicate hardware controllers.
        /// </summary>
        /// <param name="processName">Expects name of process without trailing vsd/exe. Ex: WPFKeyboard</param>
        private static void KillProcessesByName(string processName)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(processName));

            trace.TraceEvent(TraceEventType.Information, 0, "User requested kill processes with name {0}", processName);
            try
            {
                // Process names are matched without extension. Several processes may match, and
                // all of them are killed.
                var processes = Process.GetProcessesByName(processName);
                foreach (var process in processes)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "Manually killing process {0}", process.ProcessName);

                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        // couldn't kill this one, carry on with the others
                        trace.TraceEvent(TraceEventType.Error, 0, "Could not manually kill process {0} with {1}", processName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Could not manually kill process {0} with {1}", processName, ex);
            }
        }
    }
}
