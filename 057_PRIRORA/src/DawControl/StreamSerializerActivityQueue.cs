using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DawControl;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace DawControl
{
	/// <summary>
	/// Serializes a stream of integer deltas which are periodically accumulated and sent on the output with a minimum frequency, determined by a timer.
	/// </summary>
	internal class StreamSerializerActivityQueue : IDisposable
	{
		/// <summary>
		/// Only warnings and errors are traced by default; the Verbose events below are filtered
		/// out unless the level is raised.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DeltaAccumulatorAndDelayedSender", SourceLevels.Warning);

		private readonly int channel;
		private readonly int minSendInterval;
		private readonly SendValueHandler sendValue;
		private readonly object syncRoot = new object();
		private int? accumulatedDelta;

		int lastSendTick;
		readonly Timer timer;

		public delegate void SendValueHandler(int channel, IntDawControlValue value);

		public StreamSerializerActivityQueue(int channel, int minSendInterval, SendValueHandler sendValue)
		{
			this.channel = channel;
			this.minSendInterval = minSendInterval;
			this.sendValue = sendValue;

			// Create the timer disarmed, it is armed when a delta has to be sent later
			this.timer = new Timer(DelayedSendCallback, null, Timeout.Infinite, Timeout.Infinite);
		}

		// Call to send a new value, it will accumulate in value, and if not sent for a while, then
		// the timer event will trigger and send it anyway
		public void DelayedSendIfRequired(DawControlValue value)
		{
			IntDawControlValue i = value as IntDawControlValue;
			if (i != null)
			{
				bool sendImmediately = false;
				lock (syncRoot)
				{
					// Only send immediately if our next update time has already passed
					uint timeDelta = unchecked((uint)(Environment.TickCount - lastSendTick));
					// While a delta is pending the timer is already armed, so further deltas only
					// add to it and the due time stays fixed.
					if (accumulatedDelta != null)
					{
						// Store the delta in the accumulator & don't reset the timer
						accumulatedDelta += i.Value;
						traceSource.TraceEvent(TraceEventType.Verbose, "Delayed send required for chan {0}. Adding delta {1} to give accumulated {2}", channel, i.Value, accumulatedDelta);
					}
					else if (timeDelta < minSendInterval)
					{
						// We are less than the send threshold, so we need to store & send this as a delta
						accumulatedDelta = i.Value;
						// timeDelta is below minSendInterval here, so dueTime is always positive.
						// Example: interval 100, last send 30 ticks ago gives a due time of 70.
						var dueTime = minSendInterval - timeDelta;
						timer.Change(dueTime, Timeout.Infinite);
						traceSource.TraceEvent(TraceEventType.Verbose, "Delayed send required for chan {0}. Storing delta {1}", channel, accumulatedDelta);
					}
					else
					{
						// The send happens after the lock is released, so a slow handler cannot
						// block other callers or the timer callback.
						sendImmediately = true;
						lastSendTick = Environment.TickCount;
						traceSource.TraceEvent(TraceEventType.Verbose, "Delayed send not required for chan {0}, sending {1} inline.", channel, i);
					}
				}

				// Send outside the lock
				if (sendImmediately)
				{
					sendValue(channel, i);
				}
			}
			else
			{
				// value.GetType() throws if value is null.
				traceSource.TraceEvent(TraceEventType.Error, "DelayedSendIfRequired given invalid value {0} of type {1}", value, value.GetType());
			}
		}

		private void DelayedSendCallback(object state)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("DeltaAccumulatorAndDelayedSenderCallback");
				// Copied out under the lock so the send below runs without holding syncRoot.
				int? accumulated = null;

				lock (syncRoot)
				{
					// Send the accumulated delta if there is one
					if (accumulatedDelta != null)
					{
						// A net delta of zero (e.g. +3 then -3) is dropped without a send, and
						// lastSendTick is left unchanged so the next value can go out at once.
						if (accumulatedDelta != 0)
						{
							accumulated = accumulatedDelta;
							// Reset the send timeout if we did send something, otherwise we come
							// out of delta mode instantly after tweaking a parameter
							lastSendTick = Environment.TickCount;
						}
						// Mark as no delta to send in the accumulator
						accumulatedDelta = null;
					}
					else
					{
						// Logged as an error because the timer is only armed after a delta is
						// stored.
						traceSource.TraceEvent(TraceEventType.Error, "DelayedSendCallback trigged but there's no delta to send");
					}

					// Don't re-arm the timer, we do that when the next value is received
				}

				// Send outside the lock
				if (accumulated != null)
				{
					traceSource.TraceEvent(TraceEventType.Verbose, "Delayed send callback for chan {0} sending {1}.", channel, accumulated.Value);
					sendValue(channel, new IntDawControlValue(accumulated.Value));
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in DelayedSendCallback: {0}", ex);
				// Whether the exception is rethrown on the timer thread is left to process-wide
				// policy; otherwise it is only logged.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		#region IDisposable

		// Cleans up the direct resources
		// ie: the timer which may hold a reference to this object which would prevent GC
		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				timer.Dispose();
			}
		}

		#endregion
	}
}
