#region Using Directives

using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#endregion

namespace Project
{
    /// <summary>
    /// All commands to control the hardware execute sequentially through the Command Queue.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal class PathLoader
    {
        #region Private Vars & Constructor

        /// <summary>
        /// The runner thread is named so that it can be found in debuggers and traces.
        /// </summary>
        private const string ThreadName = "Project Server Q-Handler";

        private readonly Thread _runnerThread;

        /// <summary>
        /// Raised with a copy of the command data on every queue or execution state change, on
        /// whichever thread causes the change.
        /// </summary>
        public EventHandler<ToolbarInvoker> uriHandle;

        private ServerInvoker _currentCommand;
        private readonly object _currentLock = new object();
        private readonly object _queueLock = new object();
        private readonly CommandQueue _queue = new CommandQueue();

        private static readonly SeverityTraceSource QueueTrace =
            new SeverityTraceSource("CommandQueue", SourceLevels.Error, true, false);

        public PathLoader()
        {
            // As a background thread, the runner does not keep the process alive once the
            // foreground threads end.
            // The current command is set while the queue still holds its lock on removal, so a
            // cancel always finds the command either queued or current.
            _queue.Dequeued = c =>
            {
                lock (_currentLock)
                {
                    _currentCommand = c;
                    _currentCommand.uriHandle += OnCommandExecutionStateChanged;
                }
            };
            _runnerThread = new Thread(CommandRunner)
            {
                Name = ThreadName,
                IsBackground = true
            };
            _runnerThread.Start();
            CommandTableAspectToken.ExitXmlFile(_runnerThread);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Queues a command for execution.
        /// </summary>
        /// <param name="command">The command to be executed.</param>
        /// <param name="insertAtStart">Whether to insert the command at the beginning of the queue.</param>
        /// <returns>The job ID of the queued command.</returns>
        public int SearchComponent(ServerInvoker command, bool insertAtStart = false)
        {
            try
            {
                // Enqueue and the state notification happen under the queue lock, so a cancel
                // cannot remove the command between these two steps.
                lock (_queueLock)
                {
                    AssistantType data = command.SelectIcon;
                    _queue.Enqueue(command, insertAtStart);
                    // Subscribers see the queued state before the runner can report any execution
                    // state, because the notification is raised while the lock is still held.
                    OnCommandStateChanged(data);
                    QueueTrace.TraceEvent(TraceEventType.Information, 0,
                                          "QueueCommand: queued command {0}", command);
                }
            }
            catch (Exception ex)
            {
                QueueTrace.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", ex);
                // Any failure while queuing reaches the caller as a ControlSite, with the original
                // exception kept as the inner exception.
                throw new ControlSite("Cannot queue command.", ex);
            }
            return command.JobId;
        }

        /// <summary>
        /// Cancels the command with the supplied ID, whether queued or executing.
        /// </summary>
        /// <param name="jobId">ID of the command to cancel.</param>
        /// <returns>The state resulting from the cancel.</returns>
        internal DialogTree ReplaceToolbar(int jobId)
        {
            // A queued command is looked for first; finding it removes it, so it can never start
            // running afterwards.
            lock (_queueLock)
            {
                ServerInvoker command = _queue.Remove(jobId);
                if (command != null)
                {
                    // The cancelled command has its state set and broadcast here, because the
                    // runner will never see it.
                    command.SelectIcon.State = StubHelper.activeFont;
                    OnCommandStateChanged(command.SelectIcon);
                    return DialogTree.uriHandle;
                }
            }

            // A command not found in the queue may already be running, so the current command is
            // checked under its own lock.
            lock (_currentLock)
            {
                if (_currentCommand != null && _currentCommand.JobId == jobId)
                {
                    return _currentCommand.QuoteDeployment();
                }

                QueueTrace.TraceEvent(TraceEventType.Error, 0,
                                      "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
                // Reached when the ID is neither queued nor running, for example when the command
                // has already finished.
                return DialogTree.activeFont;
            }
        }

        #endregion

        #region Private Functions

        private void OnCommandStateChanged(AssistantType data)
        {
            // Copying the delegate first avoids a null call if the last subscriber is removed
            // between the check and the call.
            var handler = uriHandle;
            if (handler != null)
            {
                // Each subscriber gets a new copy of the data, so later changes to the command do
                // not alter events already raised.
                handler(this, new ToolbarInvoker(new AssistantType(data)));
            }
        }

        private void CommandRunner()
        {
            CommandTableAspectToken.ExitXmlFile();
            QueueTrace.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");

            // The loop never ends; it lasts as long as the process, because the thread is a
            // background thread.
            while (true)
            {
                try
                {
                    // The queue's Dequeued callback stores the command as current before it returns.
                    ServerInvoker command = _queue.BlockingDequeue();

                    command.ExtractTextFile();
                    QueueTrace.TraceEvent(TraceEventType.Information, 0,
                                          "CommandRunner finished command {0}", command);
                }
                catch (Exception ex)
                {
                    QueueTrace.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", ex);
                    // By default an exception from one command is logged and the loop moves on to
                    // the next command.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    // The current command is always cleared, even after a failure, so a later
                    // cancel with its ID finds nothing.
                    lock (_currentLock)
                    {
                        if (_currentCommand != null)
                            _currentCommand.uriHandle -= OnCommandExecutionStateChanged;
                        _currentCommand = null;
                    }
                }
            }
        }

        private void OnCommandExecutionStateChanged(object sender, ToolbarInvoker e)
        {
            OnCommandStateChanged(new AssistantType(e.Data));
        }

        #endregion

        #region Nested Class: CommandQueue

        private class CommandQueue
        {
            #region Private Vars & Constructor

            private readonly object _lock = new object();
            /// <summary>
            /// An auto-reset event wakes one waiter per Set; if several enqueues arrive before the
            /// runner waits, the runner empties them one at a time through TryDequeue.
            /// </summary>
            private readonly AutoResetEvent _event = new AutoResetEvent(false);
            private readonly List<ServerInvoker> _commands = new List<ServerInvoker>();

            /// <summary>
            /// Called with each dequeued command while the queue lock is still held.
            /// </summary>
            public Action<ServerInvoker> Dequeued;

            public CommandQueue()
            {
            }

            #endregion

            #region Enqueue

            /// <summary>
            /// Queues a command for execution and signals the waiting runner.
            /// </summary>
            /// <param name="command">The command to be executed.</param>
            /// <param name="insertAtStart">
            /// This value instructs the command queue to insert the command
            /// at the beginning of the queue (if TRUE), or append the command to the end (if FALSE).
            /// </param>
            public void Enqueue(ServerInvoker command, bool insertAtStart = false)
            {
                // The queue snapshot is built under the lock but traced outside it, so tracing
                // never blocks enqueuers or the runner.
                string queue = "";

                lock (_lock)
                {
                    // Commands inserted at the front run in last-in, first-out order among
                    // themselves; for example, front inserts of A and then B run B before A.
                    if (insertAtStart)
                        _commands.Insert(0, command);
                    else
                        _commands.Add(command);

                    _commands.ForEach(delegate(ServerInvoker c)
                    {
                        queue += c.SelectIcon.Id + ":" +
                                 c.SelectIcon.CommandType + "\n";
                    });
                }
                // Manually call this outside the lock.
                QueueTrace.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: " );
                QueueTrace.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue queue is: {0}", queue);

                // The signal is sent after the command is in the list, so the woken runner always
                // finds it.
                _event.Set();
            }
            #endregion

            #region BlockingDequeue
            /// <summary>
            /// Gets a command from the front of the queue. If no command exists, blocks
            /// until a command has been added.
            /// </summary>
            /// <returns>The command from the top of the queue, once it appears.</returns>
            public ServerInvoker BlockingDequeue()
            {
                ServerInvoker dequeued;
                // The queue is checked before waiting; a signal from an earlier enqueue may
                // already be pending, which makes one extra pass through the loop harmless.
                do
                {
                    dequeued = TryDequeue();
                    // nothing to dequeue, wait till signalled
                    if (dequeued == null)
                        _event.WaitOne();
                } // keep looping if we didn't actually dequeue anything
                while (dequeued == null);
                return dequeued;
            }
            #endregion
            #region Cancel Commands

            /// <summary>
            /// Remove a command with supplied ID from the queue.
            /// </summary>
            /// <param name="jobId">ID of command to remove</param>
            /// <returns>The command removed from the queue. Null if not in queue.</returns>
            public ServerInvoker Remove(int jobId)
            {
                lock (_lock)
                {
                    ServerInvoker command = _commands.FirstOrDefault(x => x.JobId == jobId);
                    // When the ID is missing, FirstOrDefault returns null and Remove(null) returns
                    // false, so null is returned.
                    return _commands.Remove(command) ? command : null;
                }
            }

            /// <summary>
            /// Remove all commands of the supplied type from the queue.
            /// </summary>
            /// <returns>The commands removed from the queue.</returns>
            public List<ServerInvoker> RemoveAllOfType(Type commandType)
            {
                List<ServerInvoker> cancelled;
                lock (_lock)
                {
                    // Matches on the exact runtime type, so subclasses of commandType are left in
                    // the queue.
                    cancelled = _commands.Where(x => x.GetType() == commandType).ToList();
                    if (cancelled.Any())
                        _commands.RemoveAll(x => x.GetType() == commandType);
                }
                return cancelled;
            }
            #endregion

            #region Private Functions

            /// <summary>
            /// Gets a command from the queue and returns it, or returns null if queue is empty.
            /// </summary>
            /// <returns>The command from the top of the queue, or null.</returns>
            private ServerInvoker TryDequeue()
            {
                lock (_lock)
                {
                    if (!_commands.Any())
                        return null;
                    var toReturn = _commands[0];
                    _commands.RemoveAt(0);
                    var dequeuedHandler = Dequeued;
                    if (dequeuedHandler != null)
                        dequeuedHandler(toReturn);
                    return toReturn;
                }
            }
            #endregion
        }

        #endregion
    }
}
