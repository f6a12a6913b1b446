namespace FrontPanel.Shared
{
    using System;
    using System.Diagnostics;
    using PRIRORA.Severity;
    using PRIRORA.SystemStartSequencerClientLib;

    /// <summary>
    /// The process actions.
    /// </summary>
    public static class PageSet
    {
        /// <summary>
        /// Restarts the process through the start sequencer when available, otherwise kills it by name.
        /// </summary>
        /// <param name="idToRestart">The id of the app to restart.</param>
        /// <param name="fallbackProcessName">The name of the processes to kill otherwise.</param>
        public static void EnablePane(string idToRestart, string fallbackProcessName)
        {
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested kill process with ID {0}, name {1}", idToRestart, fallbackProcessName);

            // A restart goes through the start sequencer when CloseWindow is true; only otherwise
            // are processes killed by name.
            if (TreeNodeEventArgsServerLayout.CloseWindow)
            {
                RequestRestart(idToRestart);
            }
            else
            {
                KillProcessesByName(fallbackProcessName);
            }
        }

        /// <summary>
        /// Asks the start sequencer to restart the app.
        /// </summary>
        /// <param name="idToRestart">The id to restart.</param>
        private static void RequestRestart(string idToRestart)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Requesting SSS restart app with ID {0}", idToRestart);

            TreeNodeEventArgsServerLayout.DisconnectEditor.BuildDomain(idToRestart, "User requested restart");
        }

        /// <summary>
        /// Stop generic process by name
        /// </summary>
        /// <param name="nameOfProcess">name process</param>
        private static void KillProcessesByName(string nameOfProcess)
        {
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested kill processes with name {0}", nameOfProcess);
            // Each kill has its own try, so a process that fails to be killed is logged with
            // the exception and the rest are still killed.
            try
            {
                // GetProcessesByName takes the name without a ".exe" extension and returns an
                // empty array when nothing matches, so the loop then does nothing.
                foreach (var process in Process.GetProcessesByName(nameOfProcess))
                {
                    // kill all the processes related to the named one
                    SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Manually killing process {0}", process.ProcessName);
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        // couldn't kill this process, carry on with the others
                        SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Could not manually kill process {0} with {1}", nameOfProcess, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // couldn't kill the process
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Could not manually kill process {0} with {1}", nameOfProcess, ex);
            }
        }
    }
}
