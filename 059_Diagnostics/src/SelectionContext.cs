/*
 * Wraps an IResettable and calls its Reset from a System.Timers.Timer each interval while IsActive
 * is true. Turning IsActive on subscribes the elapsed handler and starts the timer; turning it off
 * unsubscribes and stops it. The time of activation or of the last reset is kept so TimeUntilReset
 * can report the time remaining. Dispose deactivates the object, disposes the timer and drops the
 * IResettable.
 */
using System;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Timers;

namespace PRIRORA.Diagnostics
{
	// Resets the data in an IResettable when the TimeSpan is out (and if it has been activated).
	sealed class SelectionContext : IDisposable
	{
		private static readonly SeverityTraceSource logger = new SeverityTraceSource("AutoResetter");
        public static readonly TimeSpan DEFAULT_RESET_INTERVAL = TimeSpan.FromSeconds( 30 );

		IResettable _resettable;

		// Only one timer to reduce overhead
		readonly Timer _timer;
		bool _isActive = false;
		DateTime? _lastReset = null;
		TimeSpan _resetInterval = DEFAULT_RESET_INTERVAL;

		public SelectionContext( IResettable resettable )
		{
			_resettable = resettable;
			// AutoReset makes the timer fire repeatedly. It stays stopped until IsActive turns on.
			this._timer = new Timer( this._resetInterval.TotalMilliseconds ) {AutoReset = true};
		}

		public bool IsActive
		{
			get { return this._isActive; }
			set
			{
				if (this._isActive == value)
					return;

				this._isActive = value;

				if (this._isActive)
				{
					if (!this._timer.Enabled)
					{
						this._timer.Elapsed += this.Timer_Elapsed;
						this._timer.Start();

                        // Starting the count here lets TimeUntilReset measure from activation
                        // before the first reset has happened.
                        this._lastReset = DateTime.Now;
					}
				}
				else
				{
					if (this._timer.Enabled)
					{
						this._timer.Elapsed -= this.Timer_Elapsed;
						this._timer.Stop();

						this._lastReset = null;
					}
				}
			}
		}

		public TimeSpan ResetInterval
		{
			get { return this._resetInterval; }
			set
			{
				if (this._resetInterval == value)
					return;

				this._resetInterval = value;
                // The running timer is timed again from now, so _lastReset is moved to match.
                this._timer.Interval = this._resetInterval.TotalMilliseconds;
                if (this._timer.Enabled)
                    this._lastReset = DateTime.Now;
			}
		}

		public TimeSpan? TimeUntilReset
		{
			get
			{
				if( !this.IsActive)
					return null;

                DateTime? lastReset = this._lastReset;
                if( !lastReset.HasValue )
                    return null;

                var timeSinceStateChange = DateTime.Now - lastReset.Value;
				// The result is negative when a reset is overdue. For example, a 30 s interval
				// with 32 s since the last reset gives -2 s.
				return this._resetInterval - timeSinceStateChange;
			}
		}

		void DoReset()
		{
			IResettable resettable = this._resettable;

			if (resettable != null)
				resettable.Reset();

            this._lastReset = DateTime.Now;
		}

		void Timer_Elapsed( object sender, ElapsedEventArgs e )
		{
			try
			{
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
				this.DoReset();
			}
			catch (Exception ex)
			{
				logger.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex );

                // The exception is rethrown only when the process is set to let unhandled
                // exceptions terminate it; otherwise it is only logged.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}
            finally
            {
                ThreadManager.ClearDebugName();
            }
		}

		~SelectionContext()
		{
			this.Dispose( false );
		}

		public void Dispose()
		{
			this.Dispose( true );
            GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the disposing path stops the timer and releases the IResettable; the finalizer path
		/// does nothing.
		/// </summary>
		void Dispose( bool disposing )
		{
			if (disposing)
			{
				this.IsActive = false;
				this._timer.Dispose();
				this._resettable = null;
			}
		}
	}
}
