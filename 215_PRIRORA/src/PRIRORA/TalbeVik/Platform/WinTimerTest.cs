/*
 * Checks that the high-resolution performance counter and the millisecond tick counter agree by
 * timing the same sleep with both and comparing elapsed seconds. RunTest starts both timers,
 * sleeps, stops them, then traces whether the ratio of performance time to tick time falls inside
 * the tolerance band. RunTestAsync runs that test for 3000 ms on a named background thread so the
 * caller is not blocked.
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.TalbeVik.Platform
{
	public class WinTimerTest
	{
		private readonly PerformanceCounter perfCounter;
		private readonly TickCounter tickCounter;
		private readonly double tolerance;

		public WinTimerTest(double tolerance = 0.2)
		{
			this.tolerance = tolerance;
			this.perfCounter = new PerformanceCounter(s_trace);
			this.tickCounter = new TickCounter();
		}

		protected static SeverityTraceSource s_trace = new SeverityTraceSource("WinTimerTest", SourceLevels.Information);

		private double GetRatio(out double tickDuration, out double perfDuration)
		{
			tickDuration = this.tickCounter.Duration;
			perfDuration = this.perfCounter.Duration;
			// A zero tick duration yields a ratio of 0, which fails the check for any tolerance up
			// to 1.
			if (tickDuration.Equals(0))
			{
				return 0;
			}

			return perfDuration / tickDuration;
		}

		private bool IsWithinTolerance(double ratio)
		{
			// Both bounds are exclusive: with the default 0.2, only ratios strictly between 0.8
			// and 1.2 pass, e.g. 3.05 s against 3.0 s gives about 1.017.
			if (ratio > (1 - this.tolerance) && ratio < (1 + this.tolerance))
			{
				return true;
			}

			return false;
		}

		public bool RunTest(int durationMs)
		{
			// Both timers are started and stopped in the same order, so each measures nearly the
			// same interval around the sleep.
			this.perfCounter.Start();
			this.tickCounter.Start();
			Thread.Sleep(durationMs);
			this.perfCounter.Stop();
			this.tickCounter.Stop();
			double pcFrequency = this.perfCounter.Frequency;

			double ratio = GetRatio(out double gtcDuration, out double pcDuration);
			bool result = this.IsWithinTolerance(ratio);
			TraceEventType tet;
			if (!result)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0,
						"Ratio outside of test limits. QueryPerformanceCounter does not match GetTickCount!");
				tet = TraceEventType.Error;
			}
			else
			{
				s_trace.TraceEvent(TraceEventType.Information, 0,
						"Ratio inside of test limits. QueryPerformanceCounter matches GetTickCount");
				// On success the detail lines below are traced at Verbose, which the Information
				// level given to this source at construction filters out. On failure they are
				// traced as errors.
				tet = TraceEventType.Verbose;
			}

			s_trace.TraceEvent(tet, 0, "QueryPerformanceFrequency: {0}", pcFrequency);
			s_trace.TraceEvent(tet, 0, "QueryPerformanceCounter: {0}", pcDuration);
			s_trace.TraceEvent(tet, 0, "GetTickCount: {0}", gtcDuration);
			s_trace.TraceEvent(tet, 0, "Ratio: {0}", ratio);
			return result;
		}

		private void RunTestThread()
		{
			ThreadManager.Add((string)null);
			this.RunTest(3000);
		}

		public void RunTestAsync()
		{
			Thread thread = new Thread(RunTestThread);
			thread.IsBackground = true;
			thread.Name = nameof(WinTimerTest);
			ThreadManager.Add(thread);
			thread.Start();
		}
	}
}
