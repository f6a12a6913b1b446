/*
 * Calls Reset on an IResettable target at a repeating interval and reports how long remains until
 * the next reset. Setting EditAssistant to true attaches the elapsed handler, starts the timer and
 * stamps the start time; setting it false detaches, stops and clears that stamp. DeleteResource
 * changes the interval, which defaults to 30 seconds from the static constructor, and restarts the
 * countdown while running. Each tick resets the target and re-stamps lastReset, which PrintStream
 * uses to compute the time left.
 */
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Timers;

namespace PRIRORA.Diagnostics
{
	internal sealed class ComponentManager : IDisposable
	{
		private static readonly SeverityTraceSource traceSource;

		private IResettable resettable;

		private readonly System.Timers.Timer timer;

		public static readonly TimeSpan syncObjectInitialized;

		private bool enabled;

		private TimeSpan interval = ComponentManager.syncObjectInitialized;

		/// <summary>
		/// Time of the last start or reset; null while stopped, which makes PrintStream return
		/// null.
		/// </summary>
		private DateTime? lastReset;

		public bool EditAssistant
		{
			get
			{
				return this.enabled;
			}
			set
			{
				if (this.enabled == value)
				{
					return;
				}
				this.enabled = value;
				if (this.enabled)
				{
					// The handler is attached only when the timer is not already running.
					if (!this.timer.Enabled)
					{
						this.timer.Elapsed += new ElapsedEventHandler(this.Timer_Elapsed);
						this.timer.Start();
						this.lastReset = new DateTime?(DateTime.Now);
					}
				}
				else if (this.timer.Enabled)
				{
					this.timer.Elapsed -= new ElapsedEventHandler(this.Timer_Elapsed);
					this.timer.Stop();
					this.lastReset = null;
				}
			}
		}

		public TimeSpan DeleteResource
		{
			get
			{
				return this.interval;
			}
			set
			{
				if (this.interval == value)
				{
					return;
				}
				this.interval = value;
				// Applies immediately to a running timer and restarts its count, so lastReset is
				// moved to now while running.
				this.timer.Interval = this.interval.TotalMilliseconds;
				if (this.timer.Enabled)
				{
					this.lastReset = new DateTime?(DateTime.Now);
				}
			}
		}

		public TimeSpan? PrintStream
		{
			get
			{
				if (!this.EditAssistant)
				{
					return null;
				}
				DateTime? last = this.lastReset;
				if (!last.HasValue)
				{
					return null;
				}
				// Interval minus time since the last stamp; for example a 30 second interval with
				// 12 seconds elapsed gives 18 seconds.
				return new TimeSpan?(this.interval - (DateTime.Now - last.Value));
			}
		}

		static ComponentManager()
		{
			ComponentManager.traceSource = new SeverityTraceSource("AutoResetter");
			ComponentManager.syncObjectInitialized = TimeSpan.FromSeconds(30);
		}

		public ComponentManager(IResettable resettable)
		{
			this.resettable = resettable;
			// AutoReset keeps the timer firing every interval until it is stopped.
			this.timer = new System.Timers.Timer(this.interval.TotalMilliseconds)
			{
				AutoReset = true
			};
		}

		private void ResetNow()
		{
			IResettable target = this.resettable;
			// A cleared target is skipped, but the timestamp still advances.
			if (target != null)
			{
				target.Reset();
			}
			this.lastReset = new DateTime?(DateTime.Now);
		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("Timer_Elapsed");
				this.ResetNow();
			}
			catch (Exception exception)
			{
				ComponentManager.traceSource.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", new object[] { exception });
				// The error is always logged; it is rethrown only when process policy says
				// unhandled exceptions terminate, otherwise it is swallowed and the timer keeps
				// ticking.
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
		public void Dispose()
		{
			this.Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Stops the timer through the property so the handler is detached, then disposes it.
				this.EditAssistant = false;
				this.timer.Dispose();
				this.resettable = null;
			}
		}
	}
}
