using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Project.Commands;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
	internal class QueueServiceActivityQueue
	{
		#region Fields
		private const string CommandThreadName = "Project Server Q-Handler";

		private static readonly SeverityTraceSource _sTrace = new SeverityTraceSource( "CommandQueue", SourceLevels.Error );

		/// <summary>
		/// A background thread, so it does not keep the process alive on shutdown.
		/// </summary>
		private readonly Thread _thread;

		/// <summary>
		/// Event handler that is called for each command that is queued, changes
		/// status or is removed from the queue.
		/// </summary>
		public EventHandler<ServerCommandDataEventArgs> CommandProgress;

		private ServerCommand _currentCommand;

		private readonly AssignerFunction _sendToQueueLists;

		// Lock object guarding _currentCommand.
		private readonly object _currentCommandLockObj = new object();

		// Lock object guarding queueing and cancelling of queued commands.
		private readonly object _queueLockObj = new object();

		private readonly ContextTableActivityQueue _contextTable =
			new ContextTableActivityQueue();
		#endregion // FIELDS


		#region Constructor

		public QueueServiceActivityQueue()
		{
			_sendToQueueLists =
			   new ProjectStatusAssignerFunction<ServerCommandInfoListValueEventArgs>( "ShowfileCommandQueueContents",
				  AssignerRegularity.AssignedClientStateChanged, 0, 0, new ServerCommandInfoListValueEventArgs(), DisplayAs.DataGrid |
															  DisplayAs.TreeView );

			// Every change to the queue is pushed to displays as a list of command ID and type
			// pairs.
			_contextTable.NetworkEvent += PublishServerCommandList;

			_thread = new Thread( new ThreadStart( RunCommands ) )
			{
				Name = CommandThreadName,
				IsBackground = true
			};
			_thread.Start();
			ThreadManager.Add( _thread );
		}
		#endregion // Constructor

		/// <summary>
		/// Queues the given command to be run in the future.
		/// </summary>
		/// <param name="command"> The command to queue. </param>
		/// <param name="priority"> If true, the command is put at the front of the queue. </param>
		/// <returns>
		/// The ID of the command that has just been queued.
		/// </returns>
		public int QueueCommand( ServerCommand command, bool priority = false )
		{
			try
			{
				lock( _queueLockObj )
				{
					var commandData = command.CommandData;

					// Enqueueing and the first progress report happen under one lock, so a cancel
					// cannot slip between them and report removal before queueing.
					_contextTable.Enqueue( command, priority );

					OnCommandProgress( commandData );

					_sTrace.TraceEvent( TraceEventType.Information, 0,
									   "QueueCommand: queued command {0}", command );
				}
			}
			catch( Exception ex )
			{
				_sTrace.TraceEvent( TraceEventType.Error, 0,
								   "QueueCommand: exception {0}", ex );
				// Wrapped so callers see one exception type whatever failed inside the queue.
				throw new ProjectCommandException( "Cannot queue command.", ex );
			}

			return command.JobId;
		}

		private void OnCommandProgress( ServerCommandData command )
		{
			var handler = CommandProgress;
			if( null != handler )
			{
				// Each subscriber gets a copy, so later changes to the command do not change data
				// already reported.
				handler( this, new ServerCommandDataEventArgs( new ServerCommandData( command ) ) );
			}
		}

		/// <summary>
		/// This thread executes commands queued by the program.
		/// </summary>
		private void RunCommands()
		{
			ThreadManager.Add( (string) null );
			_sTrace.TraceEvent( TraceEventType.Information, 0,
							   "CommandRunner start" );

			while( !LifetimeManagement.ApplicationIsShuttingDown )
			{
				// Pull data from the command queue while it's populated
				try
				{
					// Blocks until a command is available; the shutdown flag is only checked again
					// after a command has run. The command is made current while the queue is
					// still locked, so a cancel finds it either queued or running.
					ServerCommand nextCommand = _contextTable.Dequeue( c => { lock( _currentCommandLockObj ) { _currentCommand = c; } } );
					lock( _currentCommandLockObj )
					{
						_currentCommand = nextCommand;
						// The subscription is removed once the command has run.
						_currentCommand.CommandStatusHandler += CurrentCommandStatusHandler;
					}

					nextCommand.Execute(); // Run the command
					_sTrace.TraceEvent( TraceEventType.Information, 0,
									   "CommandRunner finished command {0}", nextCommand );
				}
				catch( Exception ex )
				{
					_sTrace.TraceEvent( TraceEventType.Error, 0,
									   "CommandRunner Exception: {0}", ex );
					if( ProcessUtil.UnhandledExceptionsTerminateProcess )
					{
						// Rethrowing ends this thread, and through it the process, when unhandled
						// exceptions are set to terminate it.
						throw;
					}
				}
				finally
				{
					lock( _currentCommandLockObj )
					{
						// Always cleared so a cancel request for a finished command is rejected
						// instead of reaching the old command.
						if( null != _currentCommand )
						{
							_currentCommand.CommandStatusHandler -= CurrentCommandStatusHandler;
						}
						_currentCommand = null;
					}
				}
			}
		}

		private void CurrentCommandStatusHandler( object sender, ServerCommandDataEventArgs e )
		{
			var command = new ServerCommandData( e.Data );
			OnCommandProgress( command );
		}

		private void PublishServerCommandList( object sender, ServerCommandInfoListValueEventArgs requestedList )
		{
			_sendToQueueLists.SendToDisplays( requestedList );
		}

		/// <summary>
		/// A queued command is removed and finished straight away; otherwise the request goes to
		/// the running command, if its ID matches.
		/// </summary>
		internal CancelRequestState TryCancelCommand( int jobId )
		{
			lock( _queueLockObj )
			{
				var cancel = _contextTable.Dequeue( jobId );
				if( null != cancel )
				{
					cancel.CommandData.State = CommandState.RemovedFromQueue;
					OnCommandProgress( cancel.CommandData );

					return CancelRequestState.Finished;
				}
			}

			// Called outside the queue lock; a command dequeued in between is already the
			// current one.
			return RequestCancelForCurrentCommandById( jobId );
		}

		private CancelRequestState RequestCancelForCurrentCommandById( int jobId )
		{
			lock( _currentCommandLockObj )
			{
				if( ( null != _currentCommand ) &&
					( _currentCommand.JobId == jobId ) )
				{
					var requestCancel = _currentCommand.RequestCancel();
					return requestCancel;
				}
				else
				{
					_sTrace.TraceEvent( TraceEventType.Error, 0,
									   "TryCancelCommand: Error, could not find a command with ID {0}", jobId.ToString() );
					return CancelRequestState.Rejected;
				}
			}
		}

		/// <summary>
		/// The queue of commands waiting to be run.
		/// </summary>
		private class ContextTableActivityQueue
		{
			private readonly object _contextLock = new object();
			/// <summary>
			/// An auto-reset event wakes one waiter per Set. Dequeue re-checks the queue before
			/// waiting, so a signal sent while the runner was busy is not lost.
			/// </summary>
			private readonly AutoResetEvent _calldownCondition = new AutoResetEvent( false );

			private readonly List<ServerCommand> _timestampTable = new List<ServerCommand>();

			public event EventHandler<ServerCommandInfoListValueEventArgs> NetworkEvent;

			/// <summary>
			/// Adds a command to the queue, at the front if <code>priority</code> is set.
			/// </summary>
			/// <param name="toQueue"> The command to queue. </param>
			/// <param name="priority"> If true, the command is put at the front of the queue. </param>
			public void Enqueue( ServerCommand toQueue, bool priority = false )
			{
				lock( _contextLock )
				{
					_sTrace.TraceEvent( TraceEventType.Information, 0,
									   "Queue.Enqueue called: " );
					// The command being queued
					if( priority )
					{
						// Priority commands go ahead of all waiting ones, but the running command
						// is never interrupted.
						_timestampTable.Insert( 0, toQueue );
					}
					else
					{
						_timestampTable.Add( toQueue );
					}
					OnContentsChanged();
				}
				// Signalled outside the lock so the woken runner can take the lock at once.
				_calldownCondition.Set();
			}

			private void OnContentsChanged()
			{
				try
				{
					var queuedCommandData = _timestampTable.Select( c => c.CommandData ).ToList();

					var queueDescription = string.Empty;
					// Example: two commands give "5:TypeA\n6:TypeB\n".
					queuedCommandData.ForEach( c => queueDescription += c.Id + ":" + c.CmdType + "\n" );
					_sTrace.TraceEvent( TraceEventType.Information, 0,
									   "OnContentsChanged: queue is now: {0}", queueDescription );

					var newQueueContents =
					   queuedCommandData.Select( c => new CommandInfo( c.Id, c.CmdType ) )
									  .ToList();

					// Called with the queue lock held; a subscriber that waits on another thread
					// using this queue would deadlock.
					NetworkEvent?.Invoke( this, new ServerCommandInfoListValueEventArgs( newQueueContents ) );
				}
				catch( Exception e )
				{
					_sTrace.TraceEvent( TraceEventType.Error, 0,
									   "OnContentsChanged: threw: {0}", e );
				}
			}

			/// <summary>
			/// Removes the command with the specified ID from the Q.
			/// </summary>
			/// <param name="commandId"> The command ID to search for. </param>
			/// <returns> The removed command, or null if it was not found. </returns>
			public ServerCommand Dequeue( int commandId )
			{
				lock( _contextLock )
				{
					var aCmd = _timestampTable.FirstOrDefault( cmd => cmd.JobId == commandId );
					// Remove(null) returns false, so an unknown ID gives null, but displays are
					// still republished.
					var result = _timestampTable.Remove( aCmd ) ? aCmd : null;
					OnContentsChanged();
					return result;
				}
			}

			/// <summary>
			/// Removes all commands of the given type from the queue.
			/// </summary>
			/// <param name="type"> The type of command you are searching for </param>
			/// <returns> The removed commands. </returns>
			public List<ServerCommand> Dequeue( Type type )
			{
				lock( _contextLock )
				{
					var matchingCmds = _timestampTable.Where( cmd => cmd.GetType() == type ).ToList();

					// Clear all the jobs from the queue with the specified type
					if( matchingCmds.Count > 0 )
					{
						_timestampTable.RemoveAll( c => c.GetType() == type );
					}
					OnContentsChanged();

					return matchingCmds;
				}
			}

			/// <summary>
			/// Removes and returns the first command from the queue, waiting until
			/// a command is available.
			/// </summary>
			/// <returns> The first command in the queue. </returns>
			public ServerCommand Dequeue( Action<ServerCommand> dequeued )
			{
				ServerCommand retval;
				// Loops because the event may be set while the queue is already empty, for example
				// after a cancel.
				while( ( retval = TryDequeue( dequeued ) ) == null )
				{
					_calldownCondition.WaitOne(); // Sleep until something is in the queue.
				}

				return retval;
			}

			private ServerCommand TryDequeue( Action<ServerCommand> dequeued )
			{
				lock( _contextLock )
				{
					_sTrace.TraceEvent( TraceEventType.Information, 0,
									   "Queue.Dequeue called: " );
					if( _timestampTable.Count > 0 )
					{
						ServerCommand popped = _timestampTable[ 0 ];

						// Remove the command from the front of the queue
						_timestampTable.RemoveAt( 0 );

						OnContentsChanged();
						dequeued( popped );

						// Return the newly popped command
						return popped;
					}
				}

				return null;
			}
		}
	}
}
