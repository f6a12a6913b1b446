/*
 * WinTimer whose counts come from the Win32 QueryPerformanceCounter and whose frequency comes from
 * QueryPerformanceFrequency, with call results reported to the supplied trace source.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.Utils.NativeInterop.Win32;


namespace PRIRORA.TalbeVik.Platform
{
	public class PerformanceCounter : WinTimer
	{
		private readonly SeverityTraceSource trace;

		public PerformanceCounter(SeverityTraceSource trace)
		{
			this.trace = trace;
		}

		protected override long ReadCount()
		{
			int nret;
			nret = Kernel32.QueryPerformanceCounter(out long timerCount);
			// Whatever the call returns, the count it wrote is returned; a nonzero return only
			// adds a trace entry.
			if (nret != 0)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
						String.Format("QueryPerformanceCounter failed with error {0}. Got Count of {1}", nret, timerCount));
			}
			return timerCount;
		}

		protected override void InitialiseFrequency()
		{
			int nret;
			nret = Kernel32.QueryPerformanceFrequency(out long frequency);
			if (nret != 0)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
						String.Format("QueryPerformanceFrequency failed with error {0}. Got frequency of {1}", nret, frequency));
			}

			// Stored in counts per second, the divisor WinTimer uses for Duration; this runs from
			// the base constructor.
			Frequency = frequency;
		}
	}
}
