/*
 * Supplies WinTimer with readings from the Windows high-resolution counter through
 * QueryPerformanceCounter and QueryPerformanceFrequency. WinTimer divides the difference between
 * two ReadCount values by Frequency to get seconds, so a frequency of 10,000,000 and a difference
 * of 30,000,000 counts give a Duration of 3.0. A failure of either call is logged with the Win32
 * error code, and the returned value is used anyway.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using System.Runtime.InteropServices;

namespace PRIRORA.TalbeVik.WinTimersLib
{
	public class PerformanceCounter : WinTimer
	{
		private readonly SeverityTraceSource m_trace;

		[DllImport("KERNEL32", SetLastError = true)]
		extern private static bool QueryPerformanceCounter(
			out long count
			);

		[DllImport("Kernel32.dll", SetLastError = true)]
		extern private static bool QueryPerformanceFrequency(
			out long frequency
			);

		public PerformanceCounter(SeverityTraceSource trace)
		{
			m_trace = trace;
		}
		/// <summary>
		/// Gets the current count value from the QPC
		/// </summary>
		/// <returns>number of counts</returns>
		protected override long ReadCount()
		{
			long count;
			// SetLastError = true on the import lets GetLastWin32Error report this call's failure
			// code.
			if (!QueryPerformanceCounter(out count))
			{
				int err = Marshal.GetLastWin32Error();
				m_trace.TraceEvent(TraceEventType.Error, 0, string.Format("QueryPerformanceCounter failed with error {0}. Got Count of {1}", err, count));
			}
			return count;
		}

		/// <summary>
		/// Gets the Frequency of the QPC
		/// </summary>
		protected override void InitialiseFrequency()
		{
			// This method runs from the WinTimer constructor, before this class's constructor has
			// assigned m_trace.
			long perfCount;
			if (!QueryPerformanceFrequency(out perfCount))
			{
				int err = Marshal.GetLastWin32Error();
				m_trace.TraceEvent(TraceEventType.Error, 0,
					string.Format("QueryPerformanceFrequency failed with error {0}. Got frequency of {1}", err, perfCount));
			} 
			Frequency = perfCount;
		}
	}
}
