/*
 * Calls Reset on an IResettable target on a repeating System.Timers.Timer, every 30 seconds unless
 * Interval is changed. Setting Enabled to true hooks the Elapsed handler, starts the timer and
 * stamps lastReset. Each tick resets the target and stamps lastReset again, and TimeRemaining is
 * measured from that stamp. Setting Enabled to false unhooks the handler, stops the timer and
 * clears the stamp. Dispose turns it off and drops the target.
 */
using System;
using System.Timers;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	internal sealed class AutoResetter : IDisposable
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "AutoResetter" );

		public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds( 30 );

		private IResettable target;
		private readonly Timer timer;

		private    bool enabled;
		private DateTime? lastReset;
		private  TimeSpan interval = DefaultInterval;

		public AutoResetter( IResettable target )
		{
			this.target = target;
			// The timer is created stopped; only the Enabled setter starts it and hooks the
			// handler.
			timer = new Timer( interval.TotalMilliseconds ) { AutoReset = true };
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				// Returning on an unchanged value keeps the Elapsed handler from being hooked
				// twice.
				if( enabled == value )
					return;

				enabled = value;

				if( enabled )
				{
					if( !timer.Enabled )
					{
						timer.Elapsed += OnTimerElapsed;
						timer.Start();

						lastReset = DateTime.Now;
					}
				}
				else
				{
					if( timer.Enabled )
					{
						timer.Elapsed -= OnTimerElapsed;
						timer.Stop();

						lastReset = null;
					}
				}
			}
		}

		public TimeSpan Interval
		{
			get
			{
				return interval;
			}
			set
			{
				if( interval == value )
					return;

				interval = value;
				// Changing Interval on a running System.Timers.Timer restarts its count, so
				// lastReset is moved to now.
				timer.Interval = interval.TotalMilliseconds;
				if( timer.Enabled )
					lastReset = DateTime.Now;
			}
		}

		public TimeSpan? TimeRemaining
		{
			get
			{
				if( !Enabled )
					return null;
				DateTime? last = lastReset;
				// Can go negative when a tick is late: with a 30 s interval and the last reset 31
				// s ago, it gives -1 s.
				return last != null ? interval - ( DateTime.Now - last.Value ) : ( TimeSpan? )null;
			}
		}

		private void ResetTarget()
		{
			// The local copy keeps a Dispose that nulls target between the check and the call from
			// causing a null dereference.
			IResettable currentTarget = target;
			if( currentTarget != null )
				currentTarget.Reset();
			lastReset = DateTime.Now;
		}

		private void OnTimerElapsed( object sender, ElapsedEventArgs e )
		{
			try
			{
				ThreadManager.AddAndSetDebugName( "Timer_Elapsed" );

				ResetTarget();
			}
			catch( Exception ex )
			{
				traceSource.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex );

				// The failure is always traced, but it is rethrown only when
				// ProcessUtil.UnhandledExceptionsTerminateProcess is set; otherwise it is
				// swallowed and the timer keeps ticking.
				if( ProcessUtil.UnhandledExceptionsTerminateProcess )
					throw;
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		~AutoResetter()
		{
			Dispose( false );
		}

		public void Dispose()
		{
			Dispose( true );

			GC.SuppressFinalize( this );
		}

		private void Dispose( bool disposing )
		{
			// Only the Dispose() path does work; the finalizer path leaves everything as it is.
			if( disposing )
			{
				Enabled = false;
				timer.Dispose();

				target = null;
			}
		}
	}
}
