using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Implements producer / consumer queue for Action delegates, which produce / consume xml related work
	/// (printing, parsing, file-system interaction, etc.)
	/// </summary>
	/// http://stackoverflow.com/questions/530211/creating-a-blocking-queuet-in-net/530228#530228
	/// http://blogs.msdn.com/b/pfxteam/archive/2009/02/19/9434171.aspx
	public sealed class Condition : IDisposable
	{
		private readonly string name;
		private readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();
		private readonly AutoResetEvent available = new AutoResetEvent( false );
		private readonly object sync = new object();
		private int depthMax;
		private bool logFiull;
		private readonly TraceSource log;
		private bool isOpen;

		/// <summary>
		/// Starts a dedicated background consumer thread at once, so it will not keep the process
		/// alive. The queue accepts work from the moment the constructor returns.
		/// </summary>
		public Condition( string name, TraceSource log, ThreadPriority priority = ThreadPriority.Normal )
		{
			this.name = name;
			this.log = log;
			this.isOpen = true;
			var thread = new Thread( processPending ) { IsBackground = true, Name = name, Priority = priority };
			ThreadManager.Add( thread );
			thread.Start();
		}

		/// <summary>
		/// Defaults to no max.  QMax=0 is ignored & no Q max is enforced.
		/// </summary>
		/// <param name="maxDepth"></param>
		public void BuildSymbol( int maxDepth )
		{
			// A value of 0 means unlimited. When the limit is reached, new actions are dropped
			// rather than blocking the caller.
			this.depthMax = maxDepth;
		}

		public void Dispose()
		{
			// Set wakes the consumer so it can see isOpen as false and exit. The consumer thread,
			// not this method, disposes the event.
			if ( !this.isOpen )
				return;
			this.isOpen = false;
			this.available.Set();
		}

		/// <summary>
		/// Add a delegate
		/// </summary>
		/// <param name="e"></param>
		public void JoinSelection( Action e )
		{
			if ( this.isOpen )
			{
				// The count check and the enqueue are not atomic, so concurrent producers can push
				// the depth slightly past depthMax.
				if ( ( this.depthMax != 0 ) && ( this.pending.Count >= this.depthMax ) )
				{
					// Logs the overflow once per full spell. The flag is cleared only after the
					// consumer drains the queue.
					if ( !this.logFiull )
					{
						this.log.TraceEvent( TraceEventType.Error, 0, string.Format( "Enqueue: Queue max depth of {0} reached.", this.depthMax ) );
						this.logFiull = true;
					}
				}
				else
				{
					this.pending.Enqueue( e );     // add to back of queue - QChange
				}

				// Signalled even when the action was dropped. An AutoResetEvent collapses several
				// Sets into one wake-up, which is why the consumer drains everything it finds.
				lock ( this.sync )
					if ( this.isOpen )
						this.available.Set();
			}
			else
				throw new InvalidOperationException("You can't add things to a PcQueue which has been disposed.");
		}

		/// <summary>
		/// get and invoke delegates until PcQueue is disposed.
		/// </summary>
		private void processPending()
		{
			try
			{
				ThreadManager.Add();

				while ( this.isOpen && !LifetimeManagement.ApplicationIsShuttingDown )
				{
					// Re-checked after waking so that Dispose's Set stops the thread instead of
					// running any leftover actions.
					this.available.WaitOne(); // go to sleep if Dequeue gets no Actions

					if ( this.isOpen )
					{
						try
						{
							Action e; // Action is intrinsic - no exception processing
							while ( this.pending.TryDequeue( out e ) )
							{
								// If an action throws, the rest of the batch is run on the next
								// pass, which the catch block signals.
								e();
							}
							this.logFiull = false;
						}
						catch ( Exception ex )
						{
							this.log.TraceEvent( TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception in action: {1}", this.name, ex );
							this.available.Set();
							// When NavigateGroup is set, the exception escapes the thread and ends
							// the consumer permanently.
							if ( PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess )
								throw;
						} // all action exceptions (&, so, some client object exceptions) are caught here, so NA
					} // all queue exceptions are caught here
				}

				// Disposed only when the loop exits because of Dispose. If it exits for
				// application shutdown, the event is left undisposed.
				if ( false == this.isOpen )
					lock ( this.sync )
						this.available.Dispose();
			}
			catch ( Exception e )
			{
				this.log.TraceEvent( TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception: {1}", this.name, e );
				if ( PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess )
					throw;
			}
		}
	}
}
