/*
 * Takes command state updates, records each one in a command registry under a single lock, and
 * passes it on to several listeners. It re-raises the update, keeps a modal status dialog open
 * while any command that needs one is still pending, and raises a files-command event when the
 * derived command kind changes. It also pushes project status (path, save status, in-progress flag
 * and command kind) to two display sources. All mutable state is shared across the public
 * handlers, so each handler takes ThisLock before touching it. The args objects are kept and
 * compared, so listeners are notified only on real changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Handles changes to command status to inform the user of progress.
    /// </summary>
    public class FunctionProviderRegistryTree
    {
        /// <summary>
        /// Static, so every instance logs through one source; the constructor hands it to the
        /// command registry as well.
        /// </summary>
        static readonly SeverityTraceSource Trace = new SeverityTraceSource("CommandFeedback", SourceLevels.Error, true, false);

        /// <summary>
        /// Serialises the public handlers, which may be called from different threads.
        /// </summary>
        private readonly object ThisLock = new object();
        /// <summary>
        /// Holds the open status dialog's id, or null when no dialog is shown; it decides between
        /// creating a dialog and updating its progress.
        /// </summary>
        private Guid? dialogId;
        private readonly SymbolResolverRegistryTree commands;
        private readonly ViewContextRegistryTree commandSource;
        private readonly ViewContextRegistryTree currentPath;
        /// <summary>
        /// Ids of modal-needing commands seen in state None and not yet seen as Failed or
        /// Cancelled; the dialog stays up while this set is non-empty.
        /// </summary>
        private readonly HashSet<int> modalDialogCommandIds = new HashSet<int>();

        /// <summary>
        /// Holds the last command kind reported to categoryEnabled; it starts at None, so the first
        /// kind other than None fires an event.
        /// </summary>
        private readonly ServerCommandStateEventArgs cscEa = new ServerCommandStateEventArgs { Command = CurrentCommand.None };

        /// <summary>
        /// One status object, changed in place and re-sent whenever any of its fields changes.
        /// </summary>
        private readonly ProjectStatusEventArgs projectStatusEa = new ProjectStatusEventArgs("", SaveStatus.Unsaved);

        /// <summary>
        /// Creates and sets up <see cref="FunctionProviderRegistryTree"/>.
        /// </summary>
        public FunctionProviderRegistryTree()
        {
            commands = new SymbolResolverRegistryTree(Trace);

            // Both display sources wrap the same status object, so each always carries the full
            // current status.
            commandSource = new ViewContextRegistryTree("Project Server Status", AssignerRegularity.UserOnly1s, 0, 0, projectStatusEa);
            currentPath = new ViewContextRegistryTree("Project Server Current Path", AssignerRegularity.UserOnly1s, 0, 0, projectStatusEa);
        }

        public void LoadWindow(int sender, PluginLoaderRegistryTree commandData)
        {
            lock (ThisLock)
            {
                // Passes the call to the command registry under the lock so it cannot interleave
                // with status updates.
                commands.DetachBookmark(sender, commandData);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: store the command, re-raise the update, then update the
        /// dialog, the files command and the task bar status. An exception in any step is logged
        /// and swallowed, so the steps after it are skipped for that update.
        /// </summary>
        public void QuoteSymbol(object idx, TextFileDictionaryRegistryTree cscs)
        {
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "OnCommandStatusChange: called with command {0}", cscs.Data);

                lock (ThisLock)
                {
                    commands.JoinAspect(cscs.Data.Id, cscs.Data);
                    OnCommandStatusChange(new TextFileDictionaryRegistryTree(cscs.Data));
                    UpdateModalDialog(cscs.Data);
                    UpdateRecentFilesMenu(cscs.Data);
                    UpdateAppTaskBarStatus(cscs.Data);
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "OnCommandStatusChange: exception: {0}", e);
            }
        }

        private void UpdateModalDialog(GroupStackRegistryTree cscd)
        {
            if (!cscd.NeedsModalDialog)
            {
                // no modal popup required for this command/operation.
                return;
            }

            // A command in state None is treated as starting; the set ignores a duplicate id.
            if (cscd.State == PageResolverRegistryTree.None)
            {
                modalDialogCommandIds.Add(cscd.Id);
            }
            else if ((cscd.State == PageResolverRegistryTree.Failed) || (cscd.State == PageResolverRegistryTree.Cancelled))
            {
                modalDialogCommandIds.Remove(cscd.Id);
            }

            // Example: commands 3 and 7 start, so the set is {3,7}. Command 3 fails, leaving {7},
            // and the dialog stays. Command 7 is cancelled, the set is empty, and the dialog
            // closes.
            bool displayModalDialog = (modalDialogCommandIds.Any());
            var cscdEa = new DockingPaneStreamRegistryTree(cscd, displayModalDialog, "");
            OnCommandChange(cscdEa);

            if (displayModalDialog)
            {
                // Integer percent becomes a fraction, so 45 is sent as 0.45.
                if (dialogId.HasValue)
                {
                    // dialogue already created, just need to update progress.
                    Singleton<TemplateTableRegistryTree>.Instance.ChangeLineAndTestStream.ProcessSolution(dialogId.Value,
                                                                                   cscd.CompletionPercent / 100.0f,
                                                                                   cscd.LastMessage);
                }
                else
                {
                    // dialogue needs creating
                    string title = "Showfile " + QuoteDisk(cscd).ToString();

                    // The dialog title comes from the command kind. Its targets are the distinct
                    // MAC addresses of the command's clients.
                    dialogId = Singleton<TemplateTableRegistryTree>.Instance.ChangeLineAndTestStream.DisposeTemplate(new AssistantTableRegistryTree(DialogType.Status,
                                                                                                            title,
                                                                                                            cscd.LastMessage,
                                                                                                            cscd.RebuildImage()));
                }
            }
            else
            {
                if (dialogId.HasValue)
                {
                    // Have to close the modal dialog
                    Singleton<TemplateTableRegistryTree>.Instance.ChangeLineAndTestStream.CopyBookmark(dialogId.Value);
                    // Cleared so the next modal command creates a new dialog instead of updating
                    // the closed one.
                    dialogId = null;
                }
            }
        }

        private void UpdateRecentFilesMenu(GroupStackRegistryTree cscd)
        {
            // Updates in state None or Cancelled are ignored here. A Failed update still resets
            // the kind to None through SelectCommand.
            if ((cscd.State != PageResolverRegistryTree.None) && (cscd.State != PageResolverRegistryTree.Cancelled))
            {
                CurrentCommand filesCommandType = SelectCommand(cscd);
                if (filesCommandType != cscEa.Command)
                {
                    cscEa.Command = filesCommandType;
                    OnFilesCommandChanged(new ServerCommandStateEventArgs(cscEa));
                }
            }
        }

        private void UpdateAppTaskBarStatus(GroupStackRegistryTree cscd)
        {
            if ((cscd.State != PageResolverRegistryTree.None) && (cscd.State != PageResolverRegistryTree.Cancelled))
            {
                CurrentCommand taskCommandType = SelectCommand(cscd);
                // The flag is true when the command resolves to a kind other than None and also
                // asks for a status bar indicator.
                bool saveOrLoadInProgress = (taskCommandType != CurrentCommand.None) && cscd.NeedsStatusBarIndicator;

                // Sends only when the flag or the kind actually changed, which avoids redundant
                // display updates.
                if ((saveOrLoadInProgress != projectStatusEa.SaveOrLoadInProgress)
                    || (taskCommandType != projectStatusEa.Command))
                {
                    projectStatusEa.SaveOrLoadInProgress = saveOrLoadInProgress;
                    projectStatusEa.Command = taskCommandType;

                    OnProjectStatusChange(projectStatusEa);
                }
            }
        }

        /// <summary>
        /// Handler for the path change event.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">path data</param>
        public void HideMethod(object sender, TextValueEventArgs e)
        {
            try
            {
                lock (ThisLock)
                {
                    // Compares before assigning so an unchanged path is not re-sent to the
                    // displays.
                    if (projectStatusEa.CurrentPath != e.TxtValue)
                    {
                        projectStatusEa.CurrentPath = e.TxtValue;
                        OnProjectStatusChange(projectStatusEa);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "OnProjectPathChange: exception: {0}", ex);
            }
        }

        /// <summary>
        /// Handler for the save status change event.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">status data</param>
        public void ExtractBuilder(object sender, DatabaseStackRegistryTree e)
        {
            try
            {
                lock (ThisLock)
                {
                    // Same change check as the path handler, so a repeated save status produces no
                    // update.
                    if (projectStatusEa.CurrentSaveStatus != e.CurrentSaveStatus)
                    {
                        projectStatusEa.CurrentSaveStatus = e.CurrentSaveStatus;
                        OnProjectStatusChange(projectStatusEa);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "OnSavedStatusChange: exception: {0}", ex);
            }
        }
        #region outgoing event helpers

        /// <summary>
        /// Both sources receive the same object, so the order of the two sends does not matter.
        /// </summary>
        private void OnProjectStatusChange(ProjectStatusEventArgs e)
        {
            commandSource.SendToDisplays(e);
            currentPath.SendToDisplays(e);
        }

        private CurrentCommand SelectCommand(GroupStackRegistryTree cscd)
        {
            // Failed, None and Cancelled all map to None. For example, a save that fails clears
            // the current kind instead of staying as Save.
            if ((cscd.State == PageResolverRegistryTree.Failed)
                || (cscd.State == PageResolverRegistryTree.None)
                || (cscd.State == PageResolverRegistryTree.Cancelled))
            {
                return CurrentCommand.None;
            }
            else
            {
                return QuoteDisk(cscd);
            }
        }

        private CurrentCommand QuoteDisk(GroupStackRegistryTree cscd)
        {
            // Matches on the exact Type, so a subclass of a listed type falls through to Unknown.
            if (cscd.CommandType == typeof (TeltanexStreamRegistryTree))
            {
                return CurrentCommand.ShowStream;
            }
            else if ((cscd.CommandType == typeof(PackageFactoryRegistryTree))
                || (cscd.CommandType == typeof(MenuItemFactoryRegistryTree))
                || (cscd.CommandType == typeof(ProjectDictionaryRegistryTree)))
            {
                return CurrentCommand.Load;
            }
            else if ((cscd.CommandType == typeof (VectorLayoutRegistryTree))
                     || (cscd.CommandType == typeof (PackageQueueRegistryTree)))
            {
                return CurrentCommand.Save;
            }
            else if (cscd.CommandType == typeof(ComponentFactoryRegistryTree))
            {
                return CurrentCommand.SwitchRowCommand;
            }
            else if (cscd.CommandType == typeof(EditorEditorRegistryTree))
            {
                return CurrentCommand.SaveTemplate;
            }

            // An unmapped type is logged and reported as Unknown, which callers treat as a kind
            // other than None.
            Trace.TraceEvent(TraceEventType.Error, 0, "GetCommandType: Unknown command type {0}", cscd.CommandType);
            return CurrentCommand.Unknown;
        }
        #endregion

        #region event bookkeeping

        /// <summary>
        /// Trigger handler for changes to server command.
        /// </summary>
        public EventHandler<DockingPaneStreamRegistryTree> queryCache;

        private void OnCommandChange(DockingPaneStreamRegistryTree e)
        {
            // Copies the delegate to a local before the null check so that an unsubscribe between
            // the check and the call cannot cause a null call.
            EventHandler<DockingPaneStreamRegistryTree> handler = queryCache;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// called when a server command state changes.
        /// </summary>
        public EventHandler<TextFileDictionaryRegistryTree> containerCollection;

        private void OnCommandStatusChange(TextFileDictionaryRegistryTree ea)
        {
            EventHandler<TextFileDictionaryRegistryTree> handler = containerCollection;
            if (handler != null)
                handler(this, ea);
        }

        /// <summary>
        /// Handler for command state change.
        /// </summary>
        public EventHandler<ServerCommandStateEventArgs> categoryEnabled;

        private void OnFilesCommandChanged(ServerCommandStateEventArgs ea)
        {
            EventHandler<ServerCommandStateEventArgs> handler = categoryEnabled;
            if (handler != null)
                handler(this, ea);
        }
        #endregion
    }
}
