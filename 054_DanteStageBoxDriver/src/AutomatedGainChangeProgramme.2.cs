/*
 * Sweeps the gain of a set of stage boxes back and forth between a low and a high value on a
 * repeating timer. The two gain bounds and the step count set one shared step size, and the sweep
 * duration and step count set the timer interval. Start resets the current gain to the low bound
 * and starts the timer. Each tick then runs one step under a lock and sends the new gain to every
 * matching channel of every device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	internal sealed class AutomatedGainChangeProgramme : IDisposable
	{
		public const uint MillisecondsPerSecond = 1000;

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("AutomatedGainChangeProgramme");

		private volatile bool disposed;
		private readonly ContextQueueConditionSet[] devices;
		private float lowGain;
		private readonly Timer timer;
		private readonly object stepLock = new object();
		private float currentGain;
		private float gainStep;
		/// <summary>
		/// With the defaults, the timer fires every 10000 / 500 = 20 ms. For a 0 to 1 range each
		/// tick moves the gain by 0.002, so one pass from low to high takes the whole duration.
		/// </summary>
		private double sweepDurationMs = 10000.0;
		private uint stepCount = 500;
		private float highGain = 1;

		public AutomatedGainChangeProgramme(IEnumerable<ContextQueueConditionSet> devices)
		{
			PriroraAssert.Assert(devices != null);
			PriroraAssert.Assert(PriroraAssert.ForAll(devices, device => device != null));
			this.devices = devices.ToArray();
			timer = new Timer(StepInterval) {AutoReset = true};
			timer.Elapsed += Timer_Elapsed;
			UpdateGainStep();
		}

		public double SweepDurationMs
		{
			get { return sweepDurationMs; }

			set
			{
				PriroraAssert.Assert(value >= 2);

				if (timer.Enabled) throw new InvalidOperationException("Can not change sweep duration while programme is underway");

				sweepDurationMs = value;
				timer.Interval = StepInterval;
			}
		}

		public uint StepCount
		{
			get { return stepCount; }

			set
			{
				PriroraAssert.Assert(value > 1);
				stepCount = value;

				if (stepCount > 0) timer.Interval = StepInterval;

				UpdateGainStep();
			}
		}

		public float LowGain
		{
			get { return lowGain; }

			set
			{
				lowGain = value;

				// Keeps the high bound at least 1 above the low one. Setting low to 5 while high
				// is 1 lifts high to 6.
				if (lowGain >= highGain - 1) highGain = lowGain + 1;

				UpdateGainStep();
			}
		}

		public float HighGain
		{
			get { return highGain; }

			set
			{
				highGain = value;

				if (highGain <= lowGain + 1) lowGain = highGain - 1;

				UpdateGainStep();
			}
		}

		public bool IsRunning
		{
			get { return timer.Enabled; }
		}

		public bool Start()
		{
			if (IsRunning) return false;

			currentGain = LowGain;
			timer.Start();

			return true;
		}

		public bool Stop()
		{
			if (!IsRunning) return false;

			timer.Stop();

			return true;
		}

		private double StepInterval
		{
			get { return (float)SweepDurationMs / (float)StepCount; }
		}

		private void UpdateGainStep()
		{
			// Always yields a positive step, because the bounds are kept at least 1 apart and the
			// count must be above 1.
			gainStep = (HighGain - LowGain) / StepCount;
		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("Timer_Elapsed");
				// A System.Timers.Timer can raise Elapsed on several pool threads at once. The
				// lock keeps two steps from reading and writing the current gain and the step at
				// the same time.
				lock (stepLock)
				{
					Step();
				}
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);

				if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		private void Step()
		{
			float gain = currentGain + gainStep;

			// When the gain reaches either bound it is clamped there and the step's sign is
			// flipped, so the next tick moves back the other way.
			if (gain >= HighGain)
			{
				gainStep *= -1;
				gain = HighGain;
			}
			else if (gain <= LowGain)
			{
				gainStep *= -1;
				gain = LowGain;
			}

			SetGain(gain);
			currentGain = gain;
		}

		private void SetGain(float gain)
		{
			foreach (var channel in devices.SelectMany(device => device.DanteDeviceIO).OfType<QueueConverterConditionSet>())
				channel.UncheckMethodAndPublishAssistant.RequestSet(gain);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (!disposing || disposed) return;

			timer.Elapsed -= Timer_Elapsed;
			timer.Stop();
			timer.Dispose();
			disposed = true;
		}
	}
}
