/*
 * Runs server commands one at a time, in order, on a dedicated background thread, and lets callers
 * queue or cancel them. QueueCommand places a command in a locked list inside ObservableQueue and
 * signals an AutoResetEvent. The Runner thread takes the front command, records it in
 * m_CurrentCommand, and forwards its status events to CommandExecutionStatechanged while Execute
 * runs. Each change to the list pushes a snapshot of ids and types to displays through the
 * assigner function. TryCancelCommand first tries to pull the command out of the list, and if that
 * fails asks the command that is running to cancel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Project.Commands;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace Project
{
    //---------------------------------------------------------------------------------------

    class CommandQueue
    {
        /// <summary>
        /// A list used as a FIFO, with optional insertion at the front, removal by id or by type,
        /// and a wake-up signal for one consumer.
        /// </summary>
        private class ObservableQueue
        {
            private readonly object m_ThisLock = new object();

            /// <summary>
            /// Raised after every change while m_ThisLock is still held, including removals that
            /// removed nothing, so handlers must not call back into this queue from another thread.
            /// </summary>
            public event EventHandler<ServerCommandInfoListValueEventArgs> ContentsChanged;

            
            
            /// <summary>
            /// Auto-reset: one Set releases one waiter and then resets. Several enqueues before a
            /// wait leave only one signal, so consumers must keep dequeuing until the list is empty
            /// before they wait again.
            /// </summary>
            private readonly AutoResetEvent m_Event = new AutoResetEvent( false );
            private readonly List< ServerCommand > m_Queue = new List< ServerCommand >();

            public ObservableQueue()
            {
                return;
            }

            public void Enqueue( ServerCommand serverCommand, bool insertAtFrontOfList = false )
            {
                lock ( m_ThisLock )
                {
                    m_CommandQueueTraceSource.TraceEvent( TraceEventType.Information, 0, "Queue.Enqueue called: " );

                    if ( insertAtFrontOfList )
                    {
                        m_Queue.Insert( 0, serverCommand );
                    }
                    else
                    {
                        m_Queue.Add( serverCommand );
                    }

                    OnContentsChanged();
                }

                // Signalled outside the lock, so a woken consumer may find the list already
                // emptied; the consumer loops handle that by retrying.
                m_Event.Set(); // signal 
            }

            void OnContentsChanged()
            {
                try
                {
                    var queueString = "";
                    // Builds one "Id:CmdType" line per command, front first; for example, commands
                    // 3 and 5 give "3:<type>\n5:<type>\n".
                    m_Queue.Select( a => a.CommandData ).ToList().ForEach( a => queueString +=  a.Id.ToString() + ":" + a.CmdType +  "\n" );

                    m_CommandQueueTraceSource.TraceEvent( TraceEventType.Information, 0, "OnContentsChanged: queue is now: {0}",
                        queueString );

                    var cc = ContentsChanged;
                    if ( cc != null )
                    {
                        // The handler gets a new list of CommandInfo built at this moment, so
                        // later changes to m_Queue do not show up in it.
                        cc( this, new ServerCommandInfoListValueEventArgs( m_Queue.Select( s => new CommandInfo( s.CommandData.Id, s.CommandData.CmdType) ).ToList() ) );
                    }
                }
                catch ( Exception ex )
                {
                    // Errors from the trace or from handlers are logged here and not rethrown, so
                    // a failing display handler cannot make Enqueue or Dequeue fail.
                    m_CommandQueueTraceSource.TraceEvent( TraceEventType.Error, 0, "OnContentsChanged: threw: {0}", ex );
                }
            }

            public ServerCommand RemoveJobWithId( int id )
            {
                lock ( m_ThisLock )
                {
                    var match = m_Queue.FirstOrDefault( s => ( s.JobId == id ) );
                    // Only the first command with a matching JobId is removed; if none matches,
                    // match is null and null is returned.
                    var removedCmd = m_Queue.Remove( match ) ? match : null;

                    OnContentsChanged();

                    return removedCmd;
                }
            }

            public List< ServerCommand > RemoveAllJobsWithType( Type t )
            {
                lock ( m_ThisLock )
                {
                    // This compares exact runtime types, so commands of a type derived from t stay
                    // in the queue; the removed commands come back in queue order.
                    var removedValues = m_Queue.Where( s => s.GetType() == t ).ToList();

                    if ( removedValues.Count > 0 )
                    {
                        m_Queue.RemoveAll( s => s.GetType() == t );
                    }

                    OnContentsChanged();

                    return removedValues;
                }
            }

            /// <summary>
            /// Blocks the caller until a command is available and returns it, taking the front
            /// command on each attempt.
            /// </summary>
            public ServerCommand Dequeue()
            {
                // just lock until we get a command to execute...

                ServerCommand cmd = null;

                while ( cmd == null ) // spurious signals can return null - see http://msdn.microsoft.com/en-us/library/4yds7fc7.aspx
                {
                    cmd = PrivDequeue();
                    if ( cmd == null )
                    {
                        m_Event.WaitOne();
                    }
                }

                return cmd;
            }

            /// <summary>
            /// Takes the front command without blocking; returns null when the queue is empty.
            /// </summary>
            public ServerCommand TryDequeue()
            {
                return PrivDequeue();
            }

            /// <summary>
            /// Blocks until a command has been enqueued since the last wake.
            /// </summary>
            public void WaitForCommand()
            {
                m_Event.WaitOne();
            }

            /// <summary>
            /// Removes and returns the front command under the lock, raising ContentsChanged only
            /// when something was taken.
            /// </summary>
            ServerCommand PrivDequeue()
            {
                lock ( m_ThisLock )
                {
                    m_CommandQueueTraceSource.TraceEvent( TraceEventType.Information, 0, "Queue.Dequeue called: " );

                    if ( m_Queue.Count >= 1 )
                    {
                        var o = m_Queue[ 0 ];
                        m_Queue.RemoveAt( 0 );

                        OnContentsChanged();
                        return o;
                    }

                    return null;
                }
            }
        }

        private const string RunnerThreadName = "Project Server Q-Handler";

        /// <summary>
        /// Guards m_CurrentCommand and the subscription to the running command's status events; it
        /// is a different object from ObservableQueue's own lock.
        /// </summary>
        private readonly object m_ThisLock = new object();
        /// <summary>
        /// Makes QueueCommand and the queue step of TryCancelCommand run one at a time.
        /// </summary>
        private readonly object m_QueueLock = new object();
        private readonly ObservableQueue m_ObservableQueue = new ObservableQueue();
        private readonly Thread m_Runner;
        /// <summary>
        /// The command the runner is executing, or null while it is idle; TryCancelCommand reads it
        /// under m_ThisLock.
        /// </summary>
        private ServerCommand m_CurrentCommand = null;

        /// <summary>
        /// Raised when a command is queued, for each status change of the running command, and when
        /// a cancel removes a command; handlers run on the thread that raises the change.
        /// </summary>
        public EventHandler< ServerCommandDataEventArgs > CommandExecutionStatechanged;

        readonly AssignerFunction m_QueueContsFunc;

        public CommandQueue()
            :base()
        {
            m_QueueContsFunc = new ProjectStatusAssignerFunction< ServerCommandInfoListValueEventArgs >( 
                    "ShowfileCommandQueueContents", AssignerRegularity.OnRegularInterval, 0, 0, new ServerCommandInfoListValueEventArgs() );
            
            // Subscribed before the runner starts, so no list change happens before displays are
            // wired up.
            this.m_ObservableQueue.ContentsChanged += QueueContentsChangeHandler;

            // A background thread, so it does not keep the process alive at exit.
            this.m_Runner = new Thread( this.Runner ) { Name = RunnerThreadName, IsBackground = true };
            this.m_Runner.Start();
            ThreadManager.Add( this.m_Runner );
        }

        void QueueContentsChangeHandler( object sender, ServerCommandInfoListValueEventArgs e )
        {
            m_QueueContsFunc.SendToDisplays( e );
        }

        /// <summary>
        /// Static and shared with the nested ObservableQueue, which writes its traces through it.
        /// </summary>
        private static readonly SeverityTraceSource m_CommandQueueTraceSource = 
                                        new SeverityTraceSource( "CommandQueue", SourceLevels.Error );


        /// <summary>
        /// Returns the command's JobId, the value TryCancelCommand expects later. Any failure,
        /// including a null command, is logged and rethrown wrapped in ProjectCommandException.
        /// </summary>
        public int QueueCommand( ServerCommand serverCommand, bool insertAtFrontOfList = false )
        {
            try
            {
                lock ( m_QueueLock )
                {
                    var cmdData = serverCommand.CommandData;

                    this.m_ObservableQueue.Enqueue( serverCommand, insertAtFrontOfList );

                    // Raised after the enqueue, so the runner may already have taken the command
                    // when subscribers see this state.
                    OnCommandState( cmdData );

                    m_CommandQueueTraceSource.TraceEvent( TraceEventType.Information, 0,
                        "QueueCommand: queued command {0}", serverCommand );
                }
            }
            catch ( Exception ex )
            {
                m_CommandQueueTraceSource.TraceEvent( TraceEventType.Error, 0, "QueueCommand: exception {0}", ex );
                throw new ProjectCommandException( "Cannot queue command.", ex );
            }

            return serverCommand.JobId;
        }

        private void OnCommandState( ServerCommandData cmdData )
        {
            var cc = CommandExecutionStatechanged;
            if ( cc != null )
            {
                cc( this, new ServerCommandDataEventArgs( new ServerCommandData( cmdData ) ) );
            }
        }

        private void Runner()
        {
            ThreadManager.Add();

            m_CommandQueueTraceSource.TraceEvent( TraceEventType.Information, 0, "CommandRunner start" );

            // The shutdown flag is checked only between commands, so a runner waiting on an empty
            // queue stays blocked until the next enqueue.
            while ( !LifetimeManagement.ApplicationIsShuttingDown )
            {
                try
                {
                    ServerCommand serverCommand = null;

                    // The command leaves the queue and becomes current within one m_ThisLock
                    // section, so TryCancelCommand always finds it in one place or the other.
                    while ( serverCommand == null )
                    {
                        lock ( m_ThisLock )
                        {
                            serverCommand = m_ObservableQueue.TryDequeue();
                            m_CurrentCommand = serverCommand;
                        }

                        if ( serverCommand == null )
                        {
                            m_ObservableQueue.WaitForCommand();
                        }
                    }

                    lock ( m_ThisLock )
                    {
                        m_CurrentCommand = serverCommand;

                        // now, after setting a command under our lock, into our state variable, 
                        // the command might be removed from us asynchronously via cancellation, 
                        // BUT the event handler will get the runner's output...
                        serverCommand.CommandStatusHandler += CommandStatusChangeHandler;
                    }

                    // Runs on the runner thread, so no other queued command starts until this call
                    // returns or throws.
                    serverCommand.Execute();

                    m_CommandQueueTraceSource.TraceEvent( TraceEventType.Information, 0,
                        "CommandRunner finished command {0}", serverCommand );
                }
                catch ( Exception ex )
                {
                    m_CommandQueueTraceSource.TraceEvent( TraceEventType.Error, 0, "CommandRunner Exception: {0}", ex );

                    if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                    {
                        // Rethrowing ends the loop and the thread, after the finally block has
                        // cleared m_CurrentCommand.
                        throw;
                    }
                }
                finally
                {
                    // Clearing the current command after every pass means a later cancel of this
                    // id is rejected, not sent to a command that has already finished.
                    lock ( m_ThisLock )
                    {
                        if ( m_CurrentCommand != null )
                        {
                            m_CurrentCommand.CommandStatusHandler -= CommandStatusChangeHandler;
                        }
                        m_CurrentCommand = null;
                    }
                }
            }
        }

        private void CommandStatusChangeHandler( object sender, ServerCommandDataEventArgs e )
        {
            OnCommandState( new ServerCommandData( e.Data ) );
        }

        internal CancelRequestState TryCancelCommand( int commandId )
        {
            // lock to see if it's in the queued stuff...
            lock ( m_QueueLock )
            {
                // try to yank it out of the queue...
                var removedCmd = this.m_ObservableQueue.RemoveJobWithId( commandId );

                // A command found in the queue never ran; it is marked RemovedFromQueue and
                // subscribers are told before Finished is returned.
                if ( removedCmd != null )
                {
                    removedCmd.CommandData.State = CommandState.RemovedFromQueue;
                    OnCommandState( removedCmd.CommandData );
                    return CancelRequestState.Finished;
                }
            }

            lock ( m_ThisLock )
            {
                // ok: not in queue.. maybe we are running it?
                if ( this.m_CurrentCommand != null && ( this.m_CurrentCommand.JobId == commandId ) )
                {
                    // The running command decides whether it can stop; its answer is returned
                    // unchanged.
                    return this.m_CurrentCommand.RequestCancel();
                }

                m_CommandQueueTraceSource.TraceEvent( TraceEventType.Error, 0,
                    "TryCancelCommand: Error, could not find a command with ID {0}", commandId );
                return CancelRequestState.Rejected;
            }
        }
    }
}
