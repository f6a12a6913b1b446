using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.WinTimersLib
{
	/// <summary>
	/// Performs tests to ensure the consistency of the TickCount value against the QueryPerformanceCount for a certain time interval
	/// </summary>
	public class WinTimerTest
	{
		private readonly PerformanceCounter m_highPrecisionTimer;
		private readonly TickCounter m_lowPrecisionTimer;
		private readonly double m_tolerance;

		/// <summary>
		/// Constructor to setup the timers and run
		/// </summary>
		/// <param name="tolerance"></param>
		public WinTimerTest(double tolerance = 0.2)
		{
			m_tolerance = tolerance;
			m_highPrecisionTimer = new PerformanceCounter(s_trace);
			m_lowPrecisionTimer = new TickCounter();
		}

		protected static SeverityTraceSource s_trace = new SeverityTraceSource("WinTimerTest", SourceLevels.Information);

		/// <summary>
		/// Returns high / low. If the tick timer measured 0 it returns 0, which DetermineIfInRange
		/// always rejects.
		/// </summary>
		private double CalculateRatio(out double low, out double high)
		{
			low = m_lowPrecisionTimer.Duration;
			high = m_highPrecisionTimer.Duration;

			if (low.Equals(0))
			{
				return 0;
			}

			return high / low;
		}

		private bool DetermineIfInRange(double ratio)
		{
			// acceptable ratio range
			var testPassed = ((ratio) > (1-m_tolerance)) && ((ratio) < (1+m_tolerance));

			if(!testPassed)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "Ratio outside of test limits. QueryPerformanceCounter does not match GetTickCount!");
			}
			else
			{
				s_trace.TraceEvent(TraceEventType.Information, 0, "Ratio inside of test limits. QueryPerformanceCounter matches GetTickCount");
			}
			return testPassed;
		}

		public bool RunTest(int durationMs)
		{
			// start both timers
			m_highPrecisionTimer.Start();
			// The timers are started one after the other, so their start points differ slightly.
			// Short durations make this skew a larger share of the ratio.
			m_lowPrecisionTimer.Start();

			// wait a specified time
			Thread.Sleep(durationMs);

			// pause the timers
			m_highPrecisionTimer.Stop();
			m_lowPrecisionTimer.Stop();

			// determine the performance counter frequency
			long perfFreq = m_highPrecisionTimer.Frequency;

			double low, high, ratio;
			ratio = CalculateRatio(out low, out high);
			TraceEventType tracePriority;

			// A failure is traced twice, once inside DetermineIfInRange and again in the detail
			// lines below, which are at Error level.
			bool testPassed = DetermineIfInRange(ratio);
			if (!testPassed)
			{
				tracePriority = TraceEventType.Error;
			}
			else
			{
				// The detail lines on a pass are Verbose, so the Information-level source does not
				// record them.
				tracePriority = TraceEventType.Verbose;
			}

			// dump results
			s_trace.TraceEvent(tracePriority, 0, "QueryPerformanceFrequency: {0}", perfFreq);
			s_trace.TraceEvent(tracePriority, 0, "QueryPerformanceCounter: {0}", high);
			s_trace.TraceEvent(tracePriority, 0, "GetTickCount: {0}", low);
			s_trace.TraceEvent(tracePriority, 0, "Ratio: {0}", ratio);

			// return the pass/fail indicator
			return (testPassed);
		}

		private void RunAsync()
		{
			ThreadManager.Add();
			// The run lasts 3 s. At 1000 Hz, a sleep of 3000 ms should give low ≈ 3.0 and a ratio
			// close to 1.
			RunTest(3000);
		}

		public void RunTestAsync()
		{
			// This is a background thread, so it does not keep the process alive. The test result
			// is only logged and is not returned to the caller.
			var thread = new Thread(RunAsync) { IsBackground = true, Name = "WinTimerTest" };
			ThreadManager.Add(thread);
			thread.Start();
		}
	}
}
