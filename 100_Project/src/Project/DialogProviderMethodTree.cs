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

namespace Project
{
    /// <summary>
    /// Project command queue and associated controls
    /// </summary>
    internal class DialogProviderMethodTree
    {
        #region Construction & destruction

        /// <summary>
        /// Constructor
        /// </summary>
        public DialogProviderMethodTree()
        {
            // Publishes the queue contents to displays under this name; OnCommandListChanged feeds
            // it every time the queue changes.
            m_assignableQueue =
                new ProjectStatusAssignerFunction<ServerCommandInfoListValueEventArgs>(
                    "ShowfileCommandQueueContents",
                    AssignerRegularity.CompletionRaisesEvents,
                    0, 0,
                    new ServerCommandInfoListValueEventArgs());

            m_commandList = new CommandQueue(OnCommandDequeued);

            // Subscribe before the runner thread starts so that no queue change happens before the
            // handler is attached.
            m_commandList.ContentsChanged += OnCommandListChanged;

            // A background thread does not keep the process alive, so shutdown need not wait for
            // it while it is blocked in WaitForCommand.
            m_cmdRunner = new Thread(CommandRunner) { Name = "Project Server Q-Handler", IsBackground = true };
            m_cmdRunner.Start();

            ThreadManager.Add(m_cmdRunner);
        }

        #endregion

        #region Data

        private static readonly SeverityTraceSource s_log = new SeverityTraceSource("CommandQueue", SourceLevels.Error);

        /// <summary>
        /// Guards enqueue and the removal of queued commands in CloneOutline, so a cancel cannot
        /// run in the middle of an enqueue.
        /// </summary>
        private readonly object m_queueLock = new object();
        /// <summary>
        /// Guards m_runningCommand. CloneOutline takes this lock only after releasing m_queueLock
        /// and never holds both at once.
        /// </summary>
        private readonly object m_runnerThreadLock = new object();

        private readonly Thread m_cmdRunner;

        /// <summary>
        /// Null whenever the runner is between commands.
        /// </summary>
        private ServerCommand m_runningCommand;

        /// <summary>
        /// Raised whenever command or queue data is updated
        /// </summary>
        public EventHandler<ServerCommandDataEventArgs> logCollection;
        private readonly AssignerFunction m_assignableQueue;
        private readonly CommandQueue m_commandList;

        #endregion

        #region Public methods

        /// <summary>
        /// Adds a project server command onto the command queue
        /// </summary>
        /// <param name="command">the command to add to the queue</param>
        /// <param name="high">the command is added at the from of the queue?</param>
        /// <returns>the job ID of the queued command</returns>
        public int JoinView(ServerCommand command, bool high = false)
        {
            try
            {
                lock (m_queueLock)
                {
                    ServerCommandData idata = command.CommandData;
                    // The command's own data object is passed to the event, so listeners see its
                    // state as it was when it was queued.
                    m_commandList.Enqueue(command, high);
                    SendCommandDataEvent(idata);

                    s_log.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "QueueCommand: queued command {0}",
                        command);
                }
            }
            catch (Exception ex)
            {
                s_log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "QueueCommand: exception {0}",
                    ex);

                // Every failure reaches the caller as a ProjectCommandException that carries the
                // original as the inner exception.
                throw new ProjectCommandException("Cannot queue command.", ex);
            }

            return command.JobId;
        }

        /// <summary>
        /// Cancel the command with the given ID
        /// </summary>
        /// <param name="id">the ID of the command to cancel</param>
        /// <returns>An indication of the cancel results</returns>
        internal CancelRequestState CloneOutline(int id)
        {
            lock (m_queueLock)
            {
                // The queue is checked first. A command removed here never starts, so the cancel
                // is complete at once.
                ServerCommand queuedCmd = m_commandList.DequeueById(id);
                if (queuedCmd != null)
                {
                    queuedCmd.CommandData.State = CommandState.RemovedFromQueue;
                    SendCommandDataEvent(queuedCmd.CommandData);

                    return CancelRequestState.Finished;
                }
            }

            // A command not found in the queue may already have been taken by the runner. This
            // lock keeps m_runningCommand from changing while its ID is compared.
            lock (m_runnerThreadLock)
            {
                if (m_runningCommand != null && m_runningCommand.JobId == id)
                {
                    // The running command decides the result itself, because it may be past the
                    // point where it can stop.
                    return m_runningCommand.RequestCancel();
                }

                s_log.TraceEvent(TraceEventType.Error,
                    0,
                    "TryCancelCommand: Error, could not find a command with ID {0}",
                    id);

                // Neither queued nor running, for example an ID that has already finished or was
                // never issued.
                return CancelRequestState.Rejected;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Send an event with updated command or queue data
        /// </summary>
        /// <param name="commandData">The updated command data</param>
        private void SendCommandDataEvent(ServerCommandData commandData)
        {
            // Each event carries a new data object built from the command data, not the command's
            // own instance.
            logCollection?.Invoke(
                this,
                new ServerCommandDataEventArgs(new ServerCommandData(commandData)));
        }

        /// <summary>
        /// Command runner execution loop
        /// </summary>
        private void CommandRunner()
        {
            _ = ThreadManager.Add();

            s_log.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");

            // Shutdown is checked only between commands. While the queue is empty the thread stays
            // blocked in WaitForCommand.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    ServerCommand cmd = m_commandList.WaitForCommand();

                    lock (m_runnerThreadLock)
                    {
                        // Set under the lock so that CloneOutline sees either no running command
                        // or the complete new one.
                        m_runningCommand = cmd;
                        // Status changes of the running command are forwarded through
                        // logCollection.
                        m_runningCommand.CommandStatusHandler += OnRunningCommandStatusHandler;
                    }

                    _ = cmd.Execute();

                    s_log.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "CommandRunner finished command {0}",
                        cmd);
                }
                catch (Exception ex)
                {
                    s_log.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "CommandRunner Exception: {0}",
                        ex);

                    // Rethrowing ends the runner loop, so no further commands run.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Cleared even after an exception, so a later cancel cannot match a command
                    // that has already ended.
                    lock (m_runnerThreadLock)
                    {
                        if (m_runningCommand != null)
                        {
                            m_runningCommand.CommandStatusHandler -= OnRunningCommandStatusHandler;
                        }
                        m_runningCommand = null;
                    }
                }
            }
        }

        /// <summary>
        /// Records a command taken from the queue as running, while the queue is still locked
        /// </summary>
        /// <param name="cmd">the command taken from the queue</param>
        private void OnCommandDequeued(ServerCommand cmd)
        {
            lock (m_runnerThreadLock)
            {
                m_runningCommand = cmd;
            }
        }

        /// <summary>
        /// Handles a project command status change event
        /// </summary>
        /// <param name="sender">the object that raised the event</param>
        /// <param name="e">event data</param>
        private void OnRunningCommandStatusHandler(object sender, ServerCommandDataEventArgs e)
        {
            SendCommandDataEvent(new ServerCommandData(e.Data));
        }

        /// <summary>
        /// Handles a project command queue contents change event
        /// </summary>
        /// <param name="sender">the object that raised the event</param>
        /// <param name="e">the command information in the queue</param>
        private void OnCommandListChanged(
            object sender,
            ServerCommandInfoListValueEventArgs e)
        {
            m_assignableQueue.SendToDisplays(e);
        }

        #endregion

        /// <summary>
        /// A thread-safe list of commands. The head is the next to run, and each change raises
        /// ContentsChanged with a snapshot.
        /// </summary>
        private class CommandQueue
        {
            #region Construction & destruction

            public CommandQueue()
            {
            }

            public CommandQueue(Action<ServerCommand> dequeued)
            {
                m_dequeued = dequeued;
            }

            #endregion

            #region Data

            // *** locking the queue and accessing the literal list is how threads synchronize ***

            /// <summary>
            /// Lock this whenever accessing the queue...
            /// </summary>
            private readonly object m_commandListLock = new object();

            /// <summary>
            /// Signalled whenever an item is added to the queue
            /// </summary>
            private readonly AutoResetEvent m_commandAdded = new AutoResetEvent(false);

            /// <summary>
            /// The queue contents
            /// </summary>
            private readonly List<ServerCommand> m_queue = new List<ServerCommand>();

            /// <summary>
            /// Called with each command taken by Dequeue, while the list lock is held
            /// </summary>
            private readonly Action<ServerCommand> m_dequeued;

            #endregion

            #region Public methods

            /// <summary>
            /// Raised whenever the queue contents change
            /// </summary>
            public event EventHandler<ServerCommandInfoListValueEventArgs> ContentsChanged;

            /// <summary>
            /// Adds a command onto the queue
            /// </summary>
            /// <param name="command">the command to enqueue</param>
            /// <param name="high">if true adds the command to the head of the queue,
            /// otherwise adds it to the tail</param>
            public void Enqueue(
                ServerCommand command,
                bool high = false)
            {
                lock (m_commandListLock)
                {
                    s_log.TraceEvent(
                         TraceEventType.Information,
                         0,
                         "Queue.Enqueue called: ");

                    // High-priority commands go to the head, so several of them run newest first.
                    if (high)
                    {
                        m_queue.Insert(0, command);
                    }
                    else
                    {
                        m_queue.Add(command);
                    }

                    // Raised while the list lock is held, so listeners receive snapshots in the
                    // same order as the changes.
                    OnContentsChanged();
                }

                // Signal the command runner...
                m_commandAdded.Set();
            }

            /// <summary>
            /// builds the qeueu contents and send the status changed event
            /// </summary>
            private void OnContentsChanged()
            {
                try
                {
                    // The snapshot is taken under the caller's lock, so it matches the list
                    // exactly.
                    List<ServerCommandData> cmdInfo = m_queue.Select(qcmd => qcmd.CommandData).ToList();

                    string qStr = "";
                    cmdInfo.ForEach(delegate(ServerCommandData cmd)
                                    {
                                        // Each entry is "id:type" on its own line, for example
                                        // "7:Save".
                                        qStr += cmd.Id.ToString() + ":" + cmd.CmdType + "\n";
                                    });

                    s_log.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "OnContentsChanged: queue is now: {0}",
                        qStr);

                    // copy the queue to the command info objects - we don't want to send the actual queue
                    // or the actual running command.  Converting the queue contents to command info objects...
                    List<CommandInfo> cmdInfoList = cmdInfo.Select(cmd => new CommandInfo(cmd.Id, cmd.CmdType)).ToList();

                    // set the public event with a copy of the command queue
                    ContentsChanged?.Invoke(this, new ServerCommandInfoListValueEventArgs(cmdInfoList));
                }
                catch (Exception ex)
                {
                    // Errors are only logged, so a failing listener never undoes or blocks a queue
                    // change that already happened.
                    s_log.TraceEvent(
                         TraceEventType.Error,
                         0,
                         "OnContentsChanged: threw: {0}",
                         ex);
                }
            }


            /// <summary>
            /// Dequeues a command with the given ID, if it exists
            /// </summary>
            /// <param name="id">the ID of the command to attempt to dequeue</param>
            /// <returns>the command with the given ID, or null</returns>
            public ServerCommand DequeueById(int id)
            {
                lock (m_commandListLock)
                {
                    ServerCommand cmd = m_queue.FirstOrDefault(qcmd => qcmd.JobId == id);
                    // Remove(null) returns false, so an unknown ID yields null.
                    ServerCommand cmd2 = m_queue.Remove(cmd) ? cmd : null;
                    // Listeners are notified even when nothing was removed.
                    OnContentsChanged();
                    return cmd2;
                }
            }

            /// <summary>
            /// Dequeues all commands of a given type
            /// </summary>
            /// <param name="type">the type of command to dequeue</param>
            /// <returns>all commands of the given type that were found</returns>
            public List<ServerCommand> DequeueAllOfType(Type type)
            {
                lock (m_commandListLock)
                {
                    List<ServerCommand> cmds = m_queue.Where(qcmd => qcmd.GetType() == type).ToList();

                    // Avoids a second pass when no command of that type is queued.
                    if (cmds.Count > 0)
                    {
                        _ = m_queue.RemoveAll(qcmd => qcmd.GetType() == type);
                    }

                    OnContentsChanged();
                    return cmds;
                }
            }

            /// <summary>
            /// Command dequeue loop - waits until there is a command available and then returns it
            /// </summary>
            /// <returns>a project command</returns>
            public ServerCommand WaitForCommand()
            {
                ServerCommand cmd;

                // The event is auto-reset, so one Set can cover several enqueues. Dequeue is
                // therefore retried before each wait, and no queued command is missed.
                do
                {
                    cmd = Dequeue();
                    if (cmd == null)
                    {
                        // Q empty - wait a bit...
                        _ = m_commandAdded.WaitOne();
                    }
                }
                while (cmd == null);

                return cmd;
            }

            #endregion

            #region Private methods

            /// <summary>
            /// Dequeue a command
            /// </summary>
            /// <returns>a project command, if one is available, or else null</returns>
            private ServerCommand Dequeue()
            {
                lock (m_commandListLock)
                {
                    s_log.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Queue.Dequeue called: ");

                    // Commands are taken from the head. This is the FIFO order, except for
                    // commands inserted with high priority.
                    if (m_queue.Count > 0)
                    {
                        ServerCommand cmd = m_queue[0];
                        m_queue.RemoveAt(0);
                        OnContentsChanged();
                        m_dequeued?.Invoke(cmd);
                        return cmd;
                    }

                    return null;
                }
            }
            #endregion
        }
    }
}
