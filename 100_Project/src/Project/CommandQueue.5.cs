using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using System.Linq;
using System.Threading;

namespace Project
{
    /// <summary>
    /// This class handles queuing and processing commands in the Project System Server's own thread.
    /// </summary>
    class CommandQueue
    {
        /// <summary>
        /// Queue constructor. Sets everything up for the queue, then starts a thread to process
        /// commands put on the queue in the order they are placed on the queue.
        /// </summary>
        public CommandQueue()
        {
            // The runner thread starts inside the constructor, so it can already be blocked in
            // Dequeue before any caller has queued a command.
            queueThread = new Thread(CommandRunner)
            {
                Name = ThreadName,
                IsBackground = true // Don't want this to stop a shutdown from occurring.
            };
            queueThread.Start();
            // This is one of the threads that has to be shut down by the close.
            ThreadManager.Add(queueThread);
        }

        /// <summary>
        /// With atFront set, the command goes ahead of everything waiting but never preempts the
        /// one already running. The return value is the job id used later for cancellation.
        /// </summary>
        public int QueueCommand(ServerCommand command, bool atFront = false)
        {
            try
            {
                lock (queueLock)
                {
                    // The command data is read before the enqueue, and the forward happens under
                    // queueLock. Listeners therefore see queue events in the same order the
                    // commands were added.
                    ServerCommandData param = command.CommandData;
                    queue.Enqueue(command, atFront);

                    ForwardCommandData(param);
                    log.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", command);
                }
            }
            catch (Exception e)
            {
                log.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", e);
                // Any failure while queuing or forwarding is logged and rethrown wrapped. A
                // command may already be in the queue when this is thrown.
                throw new ProjectCommandException("Cannot queue command.", e);
            }
            return command.JobId; // For tracking/cancelling commands.
        }

        /// <summary>
        /// This method sends a copy of the given command data upstream
        /// to any listeners for update/user query.
        /// </summary>
        private void ForwardCommandData(ServerCommandData data)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot raise a null reference.
            var handler = CommandDataChanged;

            if (handler != null)
            {
                // Package into an Event. HOWEVER needs to be a COPY so if
                // someone modifies it later on it doesn't, er, cause a race condition.
                handler(this,
                     new ServerCommandDataEventArgs(new ServerCommandData(data)));
            }
        }

        static readonly SeverityTraceSource log
            = new SeverityTraceSource("CommandQueue", SourceLevels.Error);

        /// <summary>
        /// This thread just gets a command to process from the queue, then
        /// puts everything in a safer try/finally environment around the
        /// call to RunWork(), which does the bulk of the
        /// work for the command. Changes to the state of the command's running state/description
        /// get populated through events.
        /// In this case, the Command Queue is listening for the status event
        /// so it can broadcast upstream.
        /// </summary>
        private void CommandRunner()
        {
            ThreadManager.Add();
            log.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");
            // The shutdown flag is only checked between commands. A thread blocked in Dequeue
            // stays blocked until another command arrives, and being a background thread it does
            // not hold the process open.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    var thx = queue.Dequeue(c => { lock (currentCommandLock) currentCommand = c; });

                    // Lock with current command.
                    lock (currentCommandLock)
                    {
                        // currentCommand is published under its lock so TryCancelCommand can find
                        // the running command. Dequeue already set it while the list was locked, so
                        // a command is never in neither the list nor currentCommand.
                        currentCommand = thx;

                        // Add a handler to forward command state changed events.
                        currentCommand.CommandStatusHandler += OnCommandStatusChanged;
                    }

                    // This method call won't return until the command has completed...
                    thx.RunWork();

                    log.TraceEvent(TraceEventType.Information, 0,
                                                           "CommandRunner finished command {0}", thx);
                }
                catch (Exception e)
                {
                    log.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", e);

                    // If the process is configured to die on unhandled exceptions the error is
                    // rethrown and ends the runner. Otherwise the loop carries on with the next
                    // command.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    // Blank it out ASAP.
                    lock (currentCommandLock)
                    {
                        // The status handler added above is removed here, so a command's later
                        // status events no longer reach this queue after it has finished.
                        if (currentCommand != null)
                            currentCommand.CommandStatusHandler -= OnCommandStatusChanged;
                        currentCommand = null;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards command status changes upstream.
        /// </summary>
        private void OnCommandStatusChanged(object sender, ServerCommandDataEventArgs e)
        {
            ForwardCommandData(new ServerCommandData(e.Data));
        }

        /// <summary>
        /// Request cancellation of a command.
        /// </summary>
        internal CancelRequestState TryCancelCommand(int jobId)
        {
            // First check the queue...
            // Lock the queue so no entries get added/removed while this is going on.
            lock (queueLock)
            {
                // The queue is searched first under queueLock. A waiting command can be removed
                // outright, while a running one can only be asked to cancel.
                ServerCommand cmd = queue.Remove(jobId);

                if (cmd != null)
                {
                    // State is set to RemovedFromQueue before forwarding, so listeners learn the
                    // command will never run.
                    cmd.CommandData.State = CommandState.RemovedFromQueue;
                    // Foward upstream
                    ForwardCommandData(cmd.CommandData);

                    // Can cancel it here.
                    return CancelRequestState.Finished;
                }
            }

            // Now check the current command.
            lock (currentCommandLock)
            {
                if (currentCommand != null && currentCommand.JobId == jobId)
                {
                    // The running command decides for itself whether the cancel is accepted. The
                    // result is passed straight back to the caller.
                    return currentCommand.RequestCancel();
                }
                else // No match.
                {
                    log.TraceEvent(TraceEventType.Error, 0,
                                           "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
                    return CancelRequestState.Rejected;
                }
            }
        }

        /// <summary>
        /// This is a list-backed FIFO that also allows insertion at the front, removal by job id,
        /// and removal by type. All access goes through syncRoot.
        /// </summary>
        private class CommandList
        {
            public CommandList()
            {
                commandAdded = new AutoResetEvent(false);
            }

            public void Enqueue(ServerCommand newCommand, bool atFront = false)
            {
                var command = "";

                lock (syncRoot)
                {
                    if (atFront)
                    {
                        commands.Insert(0, newCommand);
                    }
                    else
                    {
                        commands.Add(newCommand);
                    }

                    // The whole queue is rebuilt as one "Id:CommandType" line per command, so the
                    // cost of the trace grows with queue length on every enqueue.
                    commands.ForEach(x =>
                        command +=
                        x.CommandData.Id.ToString() +
                        ":" +
                        x.CommandData.CommandType +
                        "\n");
                }

                log.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");
                log.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue queue is: {0}", new[] { command });

                // The AutoResetEvent is set outside the lock, so a waiting Dequeue wakes into a
                // list that is already updated.
                commandAdded.Set();
            }

            public ServerCommand Remove(int jobId)
            {
                lock (syncRoot)
                {
                    var cmd = commands.FirstOrDefault(
                                                command => command.JobId == jobId);
                    // If no job matches, FirstOrDefault gives null, Remove(null) returns false,
                    // and the method returns null.
                    return commands.Remove(cmd) ? cmd : null;
                }
            }

            public List<ServerCommand> RemoveAllOfType(Type commandType)
            {
                lock (syncRoot)
                {
                    var ret = commands.Where(
                                        command => command.GetType() == commandType).ToList();

                    if (ret.Any())
                    {
                        // Matching is by exact runtime type, so subclasses of commandType are left
                        // in place.
                        commands.RemoveAll(
                            command => command.GetType() == commandType);
                    }

                    return ret;
                }
            }

            public ServerCommand Dequeue(Action<ServerCommand> dequeued)
            {
                ServerCommand cmd;

                // The loop retries after each wakeup. The event is auto-reset, and two enqueues
                // before one wait collapse into a single signal, yet TryDequeue still drains one
                // item per pass.
                do
                {
                    cmd = TryDequeue(dequeued);
                    if (cmd == null)
                        commandAdded.WaitOne();
                }
                while (cmd == null);

                return cmd;
            }

            private ServerCommand TryDequeue(Action<ServerCommand> dequeued)
            {
                lock (syncRoot)
                {
                    if (commands.Any())
                    {
                        var cmd = commands[0];
                        commands.RemoveAt(0);
                        dequeued(cmd);

                        return cmd;
                    }
                }
                return null;
            }

            private readonly object syncRoot = new object();
            private readonly AutoResetEvent commandAdded;
            private readonly List<ServerCommand> commands = new List<ServerCommand>();
        }

        private readonly object currentCommandLock = new object();
        private readonly object queueLock = new object();
        private readonly CommandList queue = new CommandList();

        private const string ThreadName = "Project Server Q-Handler";
        private readonly Thread queueThread;

        public EventHandler<ServerCommandDataEventArgs> CommandDataChanged;
        private ServerCommand currentCommand; // Storage for current Command.
    }
}
