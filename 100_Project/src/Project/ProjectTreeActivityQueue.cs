/*
 * Passes server command progress to the handlers registered by command ID, keeping only the first
 * handler per ID. When a command is finished or removed from the queue, its handler gets 100, its
 * completion event is signalled and its registration is dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;

namespace Project
{
	/// <summary>
	/// Keeps track of the progress feedback handlers registered for commands
	/// and forwards command progress to them until the command is finished or
	/// removed from the queue.
	/// </summary>
	internal class ProjectTreeActivityQueue
	{
		private readonly SeverityTraceSource _trace;
		private readonly Dictionary<int, ProgressFeedbackData> _progressEvents = new Dictionary<int, ProgressFeedbackData>();

		public ProjectTreeActivityQueue( SeverityTraceSource trace )
		{
			_trace = trace;
		}

		public void RegisterHandler( int commandId, ProgressFeedbackData callback )
		{
			if( !_progressEvents.ContainsKey( commandId ) )
			{
				_progressEvents[ commandId ] = callback;
			}
			else
			{
				_trace.TraceEvent( TraceEventType.Error, 0,
								  "RegisterHandler: Cannot register more than one handler for command ID " + commandId );
			}
		}

		public void OnCommandProgress( int id, ServerCommandData commandData )
		{
			// Only the two end states report 100; any other state is limited to 0 through 99, so
			// handlers never see 100 before the command ends.
			var percentComplete = commandData.State == CommandState.CommandFinished ||
								  commandData.State == CommandState.RemovedFromQueue
									   ? 100
									   : RangeLimitHelper.RangeLimit( commandData.CompletionPercent, 0, 99 );

			try
			{
				if( _progressEvents.ContainsKey( id ) )
				{
					var progressFeedback = _progressEvents[ id ];
					try
					{
						progressFeedback.Handler?.Invoke( this, new IntValueEventArgs( percentComplete ) );
					}
					finally
					{

					// Inside finally so the waiter is released and the entry removed even if the
					// handler throws; that exception then reaches the outer catch and is traced.
					if( commandData.State == CommandState.CommandFinished ||
						commandData.State == CommandState.RemovedFromQueue )
					{
						progressFeedback.CompletionResetEvent.Set();
						_progressEvents.Remove( id );
					}
					}
				}
			}
			catch( Exception e )
			{
				_trace.TraceEvent( TraceEventType.Error, 0,
								   "Exception when calling event handler for command ID {0}: {1}", id, e );
			}
		}
	}
}
