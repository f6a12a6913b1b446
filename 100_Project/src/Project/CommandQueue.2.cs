using System;
using System.Threading;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.Project.Commands;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project 
{
    partial class CommandQueue 
    {
        private const string ThreadName = "Project Server Q-Handler";

        private static readonly SeverityTraceSource lastLog =
            new SeverityTraceSource("CommandQueue", SourceLevels.Error);

        private readonly object commandMux = new object();
        private readonly object cancelQueueMux = new object();

        private Queue internalQueue;
        private readonly Thread queRunner;
        public EventHandler<PRIRORA.ProjectLib.ServerCommandDataEventArgs> ServerCommandStatus;

        private ServerCommand runningCmd;

        private readonly AssignerFunction cmQueue;
        public CommandQueue()
        {
            internalQueue = new Queue();
            cmQueue = new ProjectStatusAssignerFunction<PRIRORA.NetworkTypes.Project.Commands.ServerCommandInfoListValueEventArgs>("ShowfileCommandQueueContents",
                AssignerRegularity.Always, 0, 0, new PRIRORA.NetworkTypes.Project.Commands.ServerCommandInfoListValueEventArgs() , DisplayAs.hiddenCommand /*not displayed*/);

            internalQueue.QueueCommandInfo +=
                new EventHandler<PRIRORA.NetworkTypes.Project.Commands.ServerCommandInfoListValueEventArgs>(this.InternalQueueContentsChanged);

            queRunner = new Thread(this.CommandRunner)
            {
                Name = ThreadName, 
                IsBackground = true,
            };
            queRunner.Start();
            ThreadManager.Add(queRunner);
        }
        public int QueueCommand(PRIRORA.ProjectLib.ServerCommand commandObj, bool enqueueFirst=false)
        {
            try
            {
                // Queueing takes the same lock as TryCancelCommand, so a cancel cannot run between
                // the enqueue and the status report for the same command.
                lock (cancelQueueMux)
                {
                    ServerCommandData cmdData = commandObj.CommandData;
                    
                    // With enqueueFirst set, the command goes ahead of everything already waiting
                    // and runs next.
                    internalQueue.Enqueue(commandObj, enqueueFirst);
                    
                    OnServerCommandStatus(cmdData);
                    lastLog.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", commandObj);
                }
            }
            catch(Exception ex)
            {
                lastLog.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", ex);
                // Any failure, including a null command, is logged and rethrown wrapped, so
                // callers only have to catch ProjectCommandException.
                throw new ProjectCommandException("Cannot queue command.", ex);
            }
            return commandObj.JobId;
        }

        private void OnServerCommandStatus(ServerCommandData cmdData )
        {
            // The handler is copied to a local first so a subscriber removing itself between the
            // null check and the call cannot cause a null invocation.
            EventHandler<PRIRORA.ProjectLib.ServerCommandDataEventArgs> handler = ServerCommandStatus;
            if( handler != null )
            {
                // Each subscriber gets a fresh copy of the data, so later changes to the command's
                // own data are not seen through the event.
                handler( this, new PRIRORA.ProjectLib.ServerCommandDataEventArgs(new PRIRORA.ProjectLib.ServerCommandData( cmdData )) );
            }
        }

        /// <summary>
        /// Worker loop: runs one command at a time, blocking in Dequeue until one is available, and
        /// stops only once shutdown is flagged.
        /// </summary>
        private void CommandRunner()
        {
            ThreadManager.Add((string)null);
            lastLog.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");

            while( !LifetimeManagement.ApplicationIsShuttingDown )
            {
                try
                {
                    // runningCmd is first set while the queue is still locked, so TryCancelCommand
                    // finds the command either queued or running.
                    ServerCommand sc = internalQueue.Dequeue(c => { lock (commandMux) { runningCmd = c; } });

                    // runningCmd is published under commandMux so TryCancelCommand sees either no
                    // command or one that is fully set up.
                    lock (commandMux)
                    {
                        runningCmd = sc;
                        // The status subscription is added here and removed when the command ends.
                        runningCmd.CommandStatusHandler += this.CommandStatusChange;
                    }

                    sc.Execute();

                    lastLog.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", sc);
                }
                catch (Exception ex)
                {
                    lastLog.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", ex);

                    // Unless the process is configured to die on unhandled exceptions, a failing
                    // command is only logged and the loop moves on to the next.
                    if( ProcessUtil.UnhandledExceptionsTerminateProcess )
                    {
                        throw;
                    }
                }
                finally
                {
                    lock (commandMux)
                    {
                        // Cleared in finally so a command that threw can no longer be the target
                        // of a cancel request.
                        if (runningCmd != null)
                        {
                            runningCmd.CommandStatusHandler -= this.CommandStatusChange;
                        }
                        runningCmd = null;
                    }
                }
            }
        }

        private void CommandStatusChange( Object sender, PRIRORA.ProjectLib.ServerCommandDataEventArgs e )
        {
            OnServerCommandStatus( new PRIRORA.ProjectLib.ServerCommandData( e.Data ) );
        }

        private void InternalQueueContentsChanged(object o, PRIRORA.NetworkTypes.Project.Commands.ServerCommandInfoListValueEventArgs ev)
        {
            cmQueue.SendToDisplays(ev);
        }

        internal PRIRORA.ProjectLib.CancelRequestState TryCancelCommand(int jobId)
        {
            // Canceling a command is two step process; first, the command is attempted to be pulled off of the
            // queue in the Queue. If the command is not in the Queue, its runningCmd reference is checked, and
            // if the command is running, it is asked to cancel.
            lock (cancelQueueMux)
            {
                // First, try to get the command from the queue itself. Returns NULL if not found.
                ServerCommand cmd = internalQueue.RemoveJob(jobId);
                // A command still waiting is removed without running, so the cancel is complete at
                // once.
                if (cmd != null)
                {
                    // We found the job and removed it before it had a chance to execute. The queue no longer has
                    // ownership of it, so we mark it as removed from the queue.
                    cmd.CommandData.State = CommandState.RemovedFromQueue;
                    OnServerCommandStatus(cmd.CommandData);
                    return CancelRequestState.Finished;
                }
            }

            // Next, try to get the command from the running position.
            lock (commandMux)
            {
                // The running command decides for itself whether and how it stops; its answer is
                // passed back unchanged.
                if (runningCmd != null && runningCmd.JobId == jobId)
                {
                    return runningCmd.RequestCancel();
                }

                lastLog.TraceEvent(TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
                // Not queued and not running, because the ID is unknown, already finished or
                // already cancelled.
                return CancelRequestState.Rejected;
            }
        }
    }
}
