/*
 * Runs server commands one at a time on a dedicated background thread, fed from a locked list that
 * callers can add to at the back or at the front. QueueCommand raises a status event as soon as a
 * command is queued, and while a command runs, its own status events are re-raised through the
 * same CommandStatusChanged field. TryCancelCommand first tries to pull the job out of the waiting
 * list and, failing that, asks the running command to cancel itself. The runner thread starts in
 * the constructor and keeps looping until the application reports shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace Project
{
    class ServerCommandQueue
    {
        private const string ThreadName = "Project Server Q-Handler";
        /// <summary>
        /// Lock order is queueLock, then the container's listLock, then activeCommandLock (taken
        /// from the dequeue callback); TryCancelCommand releases queueLock before taking this one.
        /// </summary>
        private readonly object activeCommandLock = new object();
        /// <summary>
        /// Held across both the enqueue and the queued status, and across cancel-from-queue, so a
        /// RemovedFromQueue status is never raised before that command's queued status.
        /// </summary>
        private readonly object queueLock = new object();
        private readonly QueueContainer queue = new QueueContainer();
        private static readonly SeverityTraceSource log
            = new SeverityTraceSource("CommandQueue", SourceLevels.Error);
        private readonly Thread runnerThread;
        /// <summary>
        /// A public field rather than an event, so any holder can replace or invoke it; each raise
        /// passes a new ServerCommandData built from the source data.
        /// </summary>
        public EventHandler<ServerCommandDataEventArgs> CommandStatusChanged;
        /// <summary>
        /// The command the runner is executing, or null between commands; it is read and written
        /// only under activeCommandLock.
        /// </summary>
        private ServerCommand activeCommand;

        #region Constructor
        public ServerCommandQueue()
        {
            // A background thread, so it does not keep the process alive at exit, even while
            // blocked waiting for work.
            runnerThread = new Thread(CommandRunner)
                {
                    Name = ThreadName,
                    IsBackground = true
                };
            runnerThread.Start();
            ThreadManager.Add(runnerThread);
        }
        #endregion Constructor

        #region Internal functions

        #region Enqueue Command
        /// <summary>
        /// Returns the command's JobId, which is the id TryCancelCommand expects. atFront puts the
        /// command ahead of all waiting commands but never interrupts the one already running.
        /// </summary>
        public int QueueCommand(ServerCommand command, bool atFront = false)
        {
            try
            {
                lock (queueLock)
                {
                    ServerCommandData data = command.CommandData;
                    queue.Enqueue(command, atFront);

                    // send feedback
                    RaiseCommandStatus(data);
                    log.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", command);
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", ex);
                // Any failure, including one thrown by a status handler running under queueLock,
                // is logged and rethrown wrapped in ProjectCommandException.
                throw new ProjectCommandException("Cannot queue command.", ex);
            }
            return command.JobId;
        }

        private void RaiseCommandStatus(ServerCommandData data)
        {
            // Copying the delegate to a local means a concurrent change between the null check and
            // the call cannot cause a NullReferenceException.
            EventHandler<ServerCommandDataEventArgs> handler = CommandStatusChanged;
            if (handler != null)
                handler(this, new ServerCommandDataEventArgs(new ServerCommandData(data)));
        }
        #endregion Enqueue Command

        #region Command Execution thread
        // Executed by cmd runner thread
        private void CommandRunner()
        {
            ThreadManager.Add();
            
            log.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");
            // The flag is read only between commands, so a runner blocked in Dequeue wakes only
            // when another command is enqueued.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Blocks until a command is available, so the loop does not spin while the
                    // queue is empty. The command is made active while the queue is still locked,
                    // so a cancel finds it either queued or active.
                    ServerCommand command = queue.Dequeue(c => { lock (activeCommandLock) activeCommand = c; });
                    // Sets the same command the callback already made active, then hooks its
                    // status events so its progress is re-raised while it runs.
                    lock (activeCommandLock)
                    {
                        activeCommand = command;
                        // hook up eventhandler to progress events
                        activeCommand.CommandStatusHandler += new EventHandler<ServerCommandDataEventArgs>(OnCommandStatus);
                    }
                    // Runs synchronously on this thread; the next command is not dequeued until
                    // this one returns or throws.
                    command.Execute();

                    log.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", command);
                }
                catch (Exception ex)
                {
                    log.TraceEvent(TraceEventType.Error, 0,
                                                "CommandRunner Exception: {0}", ex);
                    // When the process is configured to terminate on unhandled exceptions, the
                    // exception escapes the thread after the finally block runs; otherwise the
                    // loop moves on to the next command.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    // Runs after success, after a swallowed failure and before a rethrow, so the
                    // handler is unhooked and activeCommand cleared before the next dequeue.
                    lock (activeCommandLock)
                    {
                        if (activeCommand != null)
                            activeCommand.CommandStatusHandler -= new EventHandler<ServerCommandDataEventArgs>(OnCommandStatus);
                        activeCommand = null;
                    }
                }
            } 
           
        }

        // simple hook for project server to re-raise client command events
        private void OnCommandStatus(object sender, ServerCommandDataEventArgs e)
        {
            // Re-raises the running command's status through CommandStatusChanged, with this queue
            // as the sender.
            RaiseCommandStatus(new ServerCommandData(e.Data));
        }

        #endregion

        #region Cancel Command
        // Attempts to Cancel an  active or queued command, referenced by job id *NOT* command id
        internal CancelRequestState TryCancelCommand(int jobId)
        {
            lock (queueLock)
            {
                // A job that is still waiting is taken out of the list and reported as
                // RemovedFromQueue, which counts as a finished cancel.
                ServerCommand command = queue.RemoveJob(jobId);
                if (command != null)
                {
                    command.CommandData.State = CommandState.RemovedFromQueue;
                    RaiseCommandStatus(command.CommandData);
                    return CancelRequestState.Finished;
                }
            }
            lock (activeCommandLock)
            {
                // A job that is not queued can only be the running command; that command decides
                // the result of the cancel request itself.
                if (activeCommand != null && activeCommand.JobId == jobId) 
                    return activeCommand.RequestCancel();
                // A job found in neither place, for example one that has already finished, is
                // logged and rejected.
                log.TraceEvent(TraceEventType.Error, 0,
                    "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
                return CancelRequestState.Rejected;
            }
        }
        #endregion Cancel Command
        
        #endregion Internal functions

        // Encapsulating queue container 
        private class QueueContainer
        {
            private readonly object listLock = new object();
            /// <summary>
            /// Starts unsignalled. Each Set releases one waiter, and several Sets with no waiter
            /// collapse into one signal, which is harmless because TryDequeue rechecks the list.
            /// </summary>
            private readonly AutoResetEvent commandAdded = new AutoResetEvent(false);
            private readonly List<ServerCommand> commands = new List<ServerCommand>();

            #region Public methods
            public void Enqueue(ServerCommand command, bool atFront = false)
            {
                string queueText = "";
                lock (listLock)
                {
                    if (atFront)
                        commands.Insert(0, command);
                    else
                        commands.Add(command);

                    // Builds an id:type line for each queued command for the trace, inside the
                    // lock so the list cannot change while it is read.
                    commands.ForEach(p => queueText +=
                                                p.CommandData.Id.ToString() + ":" + p.CommandData.CommandType + "\n");
                }
                log.TraceEvent(TraceEventType.Information, 0,
                                                                      "Queue.Enqueue called: ");
                log.TraceEvent(TraceEventType.Information, 0,
                                                                      "Queue.Enqueue queue is: {0}", queueText);
                // Signalled after listLock is released; a runner woken here takes the lock again
                // in TryDequeue.
                commandAdded.Set();
            }

            public ServerCommand RemoveJob(int jobId)
            {
                lock (listLock)
                {
                    ServerCommand command =
                        commands.FirstOrDefault(c => c.JobId == jobId);
                    // When no job matches, FirstOrDefault gives null and Remove(null) returns
                    // false, so null is returned. With duplicate JobIds only the first match is
                    // removed.
                    return commands.Remove(command) ? command : null;
                }
            }

            public List<ServerCommand> RemoveAllOfType(Type commandType)
            {
                lock (listLock)
                {
                    // Matches the exact runtime type, not subclasses; the removed commands come
                    // back in queue order, or as an empty list.
                    var matching = commands.Where(c => c.GetType() == commandType).ToList();
                    if (matching.Any())
                        commands.RemoveAll(c => c.GetType() == commandType);
                    return matching;
                }
            }

            public ServerCommand Dequeue(Action<ServerCommand> dequeued)
            {
                ServerCommand command;
                // Loops because a leftover signal from an earlier Enqueue, or a cancel that
                // removed the command first, can wake the waiter with the list empty.
                do
                {
                    command = TryDequeue(dequeued);
                    if (command == null)
                        commandAdded.WaitOne();
                }
                while (command == null);
                return command;
            }
            #endregion Public methods

            #region Private methods
            private ServerCommand TryDequeue(Action<ServerCommand> dequeued)
            {
                lock (listLock)
                {
                    if (commands.Any())
                    {
                        ServerCommand command = commands[0];
                        commands.RemoveAt(0);
                        // The callback runs while listLock is still held, so it must not take
                        // queueLock or call back into this container, or the lock order above is
                        // reversed.
                        dequeued(command);
                        return command;
                    }
                    return null;
                }
            }
            #endregion Private methods
        }
    }
}
