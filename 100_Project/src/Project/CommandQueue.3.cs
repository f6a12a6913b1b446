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
using System;

namespace Project
{
    /// <summary>
    /// Holds pending server commands and runs them one at a time on a single background thread, so
    /// at most one command executes at any moment; queue changes and command status are pushed to
    /// subscribers and displays.
    /// </summary>
    class CommandQueue
    {
        private const string ThreadName = "Project Server Q-Handler";
        private readonly Thread commandRunnerThread;
        public EventHandler<ServerCommandDataEventArgs> CommandDataChanged = null;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("CommandQueue", SourceLevels.Error);
        private ServerCommand currentCommand;
        private readonly AssignerFunction queueContentsFunction = new ProjectStatusAssignerFunction<ServerCommandInfoListValueEventArgs>(
            "ShowfileCommandQueueContents", AssignerRegularity.OnStateChange, 0, 0, new ServerCommandInfoListValueEventArgs(), DisplayAs.AssistantText);
        private readonly object currentCommandLock = new object();
        private readonly object queueLock = new object();
        /// <summary>
        /// The queue has its own internal lock; queueLock additionally keeps enqueue-plus-notify
        /// and cancel-by-removal from interleaving with each other.
        /// </summary>
        private readonly SynchronizedQueue queue = new SynchronizedQueue();

        public CommandQueue()
        {
            queue.ContentsChanged += OnQueueContentsChanged;
            // Background thread, so it never keeps the process alive on exit; the runner loop only
            // checks for shutdown between commands.
            commandRunnerThread = new Thread(CommandRunner)
            {
                Name = ThreadName,
                IsBackground = true
            };
            commandRunnerThread.Start();
            ThreadManager.Add(commandRunnerThread);
        }

        /// <summary>
        /// Queue (in FIFO order) a command to be executed by a separate thread
        /// </summary>
        /// <param name="command">the command to enqueue</param>
        /// <param name="atFront">whether to queue the command at the front or the end of the queue</param>
        /// <returns>the JobId of the queued command</returns>
        public int QueueCommand(ServerCommand command, bool atFront = false)
        {
            try
            {
                lock (queueLock)
                {
                    // Captured before enqueueing so the status notification refers to this
                    // command's data even if the runner picks it up at once.
                    ServerCommandData p = command.CommandData;
                    queue.Enqueue(command, atFront);
                    OnCommandDataChanged(p);
                    CommandQueue.traceSource.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", command);
                }
            }
            catch (Exception exc)
            {
                CommandQueue.traceSource.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", exc);
                // Any failure while queueing is rethrown wrapped, so callers see one exception
                // type and the command is not counted as queued.
                throw new ProjectCommandException("Cannot queue command.", exc);
            }
            return command.JobId;
        }

        /// <summary>
        /// Informs subscribers about a change in the data of a command
        /// </summary>
        /// <param name="commandData">the data of the command</param>
        private void OnCommandDataChanged(ServerCommandData commandData)
        {
            // Copy the delegate first so a subscriber removed on another thread cannot make the
            // invoke hit null.
            EventHandler<ServerCommandDataEventArgs> e = CommandDataChanged;
            // Subscribers receive a copy of the data, not the live object the command keeps
            // changing.
            e?.Invoke(this, new ServerCommandDataEventArgs(new ServerCommandData(commandData)));
        }

        /// <summary>
        /// The CommandRunner executes all the commands in the queue
        /// </summary>
        private void CommandRunner()
        {
            ThreadManager.Add((string)null);
            CommandQueue.traceSource.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Blocks until a command is available; the shutdown check is only reached
                    // after a command finishes. The command is made current while the queue is
                    // still locked, so TryCancelCommand finds it either queued or running.
                    ServerCommand command = queue.Dequeue(c => { lock (currentCommandLock) { currentCommand = c; } });
                    // currentCommand is published under the lock so TryCancelCommand sees either
                    // no command or a fully registered one.
                    lock (currentCommandLock)
                    {
                        currentCommand = command;
                        // Status changes raised during Execute are forwarded to CommandDataChanged
                        // subscribers through this handler.
                        currentCommand.CommandStatusHandler += OnCommandStatus;
                    }
                    command.Execute();
                    CommandQueue.traceSource.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", command);
                }
                catch (Exception exc)
                {
                    CommandQueue.traceSource.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", exc);
                    // When configured to terminate on unhandled exceptions, the rethrow ends the
                    // runner thread; otherwise the error is logged and the loop continues with the
                    // next command.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Cleared in finally so a failed command is never reported as still running
                    // and cannot be cancelled afterwards.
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

        private void OnCommandStatus(object sender, ServerCommandDataEventArgs e)
        {
            OnCommandDataChanged(new ServerCommandData(e.Data));
        }
        private void OnQueueContentsChanged(object sender, ServerCommandInfoListValueEventArgs e)
        {
            queueContentsFunction.SendToDisplays(e);
        }

        /// <summary>
        /// Returns Finished when the command was still queued and is removed, the command's own
        /// answer when it is running, and Rejected when the id is not found.
        /// </summary>
        internal CancelRequestState TryCancelCommand(int jobId)
        {
            // first check whether the requested command is still sitting the queue
            // if so, we must just remove it from the queue
            lock (queueLock)
            {
                ServerCommand serverCommand = queue.Remove(jobId);
                if (serverCommand != null)
                {
                    serverCommand.CommandData.State = CommandState.RemovedFromQueue;
                    OnCommandDataChanged(serverCommand.CommandData);
                    return CancelRequestState.Finished;
                }
            }
            // Checked only after the queue: a command that the runner dequeues in between is found
            // here as current, or, if it has already finished, the request is rejected.
            lock (currentCommandLock)
            {
                // second, check whether the command is currently executing
                if (currentCommand != null && currentCommand.JobId == jobId)
                {
                    return currentCommand.RequestCancel();
                }
                CommandQueue.traceSource.TraceEvent(TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
                return CancelRequestState.Rejected;
            }
        }

        /// <summary>
        /// The SynchronizedQueue is a thread-safe queue of server commands
        /// </summary>
        private class SynchronizedQueue
        {
            private readonly object syncRoot = new object();
            private readonly AutoResetEvent itemAvailable = new AutoResetEvent(false);

            /// <summary>
            /// The internal queue
            /// </summary>
            private readonly List<ServerCommand> items = new List<ServerCommand>();
            public event EventHandler<ServerCommandInfoListValueEventArgs> ContentsChanged;

            /// <summary>
            /// Queue (in FIFO order) a command
            /// </summary>
            /// <param name="command">the item to enqueue</param>
            /// <param name="atFront">whether to queue the command at the front or the end of the queue</param>
            public void Enqueue(ServerCommand command, bool atFront = false)
            {
                // Contents are changed and reported under syncRoot so each notification matches
                // one state of the list.
                lock (syncRoot)
                {
                    CommandQueue.traceSource.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");
                    if (atFront)
                    {
                        // must execute this command next, add it to the front of the queue
                        items.Insert(0, command);
                    }
                    else
                    {
                        items.Add(command);
                    }
                    // Called inside the lock, so ContentsChanged handlers run while syncRoot is
                    // held and must not call back into this queue from another thread.
                    OnContentsChanged();
                }
                // announce that an item is now available in the queue
                itemAvailable.Set();
            }

            /// <summary>
            /// Exceptions are logged and swallowed so a failing subscriber cannot undo or abort an
            /// enqueue, dequeue or removal.
            /// </summary>
            private void OnContentsChanged()
            {
                try
                {
                    List<ServerCommandData> commandData = items.Select(c => c.CommandData).ToList();
                    string contents = "";
                    // Builds one "Id:CmdType" line per command for the trace, e.g.
                    // "4:Load\n7:Save\n".
                    commandData.ForEach(cd => contents = contents + cd.Id + ":" + cd.CmdType + "\n");
                    CommandQueue.traceSource.TraceEvent(TraceEventType.Information, 0, "OnContentsChanged: queue is now: {0}", contents);
                    List<CommandInfo> list = commandData.Select(cd => new CommandInfo(cd.Id, cd.CmdType)).ToList();
                    ContentsChanged?.Invoke(this, new ServerCommandInfoListValueEventArgs(list));
                }
                catch (Exception exc)
                {
                    CommandQueue.traceSource.TraceEvent(TraceEventType.Error, 0, "OnContentsChanged: threw: {0}", exc);
                }
            }

            public ServerCommand Remove(int jobId)
            {
                lock (syncRoot)
                {
                    // With no match, FirstOrDefault yields null, Remove returns false and result
                    // stays null; contents are still reported.
                    ServerCommand serverCommand = items.FirstOrDefault(c => c.JobId == jobId);
                    ServerCommand result = items.Remove(serverCommand) ? serverCommand : null;
                    OnContentsChanged();
                    return result;
                }
            }

            public List<ServerCommand> RemoveAllOfType(Type commandType)
            {
                lock (syncRoot)
                {
                    List<ServerCommand> result = (from c in items where c.GetType() == commandType select c).ToList();
                    if (result.Count > 0)
                    {
                        // Matches the exact runtime type only; subclasses of commandType stay in
                        // the queue.
                        items.RemoveAll(c => c.GetType() == commandType);
                    }
                    OnContentsChanged();
                    return result;
                }
            }

            /// <summary>
            /// Dequeue (in FIFO order) one command, waiting until one is available
            /// </summary>
            /// <returns>the queued command</returns>
            public ServerCommand Dequeue(Action<ServerCommand> dequeued)
            {
                ServerCommand s;
                // AutoResetEvent can be set once for several enqueues, so the loop retries
                // TryDequeue before waiting again and drains every item.
                while ((s = TryDequeue(dequeued)) == null)
                {
                    // wait for an enqueue operation to send a pulse
                    itemAvailable.WaitOne();
                }
                return s;
            }

            /// <summary>
            /// Removes the command at the beginning of the queue, or returns null if the queue is empty
            /// </summary>
            private ServerCommand TryDequeue(Action<ServerCommand> dequeued)
            {
                lock (syncRoot)
                {
                    CommandQueue.traceSource.TraceEvent(TraceEventType.Information, 0, "Queue.Dequeue called: ");
                    if (items.Count > 0)
                    {
                        ServerCommand serverCommand = items[0];
                        items.RemoveAt(0);
                        OnContentsChanged();
                        dequeued(serverCommand);
                        return serverCommand;
                    }
                    return null;
                }
            }
        }
    }
}
