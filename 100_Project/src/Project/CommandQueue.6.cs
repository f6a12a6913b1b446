/*
 * Runs server commands one at a time on a dedicated background thread, taking them from a locked
 * list that callers can append to or push onto the front. QueueCommand adds a command and wakes
 * the runner. The runner blocks until a command is available, publishes it as the current command,
 * forwards its status events to CommandStateChanged subscribers, runs it, then unhooks it.
 * TryCancelCommand first tries to pull a still-queued command out of the list, and only otherwise
 * asks the running command to cancel. queueLock orders queue and cancel callers, and
 * currentCommandLock guards the running command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    class CommandQueue
    {
        const string ThreadName = "Project Server Q-Handler";
        readonly Thread runnerThread;
        /// <summary>
        /// Raised with data built from the command's data when a command is queued, when it is
        /// removed from the queue by a cancel, and on each status change it reports while running.
        /// </summary>
        public EventHandler<PRIRORA.ProjectLib.ServerCommandDataEventArgs> CommandStateChanged;
        /// <summary>
        /// The command the runner thread is executing, or null between commands; it is read and
        /// written only under currentCommandLock.
        /// </summary>
        PRIRORA.ProjectLib.ServerCommand currentCommand;
        readonly object currentCommandLock = new object();
        /// <summary>
        /// Held across enqueue plus notification and across cancel-removal plus notification, so
        /// the queued event for a command is raised before a cancel can remove it.
        /// </summary>
        readonly object queueLock = new object();
        readonly PendingCommands pendingCommands = new PendingCommands();

        public CommandQueue()
        {
            // IsBackground lets the process exit even while this thread is blocked waiting for
            // work.
            var thread = new Thread(CommandRunner) { Name = ThreadName, IsBackground = true };
            runnerThread = thread;
            runnerThread.Start();
            ThreadManager.Add(runnerThread);
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("CommandQueue", System.Diagnostics.SourceLevels.Error);

        /// <summary>
        /// Returns the command's JobId, the key TryCancelCommand later uses to find it. With
        /// atFront true the command goes ahead of everything still waiting, not ahead of one
        /// already running. Any failure while queuing or notifying is traced and rethrown wrapped
        /// in ProjectCommandException, and queueLock is released either way.
        /// </summary>
        public int QueueCommand(PRIRORA.ProjectLib.ServerCommand command, bool atFront = false)
        {
            try
            {
                Monitor.Enter(queueLock);
                var cmdData = command.CommandData;
                pendingCommands.Enqueue(command, atFront);
                RaiseCommandStateChanged(cmdData);
                CommandQueue.trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "QueueCommand: queued command {0}", command);
            }
            catch (Exception e)
            {
                CommandQueue.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "QueueCommand: exception {0}", e);
                throw new PRIRORA.ProjectLib.ProjectCommandException("Cannot queue command.", e);
            }
            finally
            {
                Monitor.Exit(queueLock);
            }
            return command.JobId;
        }

        private void RaiseCommandStateChanged(PRIRORA.ProjectLib.ServerCommandData data)
        {
            // Copies the delegate to a local so an unsubscribe on another thread between the null
            // check and the call cannot leave a null to invoke.
            var commandStateChanged = CommandStateChanged;
            if (commandStateChanged == null) return;
            commandStateChanged(this, new PRIRORA.ProjectLib.ServerCommandDataEventArgs(new PRIRORA.ProjectLib.ServerCommandData(data)));
        }

        /// <summary>
        /// The shutdown flag is checked only between commands, so a thread blocked in Dequeue keeps
        /// waiting until another command arrives. A failing command is traced and the loop
        /// continues, unless the process is set to terminate on unhandled exceptions, in which case
        /// the rethrow ends this thread after the finally block has run.
        /// </summary>
        private void CommandRunner()
        {
            ThreadManager.Add();
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CommandRunner start");
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Published as current while the queue is still locked, so TryCancelCommand
                    // finds the command either queued or running.
                    var command = pendingCommands.Dequeue(c => { lock (currentCommandLock) currentCommand = c; });
                    
                    // Hook up an event so clients can get command status as it changes during execution
                    try
                    {
                        Monitor.Enter(currentCommandLock);
                        currentCommand = command;
                        // Forwards each status change reported during RunWork to this queue's
                        // CommandStateChanged subscribers.
                        currentCommand.CommandStatusHandler += OnCommandStatusChanged;
                    }
                    finally
                    {
                        Monitor.Exit(currentCommandLock);
                    }
                    
                    // RunWork executes on this thread, so the next command is not dequeued until
                    // it returns.
                    command.RunWork();
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CommandRunner finished command {0}", command);
                }
                catch (Exception e)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CommandRunner Exception: {0}", e);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) { throw; }
                }
                finally
                {
                    try
                    {
                        Monitor.Enter(currentCommandLock);
                        // currentCommand stays null if Dequeue failed before publishing a command,
                        // so the unhook is skipped in that case.
                        if (currentCommand != null)
                            currentCommand.CommandStatusHandler -= OnCommandStatusChanged;
                        currentCommand = null;
                    }
                    finally
                    {
                        Monitor.Exit(currentCommandLock);
                    }
                }
            }
        }

        private void OnCommandStatusChanged(object sender, PRIRORA.ProjectLib.ServerCommandDataEventArgs e)
        {
            RaiseCommandStateChanged(new PRIRORA.ProjectLib.ServerCommandData(e.Data));
        }

        /// <summary>
        /// A still-queued command is removed outright, marked RemovedFromQueue, announced, and
        /// reported Finished. Otherwise, if jobId names the running command, its own RequestCancel
        /// decides the result; an unknown or already finished id is traced and Rejected. queueLock
        /// is released before currentCommandLock is taken, so this method never holds both.
        /// </summary>
        internal PRIRORA.ProjectLib.CancelRequestState TryCancelCommand(int jobId)
        {
            try
            {
                Monitor.Enter(queueLock);
                var result = pendingCommands.RemoveById(jobId);
                if (result != null)
                {
                    // State is set before the raise so listeners see RemovedFromQueue.
                    result.CommandData.State = PRIRORA.ProjectLib.CommandState.RemovedFromQueue;
                    RaiseCommandStateChanged(result.CommandData);
                    return PRIRORA.ProjectLib.CancelRequestState.Finished;
                }
            }
            finally
            {
                Monitor.Exit(queueLock);
            }

            try
            {
                Monitor.Enter(currentCommandLock);
                if (currentCommand != null)
                {
                    if (currentCommand.JobId == jobId)
                        return currentCommand.RequestCancel();
                }
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
                return PRIRORA.ProjectLib.CancelRequestState.Rejected;
            }
            finally
            {
                Monitor.Exit(currentCommandLock);
            }
        }

        /// <summary>
        /// Ordered list of waiting commands with its own lock, plus an auto-reset event that
        /// Enqueue sets so a blocked Dequeue retries.
        /// </summary>
        private class PendingCommands
        {
            readonly object syncLock = new object();
            readonly AutoResetEvent commandAdded = new AutoResetEvent(false);
            readonly List<PRIRORA.ProjectLib.ServerCommand> commands = new List<PRIRORA.ProjectLib.ServerCommand>();

            public void Enqueue(PRIRORA.ProjectLib.ServerCommand command, bool atFront = false)
            {
                string q = "";
                try
                {
                    Monitor.Enter(syncLock);
                    if (atFront)
                        commands.Insert(0, command);
                    else
                        commands.Add(command);
                    // Builds one "id:type" line per queued command for the trace below, while the
                    // lock keeps the list steady.
                    commands.ForEach(cmd => q += cmd.CommandData.Id + ":" + cmd.CommandData.CommandType + "\n");
                }
                finally
                {
                    Monitor.Exit(syncLock);
                }
                CommandQueue.trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Queue.Enqueue called: ");
                CommandQueue.trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Queue.Enqueue queue is: {0}", q);
                // Set after releasing syncLock; if no thread is waiting, the event stays signalled
                // and the next WaitOne returns at once.
                commandAdded.Set();
            }

            public PRIRORA.ProjectLib.ServerCommand RemoveById(int jobId)
            {
                try
                {
                    Monitor.Enter(syncLock);

                    var command = commands.FirstOrDefault(cmd => cmd.JobId == jobId);
                    // Only the first command with a matching JobId is removed; with no match the
                    // method returns null.
                    return commands.Remove(command) ? command : null;
                }
                finally
                {
                    Monitor.Exit(syncLock);
                }
            }

            /// <summary>
            /// Removes and returns every queued command whose runtime type is exactly commandType,
            /// so subclasses do not match; with no match it returns an empty list and leaves the
            /// list alone.
            /// </summary>
            public List<PRIRORA.ProjectLib.ServerCommand> RemoveAllOfType(Type commandType)
            {
                try
                {
                    Monitor.Enter(syncLock);

                    var result = commands.Where(cmd => cmd.GetType() == commandType).ToList();
                    if (result.Any())
                        commands.RemoveAll(cmd => cmd.GetType() == commandType);
                    return result;
                }
                finally
                {
                    Monitor.Exit(syncLock);
                }
            }

            /// <summary>
            /// Each empty attempt waits on commandAdded and then tries again, so a wake that finds
            /// the list already emptied just loops back to waiting.
            /// </summary>
            public PRIRORA.ProjectLib.ServerCommand Dequeue(Action<PRIRORA.ProjectLib.ServerCommand> dequeued)
            {
                PRIRORA.ProjectLib.ServerCommand command;
                do
                {
                    command = TryDequeue(dequeued);
                    if (command == null)
                        commandAdded.WaitOne();
                } while (command == null);

                return command;
            }

            private PRIRORA.ProjectLib.ServerCommand TryDequeue(Action<PRIRORA.ProjectLib.ServerCommand> dequeued)
            {
                try
                {
                    Monitor.Enter(syncLock);
                    if (commands.Any())
                    {
                        var command = commands[0];
                        commands.RemoveAt(0);
                        // Removal and the callback happen under one hold of syncLock, so no other
                        // caller of this list sees the command as neither queued nor handed to the
                        // callback.
                        dequeued(command);
                        return command;
                    }
                }
                finally
                {
                    Monitor.Exit(syncLock);
                }
                return null;
            }
        }
    }
}
