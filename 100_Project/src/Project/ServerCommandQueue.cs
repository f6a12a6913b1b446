/*
 * Runs server commands one at a time on a dedicated background thread, taking them from a locked
 * list that callers append to or push onto the front. QueueCommand enqueues a command, raises
 * CommandStateChanged and returns its JobId. The runner thread blocks until the list has an entry,
 * takes the head, makes it current, forwards its status events and executes it. Every change to
 * the list republishes its contents to displays through an assigner function. TryCancelCommand
 * removes a still-queued command, or otherwise asks the current command to cancel itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Project.Commands;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    class ServerCommandQueue
    {
        /// <summary>
        /// Raised for queueing, removal and every status event of the running command, each time
        /// with a new ServerCommandData built from the command's data.
        /// </summary>
        public EventHandler<ServerCommandDataEventArgs> CommandStateChanged;
        private const string ThreadName = "Project Server Q-Handler";
        private readonly Thread runnerThread;
        private ServerCommand currentCommand;
        private readonly AssignerFunction queueContentsFunction;
        private readonly object currentCommandLock = new object();
        private readonly object queueLock = new object();
        private readonly CommandQueue queue = new CommandQueue();

        public ServerCommandQueue()
        {
            // Periodic assigner function that OnQueueContentsChanged feeds with each new queue
            // listing.
            queueContentsFunction = new ProjectStatusAssignerFunction<ServerCommandInfoListValueEventArgs>("ShowfileCommandQueueContents",
                AssignerRegularity.Periodic, 0, 0, new ServerCommandInfoListValueEventArgs(), DisplayAs.CommandQueue);

            queue.ContentsChanged += OnQueueContentsChanged;
            // As a background thread, the runner does not keep the process alive at exit.
            runnerThread = new Thread(CommandRunner) { Name = ThreadName, IsBackground = true };
            runnerThread.Start();
            ThreadManager.Add(runnerThread);
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("CommandQueue", SourceLevels.Error);


        // Queue a command for processing. Commands are expected to be run in sequence by CommandRunner()
        public int QueueCommand(ServerCommand command, bool insertAtHead = false)
        {
            // Any failure while enqueuing is traced and rethrown as ProjectCommandException
            // wrapping the cause; on success the JobId is what TryCancelCommand later takes.
            try
            {
                lock (queueLock)
                {
                    ServerCommandData commandData = command.CommandData;

                    queue.Enqueue(command, insertAtHead);
                    // The queued notification is raised while queueLock is held, so handlers run
                    // on the caller's thread inside that lock.
                    OnCommandStateChanged(commandData);
                    trace.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", command);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", ex);
                throw new ProjectCommandException("Cannot queue command.", ex);
            }

            return command.JobId;
        }

        private void OnCommandStateChanged(ServerCommandData commandData)
        {
            // Copying the delegate first means a listener removed concurrently cannot make the
            // null check and the call see different values.
            var handler = CommandStateChanged;

            handler?.Invoke(this, new ServerCommandDataEventArgs(new ServerCommandData(commandData)));
        }

        // Pull commands from queue, execute, and post to command feedback channel 

        void CommandRunner()
        {
            ThreadManager.Add((string)null);
            trace.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");

            // The shutdown flag is checked only between commands, after Dequeue has returned one.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Blocks until a command is available, so this loop never spins on an empty
                    // queue. The command is made current while the queue is still locked, so
                    // TryCancelCommand finds it either queued or running.
                    ServerCommand command = queue.Dequeue(c => { lock (currentCommandLock) { currentCommand = c; } });

                    // The status handler is attached after the command leaves the queue, so only
                    // status events raised while it runs are republished through
                    // CommandStateChanged.
                    lock (currentCommandLock)
                    {
                        currentCommand = command;
                        currentCommand.CommandStatusHandler += OnCommandStatus;
                    }

                    command.Execute();
                    trace.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", command);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", ex);

                    // Errors are traced and the loop moves on to the next command, unless the
                    // process is set to terminate on unhandled exceptions, in which case
                    // rethrowing ends this thread.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs after success and failure alike, detaching the handler and clearing the
                    // current command so TryCancelCommand no longer finds a finished one.
                    lock (currentCommandLock)
                    {
                        if (currentCommand != null)
                        {
                            currentCommand.CommandStatusHandler -= OnCommandStatus;
                        }
                        currentCommand = null;
                    }
                }
            }
        }

        private void OnCommandStatus(object sender, ServerCommandDataEventArgs args)
        {
            OnCommandStateChanged(new ServerCommandData(args.Data));
        }

        /// <summary>
        /// Called on whichever thread changed the queue, while CommandQueue's lock is held.
        /// </summary>
        void OnQueueContentsChanged(object sender, ServerCommandInfoListValueEventArgs args)
        {
            queueContentsFunction.SendToDisplays(args);
        }

        // Command control/diagnostic helper functions

        // Cancel a command in the queue, if it is still there, or in process, assuming the command supports being cancelled
        internal CancelRequestState TryCancelCommand(int jobId)
        {
            // For example, with job 7 still queued it is removed, marked RemovedFromQueue and
            // Finished is returned; with job 7 running, the command's own RequestCancel decides
            // the result; otherwise Rejected is returned.
            lock (queueLock)
            {
                ServerCommand command = queue.RemoveByJobId(jobId);

                if (command != null)
                {
                    command.CommandData.State = CommandState.RemovedFromQueue;
                    OnCommandStateChanged(command.CommandData);
                    return CancelRequestState.Finished;
                }
            }

            lock (currentCommandLock)
            {
                if (currentCommand != null && currentCommand.JobId == jobId)
                {
                    return currentCommand.RequestCancel();
                }

                trace.TraceEvent(TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
                return CancelRequestState.Rejected;
            }
        }

        /// <summary>
        /// Ordered list of pending commands guarded by syncLock, with an event that wakes the
        /// runner when something is added.
        /// </summary>
        private class CommandQueue
        {
            public event EventHandler<ServerCommandInfoListValueEventArgs> ContentsChanged;
            private readonly object syncLock = new object();
            /// <summary>
            /// A Set with no waiter stays signalled, and Dequeue checks the list before every wait,
            /// so several enqueues collapsing into one signal cannot leave a command unprocessed.
            /// </summary>
            private readonly AutoResetEvent itemAdded = new AutoResetEvent(false);
            private readonly List<ServerCommand> commands = new List<ServerCommand>();

            public CommandQueue()
            {
            }

            // Insert a command at the head of the queue (true), or tail of the queue (false)
            public void Enqueue(ServerCommand command, bool insertAtHead = false)
            {
                lock (syncLock)
                {
                    ServerCommandQueue.trace.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");

                    // Head insertion makes the command run next, ahead of queued ones, but never
                    // interrupts the one already running.
                    if (insertAtHead)
                    {
                        commands.Insert(0, command);
                    }
                    else
                    {
                        commands.Add(command);
                    }

                    OnContentsChanged();
                }

                itemAdded.Set();
            }

            // Private access must hold local lock

            private void OnContentsChanged()
            {
                // Failures while building or publishing the listing are only traced, so a throwing
                // listener cannot break an enqueue, removal or dequeue.
                try
                {
                    List<ServerCommandData> commandData = commands.Select(j => j.CommandData).ToList();
                    string contents = "";

                    // Builds one "id:type" line per queued command for the trace.
                    commandData.ForEach(t => contents = contents + t.Id + ":" + t.CmdType + "\n");
                    ServerCommandQueue.trace.TraceEvent(TraceEventType.Information, 0, "OnContentsChanged: queue is now: {0}", contents);

                    List<CommandInfo> commandInfos = commandData.Select(s => new CommandInfo(s.Id, s.CmdType)).ToList();

                    ContentsChanged?.Invoke(this, new ServerCommandInfoListValueEventArgs(commandInfos));
                }
                catch (Exception ex)
                {
                    ServerCommandQueue.trace.TraceEvent(TraceEventType.Error, 0, "OnContentsChanged: threw: {0}", ex);
                }
            }

            // Public access handles the local lock

            public ServerCommand RemoveByJobId(int jobId)
            {
                lock (syncLock)
                {
                    // With no match FirstOrDefault gives null and Remove returns false, so null is
                    // returned; the contents event is still raised.
                    ServerCommand command = commands.FirstOrDefault(j => j.JobId == jobId);
                    bool removed = commands.Remove(command);

                    OnContentsChanged();
                    return removed ? command : null;
                }
            }

            public List<ServerCommand> RemoveAllOfType(Type commandType)
            {
                lock (syncLock)
                {
                    // Matches the exact runtime type only, so commands of derived types stay
                    // queued.
                    List<ServerCommand> removed = commands.Where(t => t.GetType() == commandType).ToList();

                    if (removed.Count > 0)
                    {
                        commands.RemoveAll(match => match.GetType() == commandType);
                    }

                    OnContentsChanged();
                    return removed;
                }
            }

            public ServerCommand Dequeue(Action<ServerCommand> dequeued)
            {
                ServerCommand command;

                // Loops because waking does not guarantee an entry, for example after a stale
                // signal left from an earlier Set.
                do
                {
                    command = TryDequeue(dequeued);

                    if (command == null)
                    {
                        itemAdded.WaitOne();
                    }
                }
                while (command == null);

                return command;
            }

            // Private access:

            private ServerCommand TryDequeue(Action<ServerCommand> dequeued)
            {
                lock (syncLock)
                {
                    ServerCommandQueue.trace.TraceEvent(TraceEventType.Information, 0, "Queue.Dequeue called: ");

                    if (commands.Count > 0)
                    {
                        // The head is removed, the new contents are published and the callback
                        // runs all within syncLock, before the command is returned.
                        ServerCommand command = commands[0];

                        commands.RemoveAt(0);
                        OnContentsChanged();
                        dequeued(command);
                        return command;
                    }

                    return null;
                }
            }
        }
    }
}
