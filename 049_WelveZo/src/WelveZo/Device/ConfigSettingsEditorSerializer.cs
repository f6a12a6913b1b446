using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// An object that acts as an intermediary between the user and the device.
	/// </summary>
	/// <remarks>
	/// Allows multiple modifications over a mono-threaded interval time by locking outgoing requests to the device.
	/// </remarks>
	internal sealed class ConfigSettingsEditorSerializer : IDisposable, IBuffersTxComponentStates
	{
		private static readonly TraceSource trace = new SeverityTraceSource("WelveZo.Device.TxManager");

		/// <summary>
		/// Stores the delay, in milliseconds, after which auto-validation is requested once no more states are queued.
		/// </summary>
		private static uint autoValidateDelayMs = 2000;

		private const string ThreadName = "WelveZo.Device.TxManager.ThreadCallback";
		
		/// <summary>Represents a collection of Tx managers.</summary>
		private static readonly BlockingCollection<ConfigSettingsEditorSerializer> queue = new BlockingCollection<ConfigSettingsEditorSerializer>();

		private readonly DomainInfoEditorSerializer states;
		private readonly ITxManagerDelegate txDelegate;

		private readonly HashSet<object> bufferOwners = new HashSet<object>();
		private readonly object bufferLock = new object();

		/// <summary>Stores the timestamp after which a new transfer may start.</summary>
		private long nextTransmitTimestamp;

		/// <summary>Whether this object has been 'disposed'.</summary>
		private bool disposed;

		/// <summary>Represents whether to automatically validate the device when it becomes ready.</summary>
		private bool autoValidate = true;

		private System.Threading.Timer validateTimer;
		// use this object to ensure correctly accessing the Timer object is done atomically.
		private readonly object timerLock = new object();

		static ConfigSettingsEditorSerializer()
		{
			var thread = new Thread(ProcessQueue) { Name = ThreadName, IsBackground = true };
			ThreadManager.Add(thread);
			thread.Start();
		}
		
		/// <summary>Initializes the object and prepares it to be queued by the Tx manager.</summary>
		/// <param name="states">
		/// The collection to grab parameter states from when dispatching this Tx manager.
		/// </param>
		/// <param name="txDelegate"> The device to send requests to when dispatching this Tx manager.</param>
		public ConfigSettingsEditorSerializer(DomainInfoEditorSerializer states, ITxManagerDelegate txDelegate)
		{
			PriroraAssert.Assert(states != null);
			PriroraAssert.Assert(txDelegate != null);

			this.txDelegate = txDelegate;
			this.states = states;
			this.states.generatorInstance += OnStatesChanged;
		}

		/// <summary>Mark the parameter state manager to send off the parameter states in its queue in the tx thread context.</summary>
		/// <param name="manager">The parameter state manager to be queued and run.</param>
		private static void Enqueue(ConfigSettingsEditorSerializer manager)
		{
			PriroraAssert.Assert(manager != null);

			// This checks for duplicates so that one manager is queued only once. Contains
			// followed by Add is not atomic, though.
			if (!queue.Contains(manager))
			{
				queue.Add(manager);
			}
		}

		private static void ProcessQueue()
		{
			ThreadManager.Add((string)null);

			try
			{
				while (true)
				{
					// GetConsumingEnumerable blocks while the queue is empty. If any manager
					// throws, the thread logs the exception and moves on to the next manager
					// on the queue.
					foreach (var manager in queue.GetConsumingEnumerable())
					{
						PriroraAssert.Assert(manager != null);
						try
						{
							manager.ProcessStates();
						}
						catch (Exception ex)
						{
							trace.TraceEvent(TraceEventType.Critical, 0, "TxManager.ProcessQueue encountered unhandled exception: {0}", ex);
						}
					}
				}
			}
			catch(Exception ex)
			{
				trace.TraceEvent(TraceEventType.Critical, 0, "TxManager.ProcessQueue encountered unhandled exception: {0}", ex);
			}
		}

		private void OnStatesChanged(object sender, EventArgs e)
		{
			// A new change cancels any pending auto-validation, because the queue is no longer
			// idle.
			StopTimer();
			Enqueue(this);
		}
		
		/// <summary>
		/// Gets whether enough time has elapsed to begin transmitting requests to the device.
		/// </summary>
		public bool AttachSolution => Stopwatch.GetTimestamp() >= nextTransmitTimestamp;

		/// <summary>Converts the specified interval time value into count of 'Stopwatch ticks'.</summary>
		/// <remarks>
		/// Note that the 'count of Stopwatch ticks' doesn't actually exist as a discrete concept, it's just used as a handy
		/// unit during conversions and direct comparisons.
		/// </remarks>
		/// <param name="milliseconds">The number of milliseconds to convert.</param>
		/// <returns>The time value expressed as Stopwatch ticks.</returns>
		private long ToStopwatchTicks(uint milliseconds) => milliseconds == 0 ? 0 : (long)Math.Floor((milliseconds / 1000d) * Stopwatch.Frequency);

		/// <summary>Delays further transmission by the specified number of milliseconds.</summary>
		/// <param name="milliseconds">The number of milliseconds to associate with the newly prepared batch.</param>
		private void DelayTransmit(uint milliseconds)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", milliseconds);
			var ticks = ToStopwatchTicks(milliseconds);
			nextTransmitTimestamp = Stopwatch.GetTimestamp() + ticks;
		}
		
		/// <summary>
		/// Checks whether the Tx manager can send more requests and does so if possible, otherwise queues
		/// the manager again.
		/// </summary>
		private void ProcessStates()
		{
			if (disposed)
			{
				return;
			}

			// When the device isn't ready, buffering is on, or the cost delay hasn't run out yet,
			// the manager puts itself back on the queue. The worker thread keeps polling like this
			// until the send can go ahead.
			if (!txDelegate.ReadyToTransmit() || ((IBuffersTxComponentStates) this).IsBuffering || !this.AttachSolution)
			{
				StopTimer();
				Enqueue(this);
				return;
			}

			// Takes at most 64 states per batch, and anything left over is picked up later through
			// UpdateReference.
			var arguments = states.UncheckReference(64);
			if (arguments.ParameterStates.Length == 0) // Parameters collection is empty. This happens when there are no updated states in the collection.
			{
				return;
			}

			trace.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.", arguments.ParameterStates.Length);
			if (!txDelegate.TransmitArguments(arguments))
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Failed to send Component States.");
			}
			else
			{
				uint totalMs = 0;
				foreach (var state in arguments.ParameterStates)
				{
					ParameterId parameter = state.ParameterId;
					// The delay grows with the number of states. For example, 3 states of a
					// parameter costing 10 ms each hold off the next send for 30 ms.
					uint ms = ParameterIdHelpers.CalculateWorkCostInMs(parameter) * (uint)state.States.Count();
					trace.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).", state.States.Count(), parameter, ms);
					totalMs += ms;
				}
				// This is only reached after a successful send, so a failed send sets no delay and
				// the next attempt can run right away.
				this.DelayTransmit(totalMs);
			}

			// If states are still queued the manager runs again; once the queue is empty the idle
			// timer starts the auto-validation countdown.
			if (states.UpdateReference())
			{
				Enqueue(this);
			}
			else
			{
				RestartTimer();
			}
		}

		private void StopTimer()
		{
			lock (timerLock)
			{
				// The disposed timer is left in the field, so a later Dispose call on it does
				// nothing.
				var _logTimer = validateTimer;
				_logTimer?.Dispose();
			}
		}
		
		/// <summary>Call this after leaving this thread with all queues empty to restart the expiration timer. If a timer is already running, it's disposed and a fresh timer is set.</summary>
		private void RestartTimer()
		{
			if (!autoValidate)
			{
				return;
			}
			lock (timerLock)
			{
				StopTimer();
				// Fires once after autoValidateDelayMs; a period of -1 turns off repeating.
				validateTimer = new System.Threading.Timer(OnTimerElapsed, null, autoValidateDelayMs, -1);
			}
		}

		private void OnTimerElapsed(object state)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.", autoValidateDelayMs);
			// Validation is skipped while buffering; the timer has already fired and won't fire
			// again.
			if (!((IBuffersTxComponentStates) this).IsBuffering)
			{
				txDelegate.TryValidate();
			}
		}
		
		/// <summary>
		/// Dispose the object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(disposing : true);
		}

		/// <summary>
		/// Releases the subscription to the state collection.
		/// </summary>
		/// <param name="disposing">
		/// If false, Dispose() was called by the finalizer and you should not access other objects.
		/// </param>
		private void Dispose(bool disposing)
		{
			try
			{
				if (!disposed && disposing)
				{
					states.generatorInstance -= OnStatesChanged;
					StopTimer();
				}
			}
			finally
			{
				// Marked disposed even if unsubscribing throws, and ProcessStates checks this to
				// ignore queued runs that arrive later.
				disposed = true;
			}
		}

		/// <summary>Updates the static to store the auto-validation delay in milliseconds.</summary>
		internal static void ProcessDialog(uint delayMs) => autoValidateDelayMs = delayMs;

		/// <summary>Gets the auto-validation delay in milliseconds.</summary>
		internal static uint UpdateReference() => autoValidateDelayMs;

		#region IBufferingTxManager

		bool IBuffersTxComponentStates.IsBuffering
		{
			get
			{
				lock (bufferLock)
				{
					return bufferOwners.Count > 0;
				}
			}
		}

		bool IBuffersTxComponentStates.StartBuffering(object owner)
		{
			lock (bufferLock)
			{
				// Starting to buffer cancels the pending validation so it can't run while the
				// batch is being assembled.
				StopTimer();
				// Owners are tracked as a set, so buffering lasts until every distinct owner has
				// called StopBuffering. Adding the same owner twice returns false.
				return bufferOwners.Add(owner);
			}
		}

		bool IBuffersTxComponentStates.StopBuffering(object owner)
		{
			lock (bufferLock)
			{
				// Releasing the last owner doesn't queue the manager again; pending states are
				// sent on the next state change or requeue.
				if (!bufferOwners.Remove(owner))
				{
					return false;
				}
			}
			return true;
		}

		void IBuffersTxComponentStates.SetAutoValidateDevice(bool enabled)
		{
			autoValidate = enabled;
		}

		#endregion
	}
}
