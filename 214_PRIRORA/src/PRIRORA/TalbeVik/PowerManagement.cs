/*
 * Shuts the machine down by starting the Windows shutdown command, logging the attempt and any
 * failure.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik
{
    public class PowerManagement
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PowerManagement", System.Diagnostics.SourceLevels.Information);

        public static void PowerOff()
        {
            trace.TraceInformation("Powering off.");

            try
            {
                // "-p -f" turns the computer off without delay and forces open applications to
                // close, with no window or shell.
                ProcessStartInfo powerOffStartInfo = new ProcessStartInfo("shutdown", "-p -f") { CreateNoWindow = true, UseShellExecute = false };
                Process.Start(powerOffStartInfo);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so PowerOff returns normally either way.
                trace.TraceEvent(TraceEventType.Error, 0, "Error while trying to power off: {0}", ex);
            }
        }
    }
}
