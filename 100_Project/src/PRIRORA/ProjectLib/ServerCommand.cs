using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// One job of the project server on a set of client proxies, run by the command queue: the main
    /// work element first, then the error recovery work element if the main work ended in error.
    /// Status changes are raised through CommandStatusHandler as copies of the command data.
    /// </summary>
    public abstract class ServerCommand
    {
        private static int nextJobId;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ServerCommand", SourceLevels.Error);

        private readonly ServerCommandData commandData = new ServerCommandData();
        private readonly object runningElementLock = new object();
        private WorkElement runningElement;

        public event EventHandler<ServerCommandDataEventArgs> CommandStatusHandler;

        protected ServerCommand(string commandDescription, List<ProxyClient> proxies, ThreadPriority? threadPriority = null)
        {
            JobId = Interlocked.Increment(ref nextJobId);
            Description = commandDescription;
            Priority = threadPriority;
            TargetProxies = proxies;

            commandData.Id = JobId;
            commandData.CommandDescription = commandDescription;
            commandData.LastMessage = "Please wait";
            commandData.State = CommandState.CommandPending;
            commandData.CmdType = this.GetCommandType();
            commandData.TargetClientDetails = proxies.Select(proxy => proxy.Details).ToList();
        }

        public int JobId { get; private set; }
        public string Description { get; private set; }
        public ThreadPriority? Priority { get; private set; }

        /// <summary>
        /// The command's own data; the queue and the feedback read it and pass on copies.
        /// </summary>
        public ServerCommandData CommandData
        {
            get { return commandData; }
        }

        public string CommandFilePath
        {
            get { return commandData.FilePath; }
            protected set { commandData.FilePath = value; }
        }

        public bool NeedsModalDialog
        {
            get { return commandData.NeedsModalDialog; }
            protected set { commandData.NeedsModalDialog = value; }
        }

        public bool NeedsStatusBarIndicator
        {
            get { return commandData.NeedsStatusBarIndicator; }
            protected set { commandData.NeedsStatusBarIndicator = value; }
        }

        protected List<ProxyClient> TargetProxies { get; private set; }
        protected WorkElement MainWorkElement { get; set; }
        protected WorkElement ErrorRecoveryWorkElement { get; set; }

        protected abstract void CreateMainWorkElement();

        /// <summary>
        /// A command without error recovery leaves ErrorRecoveryWorkElement null.
        /// </summary>
        protected virtual void CreateErrorRecoveryWorkElement()
        {
        }

        public void Execute()
        {
            try
            {
                commandData.State = CommandState.CommandExecuting;
                commandData.ExecPhase = WorkPhase.MainWorkPhase;
                NotifyStatus();

                CreateMainWorkElement();
                CreateErrorRecoveryWorkElement();

                if (!TargetProxies.Any())
                {
                    SetError("No clients were available to run the command.");
                }
                else if (TargetProxies.Any(proxy => !proxy.Details.AssignedToData()))
                {
                    SetError("One or more clients could not be used in command.");
                }
                else if (TargetProxies.Any(proxy => !proxy.CommsReady))
                {
                    SetError("One or more clients' connections were lost before the command started.");
                }
                else
                {
                    RunElement(MainWorkElement);
                }

                if (commandData.ExecStatus == WorkStatus.Error && ErrorRecoveryWorkElement != null)
                {
                    // The recovery reports its own status; the main work's error message stays.
                    commandData.ExecPhase = WorkPhase.ErrorRecoveryPhase;
                    commandData.ExecStatus = WorkStatus.Unknown;
                    RunElement(ErrorRecoveryWorkElement);
                }
            }
            finally
            {
                Singleton<Project>.Instance.GcModeControl.RestoreGcMode();
                commandData.State = CommandState.CommandFinished;
                NotifyStatus();
            }
        }

        /// <summary>
        /// Only the main work of a running command can be cancelled; its work elements decide
        /// whether they allow it.
        /// </summary>
        public CancelRequestState RequestCancel()
        {
            lock (runningElementLock)
            {
                if (runningElement == null || runningElement != MainWorkElement)
                {
                    return CancelRequestState.Rejected;
                }
                return runningElement.RequestCancel();
            }
        }

        private void SetError(string errorMessage)
        {
            commandData.ExecStatus = WorkStatus.Error;
            commandData.ErrorMessage = errorMessage;
        }

        private void RunElement(WorkElement element)
        {
            element.WorkElementStatusChange += OnWorkElementStatusChange;
            lock (runningElementLock)
            {
                runningElement = element;
            }
            try
            {
                element.Run();
            }
            catch (WorkElementInvalidOperationException ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunElement: exception in {0}: {1}", ex.SourceElementInfo, ex.InnerException);
                if (commandData.ExecStatus != WorkStatus.Error)
                {
                    SetError(element.UserErrorMessage ?? WorkElement.DefaultErrorString);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RunElement: exception: {0}", ex);
                SetError(element.UserErrorMessage ?? WorkElement.DefaultErrorString);
            }
            finally
            {
                lock (runningElementLock)
                {
                    runningElement = null;
                }
                element.WorkElementStatusChange -= OnWorkElementStatusChange;
            }
        }

        private void OnWorkElementStatusChange(object sender, WorkElementStatusChangeEventArgs e)
        {
            try
            {
                var senderElement = sender as WorkElement;
                var errorArgs = e as WorkElementErrorEventArgs;
                if (errorArgs != null)
                {
                    SetError(errorArgs.UserErrorMessage);
                }
                else
                {
                    switch (e.EventType)
                    {
                        case StatusChangeEventType.Started:
                            if (e.SourceElement == senderElement)
                            {
                                commandData.ExecStatus = WorkStatus.Started;
                            }
                            break;
                        case StatusChangeEventType.Finished:
                            // A nested element's completion only adds its output; the command's
                            // status is Finished once the element it runs finishes.
                            if (e.SourceElement == senderElement)
                            {
                                commandData.ExecStatus = WorkStatus.Finished;
                            }
                            foreach (WorkElementData data in e.SourceElement.FeedbackData.Where(data => data != null && !commandData.Result.Contains(data)))
                            {
                                commandData.Result.Add(data);
                            }
                            break;
                        case StatusChangeEventType.Cancelled:
                            commandData.ExecStatus = WorkStatus.Cancelled;
                            break;
                    }
                }
                commandData.CompletionPercent = senderElement != null ? senderElement.CompletionPercent : 100;
                commandData.LastMessage = e.SourceElement.Info.UserDescription;
                NotifyStatus();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "OnWorkElementStatusChange: exception during processing: {0}", ex);
            }
        }

        private void NotifyStatus()
        {
            try
            {
                CommandStatusHandler?.Invoke(this, new ServerCommandDataEventArgs(new ServerCommandData(commandData)));
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "NotifyStatus: exception during command status callbacks: {0}", ex);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", GetType().Name, JobId, Description, commandData.State);
        }
    }
}
