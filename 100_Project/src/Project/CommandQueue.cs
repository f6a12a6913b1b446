using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Project.Commands;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AT = PRIRORA.NetworkTypes.AssignerRegularity;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Runs queued server commands one at a time on a single background thread and publishes queue
    /// contents and command status.
    /// </summary>
    internal class CommandQueue
    {
        private const string CommandRunnerThreadName = "Project Server Q-Handler";
        private readonly Thread m_commandRunnerThread; // Thread running commands off the queue
        public EventHandler<ServerCommandDataEventArgs> CommandStatusChanged;
        private ServerCommand m_commandBeingExecuted; // Command being executed by below thread
        private readonly object m_commandStatusLock = new object();
        private readonly object _queuedCommandsLock = new object();
        private readonly Queue m_queue; // Command queue
        private readonly AssignerFunction m_queueContents;

        public CommandQueue()
        {
            m_queueContents = new ProjectStatusAssignerFunction<ServerCommandInfoListValueEventArgs>(
                "ShowfileCommandQueueContents", AT.PerConsole, 0, 0,
                new ServerCommandInfoListValueEventArgs(), DisplayAs.DisplayAsString);
            m_queue = new Queue();
            m_queue.ContentsChanged += OnQueueContentsChanged;

            // Start the command queue runner thread
            m_commandRunnerThread =
                new Thread(CommandRunner)
                {
                    Name = CommandRunnerThreadName,
                    IsBackground = true
                };
            m_commandRunnerThread.Start();
            ThreadManager.Add(m_commandRunnerThread);
        }

        // Command queue logging
        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource(nameof(CommandQueue), SourceLevels.Error);

        /// <summary>
        /// Returns the job ID for cancellation and progress lookup; a failure while queuing is
        /// rethrown as ProjectCommandException.
        /// </summary>
        public int QueueCommand(ServerCommand command, bool preemptive = false)
        {
            try
            {
                // Lock the command queue
                lock (_queuedCommandsLock)
                {
                    // Enqueue the given command
                    var data = command.CommandData;
                    m_queue.Enqueue(command, preemptive);
                    // Status is reported while the queue lock is still held, so a concurrent
                    // cancel cannot report removal before the queued status.
                    NotifyCommandStatus(data);

                    Tracer.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", command);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", ex);
                throw new ProjectCommandException("Cannot queue command.", ex);
            }

            return command.JobId;
        }

        private void NotifyCommandStatus(ServerCommandData data)
        {
            // Listeners receive a copy of the data, not the command's own instance.
            CommandStatusChanged?.Invoke(this, new ServerCommandDataEventArgs(new ServerCommandData(data)));
        }

        private void CommandRunner()
        {
            // Register ourselves as running in project server - for logging purposes
            ThreadManager.Add((string)null);

            // Run forever or until Project is exiting
            Tracer.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Get the next queued command; it is published as running while the queue is
                    // still locked, so a cancel request finds it either queued or running.
                    var command = m_queue.Dequeue(c =>
                    {
                        lock (m_commandStatusLock)
                        {
                            m_commandBeingExecuted = c;
                            // Status changes from the running command are forwarded to
                            // CommandStatusChanged for as long as it runs.
                            m_commandBeingExecuted.CommandStatusHandler += OnExecutingCommandStatusChanged;
                        }
                    });

                    command.Execute();

                    Tracer.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}",
                        command);
                }
                catch (Exception e)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", e);
                    // Errors are traced and the loop continues unless the process is set to
                    // terminate on unhandled exceptions.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    lock (m_commandStatusLock)
                    {
                        // Cleared even after an exception, so a later cancel does not target a
                        // finished command.
                        if (m_commandBeingExecuted != null)
                            m_commandBeingExecuted.CommandStatusHandler -= OnExecutingCommandStatusChanged;
                        m_commandBeingExecuted = null;
                    }
                }
            }
        }

        private void OnExecutingCommandStatusChanged(object sender, ServerCommandDataEventArgs e)
        {
            NotifyCommandStatus(new ServerCommandData(e.Data));
        }

        private void OnQueueContentsChanged(object sender, ServerCommandInfoListValueEventArgs e)
        {
            m_queueContents.SendToDisplays(e);
        }

        /// <summary>
        /// Queued commands are removed at once and reported finished; the running command is asked
        /// to cancel itself, and an unknown ID is rejected.
        /// </summary>
        internal CancelRequestState TryCancelCommand(int id)
        {
            // Lock the command queue
            lock (_queuedCommandsLock)
            {
                var command = m_queue.Cancel(id);
                if (command != null)
                {
                    // Marked removed so waiting handlers see it as finished and are released.
                    command.CommandData.State = CommandState.RemovedFromQueue;
                    NotifyCommandStatus(command.CommandData);
                    return CancelRequestState.Finished;
                }
            }

            // Lock the executing command
            lock (m_commandStatusLock)
            {
                if (m_commandBeingExecuted != null && m_commandBeingExecuted.JobId == id)
                    return m_commandBeingExecuted.RequestCancel();

                // Command not found
                Tracer.TraceEvent(TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", id);
                return CancelRequestState.Rejected;
            }
        }

        /// <summary>
        ///     Queue container
        /// </summary>
        private class Queue
        {
            private readonly object containerLock = new object();
            /// <summary>
            /// Auto-reset wakes only one waiter per enqueue; Dequeue re-checks the list on every
            /// wake, so no command is missed.
            /// </summary>
            private readonly AutoResetEvent enqueueSignal = new AutoResetEvent(false);

            // Queued command container
            private readonly List<ServerCommand> queuedCommands = new List<ServerCommand>();

            // Queue action events
            public event EventHandler<ServerCommandInfoListValueEventArgs> ContentsChanged;

            // Queue actions

            /// <summary>
            ///     Add command to the queue
            /// </summary>
            /// <param name="command">Command to queue</param>
            /// <param name="preemptive">If true, then the command will be queued at the front of the queue</param>
            public void Enqueue(ServerCommand command, bool preemptive = false)
            {
                // Lock the queue
                lock (containerLock)
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");

                    // Add command to queue
                    if (preemptive)
                        queuedCommands.Insert(0, command);
                    else
                        queuedCommands.Add(command);

                    // Notify queue changes
                    OnContentsChanged();
                }

                // Set outside the lock so a woken runner does not block straight away on the
                // container lock.
                enqueueSignal.Set(); // Signal threads awaiting command
            }

            /// <summary>
            ///     Notify queue changes
            /// </summary>
            private void OnContentsChanged()
            {
                try
                {
                    var commandDataList = queuedCommands.Select(cmd => cmd.CommandData).ToList();
                    var contents = "";
                    commandDataList.ForEach(data => contents = contents + data.Id + ":" + data.CmdType + "\n");
                    Tracer.TraceEvent(TraceEventType.Information, 0, "OnContentsChanged: queue is now: {0}",
                        contents);

                    var commands = commandDataList.Select(data =>
                            new CommandInfo(data.Id, data.CmdType))
                        .ToList();

                    ContentsChanged?.Invoke(this, new ServerCommandInfoListValueEventArgs(commands));
                }
                catch (Exception e)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "OnContentsChanged: threw: {0}", e);
                }
            }

            /// <summary>
            ///     Cancel a queued command
            /// </summary>
            /// <param name="id">ID of the command to cancel</param>
            public ServerCommand Cancel(int id)
            {
                // Lock the queue
                lock (containerLock)
                {
                    // Find the command
                    var command = queuedCommands.FirstOrDefault(c => c.JobId == id);

                    // Remove the command from the queue
                    var removed = queuedCommands.Remove(command) ? command : null;

                    // Contents are republished even when nothing was removed.
                    OnContentsChanged();
                    return removed;
                }
            }

            /// <summary>
            ///     Cancel commands of a given type
            /// </summary>
            /// <param name="type">Type of the commands to cancel</param>
            public List<ServerCommand> CancelCommandsOfType(Type type)
            {
                // Lock the queue
                lock (containerLock)
                {
                    // Find the commands
                    var canceledCommands = queuedCommands.Where(c => c.GetType() == type).ToList();

                    // Remove the commands from the queue
                    if (canceledCommands.Count > 0)
                        queuedCommands.RemoveAll(c => c.GetType() == type);
                    OnContentsChanged();
                    return canceledCommands;
                }
            }

            /// <summary>
            ///     Blocks while no items are available to dequeue.
            /// </summary>
            /// <returns>The command to execute</returns>
            public ServerCommand Dequeue(Action<ServerCommand> dequeued)
            {
                // Loops because a wake can come after another caller has already taken the
                // command.
                ServerCommand result;

                // Wait for a command to become available
                do
                {
                    result = TryDequeue(dequeued);

                    if (result == null)
                        enqueueSignal.WaitOne();
                } while (result == null);

                return result;
            }

            /// <summary>
            ///     Attempt to dequeue.
            /// </summary>
            /// <returns>The command to execute. null if queue is empty.</returns>
            private ServerCommand TryDequeue(Action<ServerCommand> dequeued)
            {
                // Lock the queue
                lock (containerLock)
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "Queue.Dequeue called: ");

                    // Return command if available
                    if (queuedCommands.Count > 0)
                    {
                        // Always taken from the front, so a preemptive enqueue runs next.
                        var result = queuedCommands[0];
                        queuedCommands.RemoveAt(0);
                        OnContentsChanged();
                        dequeued(result);
                        return result;
                    }

                    // Return null if queue is empty
                    return null;
                }
            }
        }
    }
}
