/*
 * A synchronization context that hands every Send and Post callback to a PcDataQueue, whose
 * handler runs each one through ReferenceToken.QuoteActivity. Post enqueues and returns at once.
 * Send wraps the callback in a token that owns a ManualResetEvent, and blocks until the handler
 * has run the callback and set that event. QuoteActivity also times each item, both its wait in
 * the queue and its run, and logs warnings when a limit is passed. Warnings are only checked once
 * 80000 ms have passed since the static start time, which is reset while the application is still
 * initialising.
 */
namespace PRIRORA.AssignerInterface
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	public sealed class AssignerSyncronisationContext : SynchronizationContext, IDisposable
	{
		private  bool _disposed;
		private readonly PcDataQueue<ReferenceToken> _messageQueue;
		private          string                      _messageQueueThreadName;
		private readonly string                      _postThreadName;
		private readonly string                      _sendThreadName;
		/// <summary>
		/// Static, so all contexts share one start time, and a new context resets it for every
		/// other one.
		/// </summary>
		private static   long                        s_nowAtChanelStart;

		/// <summary>
		/// Milliseconds after the start time before queue and run times are checked.
		/// </summary>
		private const int _maxmillisecondsOperationExpectedTotake = 80000;

		#region Trace Support

		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("AssignerSyncContext");

		#endregion

		public AssignerSyncronisationContext(string name)
		{
			s_nowAtChanelStart = Stopwatch.GetTimestamp();

			_messageQueueThreadName = name;
			_postThreadName         = "POST for " + _messageQueueThreadName;
			_sendThreadName         = "SEND for " + _messageQueueThreadName;
			_messageQueue = new PcDataQueue<ReferenceToken>(
				name,
				Trace,
				BatchBuildEmulator,
				ThreadPriority.AboveNormal);
		}

		/// <summary>
		/// Handler the queue calls for each item; an exception is logged, and it is rethrown only
		/// when ProcessUtil.UnhandledExceptionsTerminateProcess is set, otherwise it is swallowed.
		/// </summary>
		private void BatchBuildEmulator( ReferenceToken message )
		{
			try
			{
				message.QuoteActivity();
			}
			catch( Exception ex )
			{
				Trace.TraceEvent(
					TraceEventType.Error,
					0,
					"Error handling item in {0} SyncronizationContext was {1}",
					_messageQueueThreadName,
					ex);

				if( ProcessUtil.UnhandledExceptionsTerminateProcess )
				{
					throw; //let the BG thread die so users will notice the problem
				}
			}
		}

		/// <summary>
		/// The Done token creates a wait handle, DisposeStream blocks on it until the callback has
		/// run, and then the using block releases the handle.
		/// </summary>
		public override void Send( SendOrPostCallback d, object state )
		{
			try
			{
				ThreadManager.AddAndSetDebugName( _sendThreadName );

				using( ReferenceToken message = new ReferenceToken( d, state, LineStream.Done ) )
				{
					_messageQueue.Enqueue( message );
					message.DisposeStream();
				}
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// The Command token has no wait handle, so it is neither waited on nor disposed.
		/// </summary>
		public override void Post( SendOrPostCallback d, object state )
		{
			try
			{
				ThreadManager.AddAndSetDebugName( _postThreadName );

				ReferenceToken message = new ReferenceToken( d, state, LineStream.Command );
				_messageQueue.Enqueue( message );
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Only the first call disposes the queue; later calls change nothing.
		/// </summary>
		public void Dispose()
		{
			if( !_disposed )
				_messageQueue.Dispose();

			_disposed = true;
		}

		/// <summary>
		/// Done marks a blocking Send item that carries a wait handle, and Command marks a Post
		/// item without one.
		/// </summary>
		private enum LineStream
		{
			Command,
			Done
		}

		private sealed class ReferenceToken : IDisposable
		{
			private bool                           _disposed;
			private readonly object                _state;
			private readonly LineStream            _stream;
			private readonly SendOrPostCallback    _theCallback;
			private readonly ManualResetEvent      _waitoutHandle;
			private          long                  _enqueueTime;
			internal ReferenceToken( SendOrPostCallback d, object state, LineStream stream )
			{
				_theCallback = d;
				_state       = state;
				_stream      = stream;

				if( _stream == LineStream.Done )
					_waitoutHandle = new ManualResetEvent( false );

				// Taken after the handle is made and before Enqueue, so the measured wait includes
				// the time spent enqueuing.
				_enqueueTime = Stopwatch.GetTimestamp();
			}

			/// <summary>
			/// Worked case: 90000 ms after the start time, an item that waited 60 ms fails the
			/// over-100 test and is logged by the over-40 test. A callback that then runs for 25 ms
			/// is logged as slow work. If the callback throws, the run-time check is skipped.
			/// </summary>
			public void QuoteActivity()
			{
				bool on_a_hot_thread = false;
				if( LifetimeManagement.ApplicationIsInitialising )
				{
					s_nowAtChanelStart = Stopwatch.GetTimestamp();
				}
				else
				{
					//check the lifetime of the thread and see if it is worth checking timing
					// we do not want to pick up a problem when the thread is launching
					if( ( Stopwatch.GetTimestamp() - s_nowAtChanelStart ).TimestampTicksToMilliseconds() >
						_maxmillisecondsOperationExpectedTotake )
					{
						on_a_hot_thread = true;
					}
				}

				if( on_a_hot_thread )
				{
					//log delayed start of execution
					if( ( Stopwatch.GetTimestamp() - _enqueueTime ).TimestampTicksToMilliseconds() > 100 )
					{
						Trace.TraceEvent(
							TraceEventType.Warning,
							0,
							"{0} executes after {1}ms",
							Thread.CurrentThread.Name,
							( Stopwatch.GetTimestamp() - _enqueueTime ).TimestampTicksToMilliseconds());
					}
					else
					{
						if( ( Stopwatch.GetTimestamp() - _enqueueTime ).TimestampTicksToMilliseconds() > 40 )
						{
							Trace.TraceEvent(
								TraceEventType.Warning,
								0,
								"{0} executes after {1}ms",
								Thread.CurrentThread.Name,
								( Stopwatch.GetTimestamp() - _enqueueTime ).TimestampTicksToMilliseconds());
						}
					}
				}

				//watch the middle bit not this prologue and this epilogue.
				long eventStart = Stopwatch.GetTimestamp();

				// The handle is set whether the callback returns or throws, so a blocked Send is
				// always released.
				if( _stream == LineStream.Done )
				{
					try
					{
						_theCallback( _state );
					}
					finally
					{
						_waitoutHandle.Set();
					}
				}
				else
				{
					_theCallback( _state );
				}

				long eventEnd = Stopwatch.GetTimestamp();

				if( on_a_hot_thread )
				{
					//If  a lot of time is spent running a simple callback then something is wrong.
					if( ( eventEnd - eventStart ).TimestampTicksToMilliseconds() > 20 )
					{
						Trace.TraceEvent(
							TraceEventType.Warning,
							0,
							"{0} took {1}ms to execute work.",
							Thread.CurrentThread.Name,
							( eventEnd - eventStart ).TimestampTicksToMilliseconds());
					}
				}
			}

			/// <summary>
			/// Blocks the sender until QuoteActivity sets the handle; only Done tokens have one.
			/// </summary>
			public void DisposeStream( )
			{
				_waitoutHandle.WaitOne();
			}

			/// <summary>
			/// There is no finaliser, so disposing is always true here, and only a Done token's
			/// handle is released.
			/// </summary>
			private void Dispose( bool disposing )
			{
				if( !_disposed )
				{
					if( disposing )
					{
						//We don't want to dispose commands, we are just reusing the command to wait out a priority operation.
						if( _stream == LineStream.Done )
						{
							_waitoutHandle?.Dispose();
						}
					}
				}

				_disposed = true;
			}

			public void Dispose()
			{
				Dispose( true );
			}
		}
	}
}
