/*
 * Turns command-queue and save-status events into progress callbacks, a re-raised execution event
 * and two status values pushed to per-console displays. OnCommandStatusChange passes each update
 * first to the per-command handlers and then to CommandExecutionStatechanged, and, for non-pending
 * states, refreshes the command details and the save indicator. OnSavedStatusChange and
 * UpdateBackgroundSaveStatus both feed UpdateSaveStatusDisplay, which merges the stored save
 * status with the in-progress flag. _commandHandlerLock guards the handler registry and both save
 * fields. OnBgndSaveProgressChanged takes no lock.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AT = PRIRORA.NetworkTypes.AssignerRegularity;

namespace PRIRORA.ProjectLib
{
    public class CommandFeedback
    {
        /// <summary>
        /// Set only by OnBgndSaveProgressChanged; the save display reads the separate field
        /// m_backgroundSaveInProgress, not this property.
        /// </summary>
        public bool BackgroundSaveInProgress { get; private set; }
        public UserInterfaceUpdater UI { get; }

        // Command queue status event handler
        public void RegisterCommandIdFeedbackHandler(int commandId, ProgressFeedbackData data)
        {
            // CommandFeedbackHandlers has no lock of its own, so this lock keeps registration from
            // interleaving with NotifyHandler in OnCommandStatusChange.
            lock (_commandHandlerLock)
            {
                m_queueCommandFeedbackHandlers.RegisterHandler(commandId, data);
            }
        }

        public void OnCommandStatusChange(object sender, ServerCommandDataEventArgs e)
        {
            try
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "OnCommandStatusChange: called with command {0}",
                    e.Data);
                lock (_commandHandlerLock)
                {
                    // Handlers see the update before event subscribers; a finished or removed
                    // command is dropped from the registry here, before the event is raised.
                    m_queueCommandFeedbackHandlers.NotifyHandler(e.Data.Id, e.Data);
                    var copyEvent = new ServerCommandDataEventArgs(e.Data);
                    OnCommandExecutionStateChanged(copyEvent);
                    UI.DisposeGroup(e.Data);
                    UpdateCommandStatus(e.Data);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the sender's event keeps working,
                // but any steps after the throwing one in the locked block are skipped for this
                // update.
                Tracer.TraceEvent(TraceEventType.Error, 0, "OnCommandStatusChange: exception: {0}", ex);
            }
        }

        private void UpdateCommandStatus(ServerCommandData data)
        {
            // Pending and removed commands leave the details and save indicator as they were;
            // handlers and subscribers have already been told above.
            if (data.State == CommandState.CommandPending || data.State == CommandState.RemovedFromQueue)
                return;
            var cmdType = data.CmdType;

            UpdateCommandDetails(data, cmdType);
            UpdateBackgroundSaveStatus(data, cmdType);
        }

        private void UpdateCommandDetails(ServerCommandData data, CommandType cmdType)
        {
            // The flag is true only while executing, so the same command moving from executing to
            // finished gives a value that differs from the last one shown and is resent.
            var newCommandStatus = new CommandDetailsValueEventArgs(cmdType, data.GetParticipantData(),
                data.State == CommandState.CommandExecuting);
            // Details are pushed only when Equals says they differ from the last displayed value,
            // which avoids resending identical text.
            if (!newCommandStatus.Equals(m_commandDetailsStatus.LastDisplayedValue))
            {
                OnCurrentCommandDetailsChanged(newCommandStatus);
                m_commandDetailsStatus.SendToDisplays(newCommandStatus);
            }
        }

        private void UpdateBackgroundSaveStatus(ServerCommandData data, CommandType cmdType)
        {
            // Each non-pending update overwrites the flag: Clear commands never set it, and a
            // later command that needs no indicator clears it.
            m_backgroundSaveInProgress = cmdType != CommandType.Clear && data.NeedsStatusBarIndicator;

            UpdateSaveStatusDisplay();
        }

        public void OnSavedStatusChange(object sender, SaveStatusEventArgs e)
        {
            try
            {
                lock (_commandHandlerLock)
                {
                    // Stored under the lock because OnCommandStatusChange also reads it through
                    // UpdateSaveStatusDisplay.
                    m_saveStatus = e.CurrentSaveStatus;

                    UpdateSaveStatusDisplay();
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "OnSavedStatusChange: exception: {0}", ex);
            }
        }

        /// <summary>
        /// Runs outside _commandHandlerLock; for example, 50 gives true, while 0 and 100 both give
        /// false.
        /// </summary>
        public void OnBgndSaveProgressChanged(object sender, ProgressEventArgs e)
        {
            // converted to bool becasue if in Completed state the value is set to 100.

            if ((e.PercentProgress > 0) && (e.PercentProgress < 100))
            {
                BackgroundSaveInProgress = true;
            }
            else
            {
                BackgroundSaveInProgress = false;
            }

            Tracer.TraceEvent(TraceEventType.Information, 0,
                $"Background save in progress {BackgroundSaveInProgress} Percent {e.PercentProgress}");
        }

        private void UpdateSaveStatusDisplay()
        {
            // In-progress overrides the stored status: while the flag is set, SaveOrLoadInProgress
            // is shown, and once it clears, m_saveStatus is shown again.
            var displayValue = new ProjectSaveStatusEventArgs(m_backgroundSaveInProgress
                ? SaveStatus.SaveOrLoadInProgress
                : m_saveStatus);
            {
                if (!m_projectSaveStatusEventArgs.LastDisplayedValue.Equals(displayValue))
                    m_projectSaveStatusEventArgs.SendToDisplays(displayValue);
            }
        }

        private void OnCommandExecutionStateChanged(ServerCommandDataEventArgs e)
        {
            // Raised while the caller holds _commandHandlerLock, so subscribers run under that
            // lock.
            CommandExecutionStatechanged?.Invoke(this, e);
        }

        private void OnCurrentCommandDetailsChanged(CommandDetailsValueEventArgs e)
        {
            CurrentCommandDetailsChanged?.Invoke(this, e);
        }

        // Command queue logging
        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource(nameof(CommandFeedback), SourceLevels.Error);
        // Lock for command handlers
        private readonly object _commandHandlerLock = new object();

        private bool m_backgroundSaveInProgress;

        // Command queue data
        private readonly CommandFeedbackHandlers m_queueCommandFeedbackHandlers =
            new CommandFeedbackHandlers(Tracer);
        private SaveStatus m_saveStatus;

        private readonly ProjectStatusAssignerFunction<ProjectSaveStatusEventArgs> m_projectSaveStatusEventArgs;
        private readonly ProjectStatusAssignerFunction<CommandDetailsValueEventArgs> m_commandDetailsStatus;

        /// <summary>
        /// Both status functions are per-console string displays, each starting from a
        /// default-constructed value.
        /// </summary>
        public CommandFeedback()
        {
            UI = new UserInterfaceUpdater();
            m_projectSaveStatusEventArgs = new ProjectStatusAssignerFunction<ProjectSaveStatusEventArgs>(
                "ShowfileCommandStatus", AT.PerConsole, 0, 0,
                new ProjectSaveStatusEventArgs(), DisplayAs.DisplayAsString);
            m_commandDetailsStatus = new ProjectStatusAssignerFunction<CommandDetailsValueEventArgs>(
                "ShowfileCommandDetails", AT.PerConsole, 0, 0,
                new CommandDetailsValueEventArgs(), DisplayAs.DisplayAsString);
        }

        public EventHandler<ServerCommandDataEventArgs> CommandExecutionStatechanged;
        public EventHandler<CommandDetailsValueEventArgs> CurrentCommandDetailsChanged;
    }
}
