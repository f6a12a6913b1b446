using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.CommandRunnerCommon;
using PRIRORA.CommandRunnerLib;
using PRIRORA.CommandRunnerServiceCommon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Simple command queue which allows multiple client threads to post commands to it. The queue asynchronously
    /// executes those commands, one at a time, in the order received.
    /// </summary>
    internal class ActionServiceServerLayout
    {
        private const string ThreadName = "Project Server Q-Handler";

        /// <summary>
        /// Runs on a backgroud thread, and asynchronously executes the commands on the queue
        /// </summary>
        private readonly Thread workerThread;

        private readonly JobQueue queue = new JobQueue();

        /// <summary>
        /// Constructor, which starts the background thread
        /// </summary>
        public ActionServiceServerLayout()
        {
            // As a background thread, the worker does not keep the process alive at shutdown, even
            // though its loop never exits.
            workerThread = new Thread(ProcessQueue)
            {
                Name = ThreadName,
                IsBackground = true
            };
            workerThread.Start();
            Utils.ToolbarEventArgsServerLayout.UncheckMethod(workerThread);
        }

        /// <summary>
        /// Raised with a copy of the command data, both when a command is queued and whenever a
        /// running command reports a state change.
        /// </summary>
        public EventHandler<NodeSerializerServerLayout> wrapperDisposed;

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("CommandQueue", SourceLevels.Error);

        private DialogManagerServerLayout currentCommand;

        private readonly object currentCommandLock = new object();
        private readonly object queueLock = new object();

        /// <summary>
        /// Queues a command for execution
        /// </summary>
        /// <param name="command">The new CommandData to add to the queue</param>
        /// <param name="insertAtHead">Set to true to insert at head of queue, for executing immediately</param>
        /// <returns>the Job ID assigned to the command.</returns>
        public int QuoteReference(DialogManagerServerLayout command, bool insertAtHead = false)
        {
            try
            {
                // Enqueuing and raising the event happen under the same lock as cancellation, so a
                // job cannot be removed between being queued and being announced.
                lock (queueLock)
                {
                    RegistryProviderServerLayout commandData = command.UpdateDisk;

                    queue.Enqueue(command, insertAtHead);

                    RaiseCommandExecutionStateChanged(commandData);

                    Tracer.TraceEvent(TraceEventType.Information, 0,
                        "QueueCommand: queued command {0}", command);
                }
            }
            catch (Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", exception);

                // Every failure, including one thrown by an event handler, reaches the caller
                // wrapped in this exception type.
                throw new TemplateServiceServerLayout("Cannot queue command.", exception);
            }

            return command.JobId;
        }

        private void RaiseCommandExecutionStateChanged(RegistryProviderServerLayout commandData) =>
            wrapperDisposed?.Invoke(this, new NodeSerializerServerLayout(new RegistryProviderServerLayout(commandData)));

        /// <summary>
        /// Continously loops when it is running. It will pause (block) whilst the queue is empty and wait until new commands
        /// become available.
        /// </summary>
        private void ProcessQueue()
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();

            Tracer.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");

            while (true)
            {
                try
                {
                    // This blocks until a command is available. Commands run strictly one at a
                    // time, so a command inserted at the head runs after the current one finishes.
                    // The command is made current while the queue is still locked, so a cancel
                    // finds it either queued or running.
                    DialogManagerServerLayout command = queue.Dequeue(c => { lock (currentCommandLock) currentCommand = c; });

                    lock (currentCommandLock)
                    {
                        currentCommand = command;
                        // The handler is attached just before the command runs, so only the
                        // command's own execution states are forwarded from here.
                        currentCommand.wrapperDisposed += OnCommandExecutionStateChanged;
                    }

                    command.CopyEmulator();

                    Tracer.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", command);
                }
                catch (Exception exception)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", exception);

                    // Otherwise the error is logged and the loop carries on with the next command.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    lock (currentCommandLock)
                    {
                        // Cleared even after a failure, so a cancel request cannot target a
                        // command that has already finished.
                        if (currentCommand != null)
                            currentCommand.wrapperDisposed -= OnCommandExecutionStateChanged;
                        currentCommand = null;
                    }
                }
            }
        }

        private void OnCommandExecutionStateChanged(object sender, NodeSerializerServerLayout e) =>
            RaiseCommandExecutionStateChanged(new RegistryProviderServerLayout(e.Data));

        internal PageEditorServerLayout ExitActivator(int jobId)
        {
            // A command still waiting in the queue is removed, marked with the cancelled state
            // here, and announced without ever running.
            lock (queueLock)
            {
                DialogManagerServerLayout queuedCommand = queue.RemoveJob(jobId);

                if (queuedCommand != null)
                {
                    queuedCommand.UpdateDisk.State = AssistantInvokerServerLayout.syncObjectCache;
                    RaiseCommandExecutionStateChanged(queuedCommand.UpdateDisk);
                    return PageEditorServerLayout.wrapperDisposed;
                }
            }

            // If the job has already been dequeued, cancellation is handed to the running command;
            // otherwise the ID is unknown or has already completed.
            lock (currentCommandLock)
            {
                if (currentCommand != null && currentCommand.JobId == jobId)
                    return currentCommand.AttachContext();

                Tracer.TraceEvent(TraceEventType.Error, 0,
                    "TryCancelCommand: Error, could not find a command with ID {0}", jobId);

                return PageEditorServerLayout.syncObjectCache;
            }
        }

        /// <summary>
        /// Class which allows the scheduled commands to be stopped.
        /// </summary>
        private class JobQueue
        {
            private readonly object listLock = new object();

            /// <summary>
            /// Auto-reset wakes a single waiter per Set. Dequeue re-checks the list before waiting,
            /// so items added while the worker was busy are not missed.
            /// </summary>
            private readonly AutoResetEvent itemAdded = new AutoResetEvent(false);

            private readonly List<DialogManagerServerLayout> commands = new List<DialogManagerServerLayout>();

            /// <summary>
            /// Adds a command to the queue.
            /// </summary>
            /// <param name="command">the command to add to the queue.</param>
            /// <param name="insertAtHead">whether to insert the command at the head of the queue. False = at end of queue.</param>
            public void Enqueue(DialogManagerServerLayout command, bool insertAtHead = false)
            {
                string queueContents = "";

                lock (listLock)
                {
                    if (insertAtHead)
                        commands.Insert(0, command);
                    else
                        commands.Add(command);

                    // The snapshot is built inside the lock, so the trace shows a consistent view
                    // of the queue.
                    commands.ForEach(queued => queueContents +=
                        queued.UpdateDisk.Id + ":" + queued.UpdateDisk.CommandType + "\n");
                }

                Tracer.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");
                Tracer.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue queue is: {0}", queueContents);

                itemAdded.Set();
            }

            /// <summary>
            /// Removes a command with the given JobID from the queue. Call on a stopped queue.
            /// </summary>
            /// <param name="jobId">the number of the JobID</param>
            /// <returns>the command, or null if no command of that type exists in the queue.</returns>
            public DialogManagerServerLayout RemoveJob(int jobId)
            {
                lock (listLock)
                {
                    DialogManagerServerLayout command = commands.FirstOrDefault(queued => queued.JobId == jobId);
                    // When no job matches, command is null and Remove returns false, so the result
                    // is null.
                    return commands.Remove(command) ? command : null;
                }
            }

            /// <summary>
            /// Removes all commands of a given type from the queue. Call on a stopped queue.
            /// </summary>
            /// <param name="commandType">the type of command to remove</param>
            /// <returns>the list of commands removed (or an empty list if none removed)</returns>
            public List<DialogManagerServerLayout> RemoveAllOfType(Type commandType)
            {
                lock (listLock)
                {
                    // This compares the runtime type exactly; subclasses of commandType are not
                    // removed.
                    List<DialogManagerServerLayout> removed = commands.Where(queued => queued.GetType() == commandType).ToList();

                    if (removed.Any())
                    {
                        commands.RemoveAll(queued => queued.GetType() == commandType);
                    }

                    return removed;
                }
            }

            public DialogManagerServerLayout Dequeue(Action<DialogManagerServerLayout> dequeued)
            {
                DialogManagerServerLayout command;

                do
                {
                    command = TryDequeue(dequeued);

                    // If an item arrives between TryDequeue and WaitOne, the event is already set,
                    // so WaitOne returns at once.
                    if (command == null)
                        itemAdded.WaitOne();
                } while (command == null);

                return command;
            }

            private DialogManagerServerLayout TryDequeue(Action<DialogManagerServerLayout> dequeued)
            {
                lock (listLock)
                {
                    if (commands.Any())
                    {
                        DialogManagerServerLayout command = commands[0];
                        commands.RemoveAt(0);
                        dequeued(command);

                        return command;
                    }

                    return null;
                }
            }
        }
    }
}
