/*
 * Powers off the machine by starting the Windows shutdown tool with -p -f, which turns the
 * computer off at once and forces running applications closed.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;


namespace PRIRORA.TalbeVik.Platform
{
	public static class PowerManagement
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("PowerManagement",
				SourceLevels.Information);

		/// <summary>
		///   Power off the computer
		/// </summary>
		public static void PowerOff()
		{
			trace.TraceInformation("Powering off.");

			try
			{
				Process.Start(new ProcessStartInfo("shutdown", "-p -f") { CreateNoWindow = true, UseShellExecute = false });
			}
			catch (Exception ex)
			{
				// A failure to start the process is only traced, so callers get no exception.
				trace.TraceEvent(TraceEventType.Error, 0, "Error while trying to power off: {0}", ex);
			}
		}
	}
}
