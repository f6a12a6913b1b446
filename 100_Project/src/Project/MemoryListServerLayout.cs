/*
 * Turns command, project-path and save-status notifications into display updates. DisableWindow
 * takes each command status change and runs four steps under syncObject. It forwards the raw
 * change, keeps a status-bar dialog open while any modal command is running, raises
 * ActiveCommandChange when the mapped command changes, and pushes the shared m_data snapshot to
 * both assigners. AttachNode and InsertSymbol update the path or save status in that same m_data
 * and push it only when the value really changed. All shared state is touched only inside the lock
 * in the three public handlers, and any exception is traced and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    public class MemoryListServerLayout
    {
        #region fields

        /// <summary>
        /// Id returned by CheckMenuItem for the open status-bar dialog; null means no dialog is
        /// open, so the next visible update creates one instead of navigating.
        /// </summary>
        private Guid? activeDialogId;
        /// <summary>
        /// Serializes the three public handlers, because they all read and write m_data,
        /// m_lastCommand, m_visibleStatusBar and activeDialogId.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Both assigners are built around the same m_data instance and receive that same instance
        /// on every push.
        /// </summary>
        private readonly PartitionResolverServerLayout m_serverStatusAssigner;
        private readonly PartitionResolverServerLayout m_projectPathAssigner;

        /// <summary>
        /// Starts at None, so the first status that maps to a real command raises
        /// ActiveCommandChange.
        /// </summary>
        private readonly ServerCommandStateEventArgs m_lastCommand = new ServerCommandStateEventArgs { Command = CurrentCommand.None };
        /// <summary>
        /// One mutable snapshot, starting with an empty path and NotSaved, that is changed in place
        /// and re-sent whenever any of its fields changes.
        /// </summary>
        private readonly ProjectStatusEventArgs m_data = new ProjectStatusEventArgs("", SaveStatus.NotSaved);
        /// <summary>
        /// Ids of modal-dialog commands that have reached PrepareStarted and not yet ResetStarted
        /// or NotServing; a repeated PrepareStarted for one id adds nothing.
        /// </summary>
        private readonly HashSet<int> m_visibleStatusBar = new HashSet<int>();

        public EventHandler<StreamHelperServerLayout> StatusChange;
        public EventHandler<NodeSerializerServerLayout> CommandStatusChange;
        public EventHandler<ServerCommandStateEventArgs> ActiveCommandChange;

        #endregion

        #region ctors

        public MemoryListServerLayout()
        {
            m_serverStatusAssigner = new PartitionResolverServerLayout("Project Server Status",
                AssignerRegularity.OnDemand, 0, 0, m_data);
            m_projectPathAssigner = new PartitionResolverServerLayout("Project Server Current Path",
                AssignerRegularity.OnDemand, 0, 0, m_data);
        }

        #endregion

        private readonly static SeverityTraceSource s_trace = new SeverityTraceSource("CommandFeedback", SourceLevels.Error, true, false);

        /// <summary>
        /// Order matters: listeners get the raw change first, then the dialog, then the active
        /// command. CleanAddin compares against the command last sent in m_data, so a command
        /// change alone also makes CleanAddin resend the status.
        /// </summary>
        public void DisableWindow(object sender, NodeSerializerServerLayout comStVal)
        {
            try
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "OnCommandStatusChange: called with command {0}", comStVal.Data);
                // Listener callbacks and dialog calls run while the lock is held, so a handler
                // that blocks also blocks path and save-status updates.
                lock (syncObject)
                {
                    ShowXmlFile(new NodeSerializerServerLayout(comStVal.Data));
                    ExitActivator(comStVal.Data);
                    SortReference(comStVal.Data);
                    CleanAddin(comStVal.Data);
                }
            }
            catch (Exception e)
            {
                // A throw in any step, including a listener, skips the remaining steps for this
                // status only; state changed before the throw stays.
                s_trace.TraceEvent(TraceEventType.Error, 0, "OnCommandStatusChange: exception: {0}", e);
            }
        }

        /// <summary>
        /// Example: ids 5 and 7 send PrepareStarted, giving {5,7}. When 5 sends ResetStarted, {7}
        /// remains, so the dialog stays and is navigated. When 7 sends NotServing, the set is empty
        /// and the dialog is closed. Any other state leaves the set as it is but still raises
        /// StatusChange and refreshes progress.
        /// </summary>
        private void ExitActivator(RegistryProviderServerLayout comStVal)
        {
            if (!comStVal.NeedsModalDialog)
            {
                return;
            }
            if (comStVal.State == AssistantInvokerServerLayout.PrepareStarted)
            {
                m_visibleStatusBar.Add(comStVal.Id);
            }
            else if (comStVal.State == AssistantInvokerServerLayout.ResetStarted || comStVal.State == AssistantInvokerServerLayout.NotServing)
            {
                m_visibleStatusBar.Remove(comStVal.Id);
            }

            bool visible = m_visibleStatusBar.Any();
            var args = new StreamHelperServerLayout(comStVal, visible, "");

            UpdateDisk(args);

            if (visible)
            {
                if (activeDialogId != null)
                {
                    // Percent is scaled to a fraction, so 40 becomes 0.4.
                    Singleton<AssemblyTokenServerLayout>.Instance.GenerateMenuItem.NavigateDialog(activeDialogId.Value, comStVal.CompletionPercent / 100f, comStVal.LastMessage);
                }
                else
                {
                    // The title calls CopyEmulator directly rather than NavigateDialog, so during
                    // PrepareStarted it still names the command type (for example "Showfile
                    // Download"). An unlisted type gives "Showfile Error" and a trace.
                    string title = "Showfile " + CopyEmulator(comStVal);
                    activeDialogId = Singleton<AssemblyTokenServerLayout>.Instance.GenerateMenuItem.CheckMenuItem(new DialogStackServerLayout(DialogType.StatusbarDialog, title, comStVal.LastMessage, comStVal.CleanAddin()));
                }
            }
            else if (activeDialogId != null)
            {
                Singleton<AssemblyTokenServerLayout>.Instance.GenerateMenuItem.CopyEmulator(activeDialogId.Value);
                activeDialogId = null;
            }
        }

        /// <summary>
        /// Prepare and Reset states are skipped so that they never change the active command.
        /// NotServing reaches NavigateDialog and becomes None.
        /// </summary>
        private void SortReference(RegistryProviderServerLayout comStVal)
        {
            if (comStVal.State == AssistantInvokerServerLayout.PrepareStarted || comStVal.State == AssistantInvokerServerLayout.ResetStarted)
            {
                return;
            }
            CurrentCommand curCom = NavigateDialog(comStVal);
            if (curCom != m_lastCommand.Command)
            {
                m_lastCommand.Command = curCom;
                EditDrive(new ServerCommandStateEventArgs(m_lastCommand));
            }
        }

        /// <summary>
        /// statusProgress is true only when a command is active and asks for the status-bar
        /// indicator. Example: Download with NeedsStatusBarIndicator false gives inProgress true
        /// and statusProgress false, and it still resends when m_data.Command was None.
        /// </summary>
        private void CleanAddin(RegistryProviderServerLayout comStVal)
        {
            if (comStVal.State == AssistantInvokerServerLayout.PrepareStarted || comStVal.State == AssistantInvokerServerLayout.ResetStarted)
            {
                return;
            }
            CurrentCommand curCom = NavigateDialog(comStVal);
            bool inProgress = curCom != CurrentCommand.None;
            bool statusProgress = inProgress && comStVal.NeedsStatusBarIndicator;
            // Also resends when the command differs from the one last sent in m_data.
            if (m_data.SaveOrLoadInProgress != statusProgress || curCom != m_data.Command)
            {
                m_data.SaveOrLoadInProgress = statusProgress;
                m_data.Command = curCom;
                CheckMenuItem(m_data);
            }
        }

        /// <summary>
        /// Pushes only when the path text differs by value, so repeating the same path sends
        /// nothing.
        /// </summary>
        public void AttachNode(object sender, TextValueEventArgs statusInfo)
        {
            try
            {
                lock (syncObject)
                {
                    if (m_data.CurrentPath != statusInfo.TxtValue)
                    {
                        m_data.CurrentPath = statusInfo.TxtValue;
                        CheckMenuItem(m_data);
                    }
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "OnProjectPathChange: exception: {0}", e);
            }
        }

        /// <summary>
        /// Only a different save status is stored and pushed; a repeat is ignored.
        /// </summary>
        public void InsertSymbol(object sender, DriveLoaderServerLayout projSavedStat)
        {
            try
            {
                lock (syncObject)
                {
                    if (m_data.CurrentSaveStatus != projSavedStat.CurrentSaveStatus)
                    {
                        m_data.CurrentSaveStatus = projSavedStat.CurrentSaveStatus;
                        CheckMenuItem(m_data);
                    }
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "OnSavedStatusChange: exception: {0}", e);
            }
        }

        /// <summary>
        /// Sends the same args to the status assigner first and then to the path assigner.
        /// </summary>
        private void CheckMenuItem(ProjectStatusEventArgs args)
        {
            m_serverStatusAssigner.SendToDisplays(args);
            m_projectPathAssigner.SendToDisplays(args);
        }

        /// <summary>
        /// Treats every state in which no command is doing work as None; only the remaining states
        /// are mapped by CommandType.
        /// </summary>
        private CurrentCommand NavigateDialog(RegistryProviderServerLayout comStVal)
        {
            if (comStVal.State == AssistantInvokerServerLayout.PrepareStarted || comStVal.State == AssistantInvokerServerLayout.NotServing || comStVal.State == AssistantInvokerServerLayout.ResetStarted)
            {
                return CurrentCommand.None;
            }
            return CopyEmulator(comStVal);
        }

        /// <summary>
        /// Compares CommandType by exact Type equality, so a derived command type matches none of
        /// these. A null or unlisted type is traced and yields Error.
        /// </summary>
        private CurrentCommand CopyEmulator(RegistryProviderServerLayout comStVal)
        {
            if (comStVal.CommandType == typeof(ReferenceEventArgsServerLayout))
                return CurrentCommand.VodStop;
            if (comStVal.CommandType == typeof(MemoryEditorServerLayout) ||
                comStVal.CommandType == typeof(PaneServiceServerLayout) ||
                comStVal.CommandType == typeof(IconEditorServerLayout))
                return CurrentCommand.Download;
            if (comStVal.CommandType == typeof(IconFactoryServerLayout) ||
                comStVal.CommandType == typeof(DockingPaneHelperServerLayout))
                return CurrentCommand.Upload;
            if (comStVal.CommandType == typeof(DirectoryResolverServerLayout))
                return CurrentCommand.SaveWork;
            s_trace.TraceEvent(TraceEventType.Error, 0, "GetCommandType: Unknown command type {0}", comStVal.CommandType);
            return CurrentCommand.Error;
        }

        private void UpdateDisk(StreamHelperServerLayout args)
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot leave it null.
            var handler = StatusChange;
            if (handler != null) handler(this, args);
        }

        private void ShowXmlFile(NodeSerializerServerLayout e)
        {
            var handler = CommandStatusChange;
            if (handler != null) handler(this, e);
        }

        private void EditDrive(ServerCommandStateEventArgs e)
        {
            EventHandler<ServerCommandStateEventArgs> handler = ActiveCommandChange;
            if (handler != null) handler(this, e);
        }
    }
}
