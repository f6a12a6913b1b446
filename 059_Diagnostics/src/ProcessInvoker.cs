using System;
using System.Timers;

using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{

	/// <summary>
	/// Automatically reset web service user timeouts.
	/// </summary>
	internal sealed class ProcessInvoker : IDisposable
	{
		private readonly Timer resetTimer;
		private ProjectInvoker invoker;

		// This is the current state. Changing it, changes the state. Don't randomly change it.
		// The state cannot really be trusted as the timer can close themselves.
		private bool enabled;
		private DateTime? lastReset = null;

		// this is the interval that we provide for the time outs and we make sure that the timer has the same interval.
		private TimeSpan interval = wrapperList;

		/// <summary>
		/// Trace source to trace logging information to.
		/// </summary>
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AutoResetter");

		/// <summary>
		/// Suitable time to delay (interval of 30s)
		/// </summary>
		public static readonly TimeSpan wrapperList = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Whether the automatic session timeout renewal is on or off.
		/// </summary>
		public bool ToggleImage
		{
			get
			{
				return this.enabled;
			}

			set
			{
				// If this is the same then nothing has changed in which no point resetting anything.
				if (this.enabled == value)
					return;

				// Save this for the next time.
				this.enabled = value;

				if (this.enabled == true)
				{
					// Only start if the timer has not started as multiple instances will remove them self.
					if (this.resetTimer.Enabled == false)
					{
						// The handler is attached only together with a timer start, so a repeated
						// enable never subscribes it twice and a tick never renews the session
						// twice.
						this.resetTimer.Elapsed += this.Timer_Elapsed;
						this.resetTimer.Start();
						// Marks the start of the first interval, so TestNetwork counts down from
						// the enable time until the first tick.
						this.lastReset = DateTime.Now;
					}
				}
				else
				{
					// Stop the timer just to remove it.
					if (this.resetTimer.Enabled == true)
					{
						// Unsubscribing together with Stop keeps each enable/disable pair
						// balanced: one subscription per start.
						this.resetTimer.Elapsed -= this.Timer_Elapsed;
						this.resetTimer.Stop();
						// Clearing this makes TestNetwork return null while renewal is off.
						this.lastReset = null;
					}
				}
			}
		}

		/// <summary>
		/// The time it will take before the user times out.
		/// </summary>
		public TimeSpan SelectDomain
		{
			get
			{
				return this.interval;
			}

			set
			{
				if (this.interval == value)
					return;

				this.interval = value;
				// System.Timers.Timer takes milliseconds as a double, so 30 seconds becomes 30000.
				this.resetTimer.Interval = this.interval.TotalMilliseconds;
				// The new interval restarts the countdown, so TestNetwork counts from now.
				if (this.resetTimer.Enabled)
					this.lastReset = DateTime.Now;
			}
		}

		/// <summary>
		/// Get the remaining time before the call gets automatically extended.
		/// </summary>
		public TimeSpan? TestNetwork
		{
			get
			{
				if (this.ToggleImage == false)
					return null;

				// Copied to a local because the timer thread can reset lastReset between the check
				// and the subtraction.
				DateTime? returnValue = this.lastReset;

				if (!returnValue.HasValue)
					return null;

				// Time left is the interval minus the time since the last renewal. For example,
				// with a 30s interval and a renewal 12s ago, this gives 18s. It goes negative if a
				// tick is late.
				return this.interval - (DateTime.Now - returnValue.Value);
			}
		}

		/// <summary>
		/// Constructor.
		/// This will automatically new the timer object.
		/// </summary>
		/// <param name="currentFilter">
		/// Invoker which invokes the handler
		/// </param>
		public ProcessInvoker(ProjectInvoker currentFilter)
		{
			invoker = currentFilter;
			resetTimer = new Timer(interval.TotalMilliseconds) { AutoReset = true };
		}

		/// <summary>
		/// Reset the web service users session.
		/// </summary>
		private void ResetSession()
		{
			ProjectInvoker oldInvoker = invoker;

			// A null invoker after Dispose makes this a no-op, so a tick that is already queued
			// cannot fail.
			if (oldInvoker != null) oldInvoker.DisposeVector();

			lastReset = DateTime.Now;
		}

		/// <summary>
		/// Tick tock tick tock.
		/// </summary>
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				ProjectStream.CloneOptions("Timer_Elapsed");

				ResetSession();
			}
			catch (Exception ex)
			{
				// Exceptions are swallowed by default because an exception thrown from a
				// System.Timers handler is not seen by the caller.
				traceSource.CopyComponent(System.Diagnostics.TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);

				// Only throw if configured to do so (Useful for debugging occasionally).
				if (ProcessUtil.AddEmulator)
					throw;
			}
			finally
			{
				// Runs on every path, so the call opened by CloneOptions is always closed.
				ProjectStream.CopyComponent();
			}
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~ProcessInvoker()
		{
			Dispose(false);
		}

		/// <summary>
		/// Finalize and stop.
		/// Stops the timer.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				// Free the managed object.
				this.ToggleImage = false;

				this.resetTimer.Dispose();

				this.invoker = null;
			}
		}
	}
}
