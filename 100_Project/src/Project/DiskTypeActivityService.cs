/*
 * Runs server commands one at a time on a single background thread that takes them from a
 * lock-protected list. IncreaseWindow adds a command, optionally at the front, and raises
 * versionAvailable with a copy of its data. RunCommands blocks until a command is available,
 * records it as running, forwards its status changes through the same delegate while it runs, and
 * clears the running slot afterwards. BuildBitmap cancels a job by removing it from the list if it
 * is still queued, or by asking the running command to cancel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class DiskTypeActivityService
    {
        #region Private Fields

        private const string ThreadName = "Project Server Q-Handler";
        /// <summary>
        /// A List is used so commands can be inserted at the front or removed from the middle; the
        /// AutoResetEvent wakes a Dequeue blocked on an empty list.
        /// </summary>
        private class CommandQueue
        {
            private readonly object syncRoot = new object ();
            /// <summary>
            /// Starts unsignalled. Several Enqueue calls before a wait leave only one signal, so
            /// Dequeue drains the list before it waits again.
            /// </summary>
            private readonly AutoResetEvent commandAdded = new AutoResetEvent (false);
            private readonly List<ServerCommand> commands = new List<ServerCommand> ();

            #region Queue Functions

            public void Enqueue(ServerCommand command, bool atFront = false)
            {
                // Built inside the lock, so the traced listing matches the list at the moment of
                // insertion, one 'Id:CommandType' line per command.
                string commandsQueued = "";
                lock (syncRoot)
                {
                    if (atFront)
                    {
                        commands.Insert (0, command);
                    }
                    else
                    {
                        commands.Add (command);
                    }
                    commands.ForEach (i => commandsQueued += i.CommandData.Id.ToString() + ":" + i.CommandData.CommandType + "\n");
                }
                DiskTypeActivityService.trace.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");
                DiskTypeActivityService.trace.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue queue is: {0}", commandsQueued);
                // Set after the lock is released; wakes a Dequeue that found the list empty.
                commandAdded.Set ();
            }

            // returns null if not found
            public ServerCommand Remove(int jobId)
            {
                lock (syncRoot)
                {
                    ServerCommand request = commands.FirstOrDefault (i => i.JobId == jobId);
                    // With no match, FirstOrDefault gives null and List.Remove(null) returns
                    // false, so the method returns null.
                    return commands.Remove (request) ? request : null;
                }
            }

            /// <summary>
            /// Clear all commands of a specific type from the queue.
            /// </summary>
            public List<ServerCommand> RemoveAllOfType(Type commandType)
            {
                lock (syncRoot)
                {
                    // Matches the exact runtime type only, so subclasses are kept; returns the
                    // removed commands, or an empty list if there are none.
                    List<ServerCommand> cmds = commands.Where (i => i.GetType() == commandType).ToList();
                    if (cmds.Any ())
                    {
                        commands.RemoveAll (i => i.GetType() == commandType);
                    }
                    return cmds;
                }
            }

            public ServerCommand Dequeue(Action<ServerCommand> dequeued)
            {
                ServerCommand result;
                // Loops because a wake-up can find the list already emptied by Remove, in which
                // case it waits again.
                do
                {
                    result = TryDequeue (dequeued);
                    if (result == null)
                    {
                        // Blocks until a new entry is put in by Enqueue()
                        commandAdded.WaitOne();
                    }
                } while (result == null);

                return result;
            }

            private ServerCommand TryDequeue (Action<ServerCommand> dequeued)
            {
                lock (syncRoot)
                {
                    if (commands.Any ())
                    {
                        ServerCommand result = commands[0];
                        commands.RemoveAt(0);
                        // The callback runs while syncRoot is still held, so the caller records
                        // the command before any other thread can see it gone from the list.
                        dequeued(result);
                        return result;
                    }

                    return null;
                }
            }

            #endregion
        }

        // Thread that executes commands
        private readonly Thread commandThread;
        /// <summary>
        /// Called on queueing, on each status change of the running command and on removal by
        /// cancel, each time with a fresh ServerCommandData copy.
        /// </summary>
        public EventHandler<ServerCommandDataEventArgs> versionAvailable;
        /// <summary>
        /// runningLock guards runningCommand and queueLock keeps queueing and cancellation apart;
        /// neither is held while a command runs.
        /// </summary>
        private readonly object runningLock = new object ();
        private readonly object queueLock = new object ();

        private ServerCommand runningCommand = null;
        private readonly CommandQueue commandQueue = new CommandQueue();

        #region Debug SourceSwitch

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource ("CommandQueue", SourceLevels.Error);

        #endregion

        #endregion

        /// <summary>
        /// A background thread, so it does not keep the process alive; it starts at construction
        /// and is passed to ThreadManager.Add.
        /// </summary>
        public DiskTypeActivityService()
        {
            // Run thread
            commandThread = new Thread (RunCommands) { Name = ThreadName, IsBackground = true };
            commandThread.Start ();
            ThreadManager.Add(commandThread);
        }

        #region Public

        /// <summary>
        /// The enqueue and the status event both happen under queueLock, so a cancel cannot come
        /// between them. Any exception is traced and rethrown as ProjectCommandException. The
        /// returned JobId is what BuildBitmap takes.
        /// </summary>
        public int IncreaseWindow(ServerCommand command, bool atFront = false)
        {
            // Put Command in queue
            try
            {
                lock (queueLock)
                {
                    ServerCommandData commandData = command.CommandData;

                    commandQueue.Enqueue(command, atFront);

                    RaiseCommandStatusChanged(commandData);

                    trace.TraceEvent (TraceEventType.Information, 0, "QueueCommand: queued command {0}", command);
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent (TraceEventType.Error, 0, "QueueCommand: exception {0}", e);
                throw new ProjectCommandException("Cannot queue command.", e);
            }

            return command.JobId;
        }

        private void RaiseCommandStatusChanged(ServerCommandData data)
        {
            // Subscribers get a copy rather than the command's own data object.
            versionAvailable?.Invoke (this, new ServerCommandDataEventArgs (new ServerCommandData (data)));
        }

        #endregion

        #region Private functions

        /// <summary>
        /// This function is the main loop where a command is dequeued and executed.
        /// </summary>
        private void RunCommands()
        {
            ThreadManager.Add();

            trace.TraceEvent (TraceEventType.Information, 0, "CommandRunner start");
            // The shutdown flag is only rechecked after a command finishes or fails, since Dequeue
            // blocks until one arrives.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
					// BLOCKS until next command ready - must remain outside the lock
                    // The command is made running while the queue is still locked, so a cancel
                    // finds it either queued or running.
                    ServerCommand command = commandQueue.Dequeue(c => { lock (runningLock) { runningCommand = c; } });

                    lock (runningLock)
                    {
                        // Reassigns the command the Dequeue callback already stored and subscribes
                        // under the same lock, so the finally block unsubscribes the same
                        // instance.
                        runningCommand = command;
                        // Subscribe in case command supports status updates
                        runningCommand.CommandStatusHandler += OnCommandStatusChanged;
                    }

                    // Runs outside every lock, so queueing and cancel requests go on while the
                    // command works.
                    command.RunWork ();
                    trace.TraceEvent (TraceEventType.Information, 0, "CommandRunner finished command {0}", command);
                }
                catch (Exception e)
                {
                    trace.TraceEvent (TraceEventType.Error, 0, "CommandRunner Exception: {0}", e);
                    // Otherwise the exception is swallowed and the loop continues; when rethrown,
                    // the finally block still unsubscribes and clears before the thread ends.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    lock (runningLock)
                    {
                        // Still null when Dequeue itself threw before a command was recorded.
                        if (runningCommand != null)
                        {
                            runningCommand.CommandStatusHandler -= OnCommandStatusChanged;
                        }
                        runningCommand = null;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards command status changes to the subscribers
        /// </summary>
        private void OnCommandStatusChanged(object sender, ServerCommandDataEventArgs e)
        {
            // Copies once here, and RaiseCommandStatusChanged copies again before subscribers see
            // it.
            RaiseCommandStatusChanged(new ServerCommandData(e.Data));
        }

        #endregion

        #region Cancellation feature

        /// <summary>
        /// For job 7: still queued gives Finished, after its state is set to RemovedFromQueue and
        /// announced; running gives whatever RequestCancel returns; already finished or unknown
        /// gives Rejected with an error trace.
        /// </summary>
        internal CancelRequestState BuildBitmap(int jobId)
		{
            lock (queueLock)
            {
                ServerCommand removed = commandQueue.Remove(jobId);
                if (removed != null)
                {
                    removed.CommandData.State = CommandState.RemovedFromQueue;
                    RaiseCommandStatusChanged(removed.CommandData);
                    return CancelRequestState.Finished;
                }
            }

            // The two locks are taken one after the other and never nested. The runner makes a
            // command running before the queue lock is released, so the job is always in one place.
            lock (runningLock)
            {
                // Attempt cancel on currently running command
                if (runningCommand != null && runningCommand.JobId == jobId)
                {
                    return runningCommand.RequestCancel();
                }
                trace.TraceEvent (TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
            }

            return CancelRequestState.Rejected;
		}

        #endregion
    }
}
