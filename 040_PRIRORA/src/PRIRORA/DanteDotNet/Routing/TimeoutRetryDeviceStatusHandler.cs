/*
 * Repeats a device status request with growing, jittered waits until a status arrives.
 * ValidateStatus sends the first request and arms a one-shot timer; each timer fire widens the
 * wait by 5000 ms up to 30000 ms, re-arms the timer and sends another request. A derived class
 * calls OnStatusUpdateReceived to stop the retries. InvalidateStatus also stops them, clears the
 * received flag and has the derived class reset its state. A currentInterval of -1 marks retrying
 * as stopped, and every timer change happens under syncToken.
 */
using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Routing
{
	public abstract class TimeoutRetryDeviceStatusHandler : IDeviceStatusHandler, IDisposable
	{
		/// <summary>
		/// Base wait of the pending retry in milliseconds before jitter, or -1 when no retry is
		/// pending.
		/// </summary>
		private int currentInterval;

		private Timer nextEvent;

		private const int InitialInterval = 5000; // Expect a response to retry within this period

		private const int MinIntervalIncrement = 5000; // Increment the retry interval by this much. Jitter is applied to the result.

		private const int MaxInterval = 30000; // Don't increment the retry interval beyond this

		private readonly TraceSource traceSource;

		private int statusQueryAttempts;

		private bool hasReceivedStatus;

		private EventHandler statusChanged;

		/// <summary>
		/// Subscribing uses a compare-and-swap loop instead of a lock: if another thread replaced
		/// the delegate between the read and the exchange, the combine is redone on the new value.
		/// </summary>
		public event EventHandler StatusChanged
		{
			add
			{
				EventHandler initial;
				EventHandler comparand = statusChanged;
				do
				{
					initial = comparand;
					EventHandler value2 = (EventHandler)Delegate.Combine(initial, value);
					comparand = Interlocked.CompareExchange(ref statusChanged, value2, initial);
				}
				while (comparand != initial);
			}
			remove
			{
				EventHandler initial;
				EventHandler comparand = statusChanged;
				do
				{
					initial = comparand;
					EventHandler value2 = (EventHandler)Delegate.Remove(initial, value);
					comparand = Interlocked.CompareExchange(ref statusChanged, value2, initial);
				}
				while (comparand != initial);
			}
		}

		private readonly object syncToken = new object();

		protected TraceSource TraceSource => traceSource;

		public int StatusQueryAttempts
		{
			get
			{
				return statusQueryAttempts;
			}
			private set
			{
				statusQueryAttempts = value;
			}
		}

		public bool HasReceivedStatus
		{
			get
			{
				return hasReceivedStatus;
			}
			private set
			{
				hasReceivedStatus = value;
			}
		}

		protected TimeoutRetryDeviceStatusHandler(TraceSource traceSource)
		{
			this.traceSource = traceSource;

			// The timer is created disabled (-1 due time and period) and never repeats by itself,
			// because every Change call passes period -1.
			nextEvent = new Timer(BackoffTimeoutAndRequestStatusUpdate, this, -1, -1);
		}

		public void InvalidateStatus()
		{
			lock (syncToken)
			{
				StopTimeout();
				HasReceivedStatus = false;
			}
			ResetStatus();
		}

		public void ValidateStatus()
		{
			lock (syncToken)
			{
				BeginTimeout();
			}
			StatusQueryAttempts = StatusQueryAttempts + 1;
			RequestStatusUpdate();
		}

		protected abstract void ResetStatus();

		protected abstract void RequestStatusUpdate();

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool safeToDisposeManagedObjects)
		{
			if (safeToDisposeManagedObjects)
			{
				lock (syncToken)
				{
					StopTimeout();
                    nextEvent?.Dispose();
					nextEvent = null;
				}
			}
		}

		protected void OnStatusUpdateReceived()
		{
			lock (syncToken)
			{
				HasReceivedStatus = true;
				StopTimeout();
			}
		}

		protected void OnStatusChanged()
		{
			statusChanged?.Invoke(this, EventArgs.Empty);
		}

		private void BackoffTimeoutAndRequestStatusUpdate(object unusedState)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("Routing.BackoffTimeoutAndRequestStatusUpdate");

				bool currentlyRetrying = false;
				lock (syncToken)
				{
					// A callback already queued when StopTimeout ran finds -1 here and does
					// nothing.
					if (currentInterval != -1)
					{
						// Starting from 5000 this gives 10000, 15000, 20000, 25000, then 30000 for
						// every later retry.
						currentInterval = Math.Min(currentInterval + MinIntervalIncrement, MaxInterval);
                        nextEvent?.Change(AttemptInterval(currentInterval), -1);
						currentlyRetrying = true;
					}
				}

				if (currentlyRetrying)
				{
					StatusQueryAttempts = StatusQueryAttempts + 1;
					RequestStatusUpdate();
				}
			}
			catch (Exception e)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, $"BackoffTimeoutAndRequestStatusUpdate failed with {e}");
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		private static readonly Random Random = new Random();

		private void BeginTimeout()
		{
			lock (syncToken)
			{
				currentInterval = InitialInterval;
                nextEvent?.Change(AttemptInterval(currentInterval), -1);
			}
		}

		private void StopTimeout()
		{
			lock (syncToken)
			{
				currentInterval = -1;
                nextEvent?.Change(currentInterval, -1);
			}
		}

		private int AttemptInterval(int interval)
		{
			double sample;
			// The shared static Random is not thread-safe, so calls from different handlers are
			// serialised.
			lock (Random)
			{
				sample = Random.NextDouble();
			}
			// Spreads the wait over plus or minus 10%: sample 0.75 gives 1.05, so 10000 becomes
			// 10500.
			double jitterMultiplier = 1.0 + (sample - 0.5) * 0.2;
			return (int)(interval * jitterMultiplier);
		}
	}
}
