/*
 * Holds the active project's metadata and notes behind a single lock and keeps them on disk as
 * PrjState.xml and Notes.xml in a data directory. CopyEmulator reloads that state from disk.
 * Work-order events pass through UpdateDisk and CheckForProjectPathChange and then either install
 * new metadata through SetNewProjectMetadata or clear it through NavigateDialog. Each of these
 * methods changes fields while holding syncRoot, then raises handlerDisposed and, when the project
 * path changed, outputLength after the lock is released. The read properties take the same lock
 * and return a default instead of null when no project is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace Project
{
    /// <summary>
    /// Holds the state of the active project and its notes,
    /// and keeps them saved on disk
    /// </summary>
    public class ToolbarDictionaryServerLayout
    {
        /// <summary>
        /// Static, so every instance traces to the same ProjectState source.
        /// </summary>
        private static SeverityTraceSource traceSource =
            new SeverityTraceSource("ProjectState", SourceLevels.Error, true, false);

        /// <summary>
        /// Guards projectMetadata, notes and saveStatus; every read and write of them in this class
        /// happens while holding it.
        /// </summary>
        private readonly object syncRoot;
        /// <summary>
        /// Stays null, together with notesFilePath, when the constructor cannot obtain the data
        /// directory; CopyEmulator tests for null before using it.
        /// </summary>
        private readonly FileInfo stateFile;
        /// <summary>
        /// Null means there is no active project; the properties below map that to an empty object,
        /// an empty path or false.
        /// </summary>
        private ProjectMetadata projectMetadata;

        private readonly string notesFilePath;
        /// <summary>
        /// Last save status reported through ShowXmlFile; OnUserCopyOperation compares it with
        /// SaveStatus.ExitActivator to decide whether to warn.
        /// </summary>
        private SaveStatus saveStatus;

        /// <summary>
        /// Source of the notes text for a project path and writer of Notes.xml; its syncObjectCache
        /// event feeds OnNotesChanged.
        /// </summary>
        private readonly AddinTableServerLayout notesManager;

        /// <summary>
        /// Raised with the current SortReference after the active project path changes, including
        /// when it is cleared to an empty string.
        /// </summary>
        public EventHandler<TextValueEventArgs> outputLength;

        /// <summary>
        /// Raised after every load, set or clear of the metadata, whether or not the path changed.
        /// </summary>
        public EventHandler handlerDisposed;

        private string notes = "";

        /// <summary>
        /// Returns the stored metadata object itself or a new empty one. The lock only covers
        /// fetching the reference, so later reads of its members are not guarded.
        /// </summary>
        public ProjectMetadata ExitActivator
        {
            get
            {
                var tmp = false;
                ProjectMetadata n;
                object tmp2 = null;
                try
                {
                    // The ref bool becomes true only once the lock is actually held, so the
                    // finally block releases it only in that case; every locked block in this
                    // class uses the same pattern.
                    Monitor.Enter(tmp2 = syncRoot, ref tmp);
                    n = projectMetadata ?? new ProjectMetadata();
                }
                finally
                {
                    if (tmp)
                        Monitor.Exit(tmp2);
                }
                return n;
            }
        }

        /// <summary>
        /// Empty string when no project is set, never null from this class's own code.
        /// </summary>
        public string SortReference
        {
            get
            {
                var tmp = false;
                string n;
                object tmp2 = null;
                try
                {
                    Monitor.Enter(tmp2 = syncRoot, ref tmp);
                    n = projectMetadata != null ? projectMetadata.FullPathOnDisk : "";
                }
                finally
                {
                    if (tmp)
                        Monitor.Exit(tmp2);
                }
                return n;
            }
        }

        /// <summary>
        /// True only when metadata is present and its file still exists. Example: the project file
        /// was deleted outside the program, so this returns false even though metadata is still
        /// held. The disk check runs while the lock is held.
        /// </summary>
        public bool CleanAddin
        {
            get
            {
                var tmp = false;
                var tr = false;
                object tmp2 = null;
                try
                {
                    Monitor.Enter(tmp2 = syncRoot, ref tmp);
                    // Check both model and file
                    tr = projectMetadata != null && File.Exists(projectMetadata.FullPathOnDisk);
                }
                finally
                {
                    if (tmp)
                        Monitor.Exit(tmp2);
                }
                return tr;
            }
        }

        /// <summary>
        /// Maps a null notes field to an empty string.
        /// </summary>
        public string AttachNode
        {
            get
            {
                var tmp = false;
                string n;
                object tmp2 = null;
                try
                {
                    Monitor.Enter(tmp2 = syncRoot, ref tmp);
                    n = notes ?? "";
                }
                finally
                {
                    if (tmp)
                        Monitor.Exit(tmp2);
                }
                return n;
            }
        }

        /// <summary>
        /// Builds a new list that wraps each saved client of the active project in
        /// ProxyClientDetails. With no project, the null-conditional call is skipped and an empty
        /// list is returned.
        /// </summary>
        public List<ProxyClientDetails> InsertSymbol()
        {
            var tmp = false;
            List<ProxyClientDetails> tr;
            object tmp2 = null;
            try
            {
                Monitor.Enter(tmp2 = syncRoot, ref tmp);
                var lSavedClients = new List<ProxyClientDetails>();
                projectMetadata?.SavedClients.ForEach(e => lSavedClients.Add(new ProxyClientDetails(e)));

                tr = lSavedClients;
            }
            finally
            {
                if (tmp)
                    Monitor.Exit(tmp2);
            }
            return tr;
        }

        /// <summary>
        /// Stores the metadata under the given path, serializes it to the state file and refreshes
        /// the notes, all while holding the lock. Events are raised only after a successful write,
        /// because a failure rethrows before they are reached.
        /// </summary>
        private void SetNewProjectMetadata(string path, ProjectMetadata metadata)
        {
            if (path == null)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0,
                    "SetNewProjectMetadata: null path");
                throw new TemplateServiceServerLayout("Bad Metadata path");
            }

            // Read through SortReference's own lock before this method takes the lock. Example:
            // saving the same project to the same path raises only handlerDisposed.
            var oldPath = SortReference;

            var tmp = false;
            object tmp2 = null;
            try
            {
                Monitor.Enter(tmp2 = syncRoot, ref tmp);
                try
                {
                    projectMetadata = metadata;
                    // Overwrites FullPathOnDisk on the caller's metadata object, because the
                    // object is stored as it is.
                    projectMetadata.FullPathOnDisk = path;
                    FileSerializableObject<ProjectMetadata>.InsertSymbol(projectMetadata, stateFile.FullName);
                    ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0,
                        "SetNewProjectMetadata: active project path is now '{0}'",
                        projectMetadata.FullPathOnDisk);
                    // Runs while the lock is held; Monitor is reentrant, so the CleanAddin and
                    // SortReference calls inside RefreshNotes do not block.
                    RefreshNotes();
                }
                catch (Exception e)
                {
                    ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0,
                        "SetNewProjectMetadata: error during metadata write: {0}", e);
                    throw;
                }
                finally
                {
                    // Runs whether the write succeeded or failed.
                    Singleton<StubProviderServerLayout>.Instance.Server.Background.ExitActivator();
                }
            }
            finally
            {
                if (tmp)
                    Monitor.Exit(tmp2);
            }

            // Log changes and call event handlers outside lock
            CallMetadataChanged();
            if (oldPath != path)
            {
                CallProjectPathChanged();
            }
        }

        /// <summary>
        /// Clears the metadata and notes and deletes the state file; FileInfo.Delete does not throw
        /// when the file is already absent. Both events are raised every time this succeeds, even
        /// when no project was active.
        /// </summary>
        public void NavigateDialog()
        {
            // Clear
            var tmp = false;
            object tmp2 = null;
            try
            {
                Monitor.Enter(tmp2 = syncRoot, ref tmp);
                projectMetadata = null;
                notes = "";

                try
                {
                    stateFile.Delete();
                }
                catch (Exception e)
                {
                    ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, "ClearProjectData failed with {0}",
                        e);
                    // Rethrowing skips both event calls below, although the fields have already
                    // been cleared.
                    throw;
                }
                finally
                {
                    Singleton<StubProviderServerLayout>.Instance.Server.Background.ExitActivator();
                }
            }
            finally
            {
                if (tmp)
                    Monitor.Exit(tmp2);
            }

            // Log changes outside lock
            CallMetadataChanged();
            CallProjectPathChanged();
        }

        /// <summary>
        /// Reloads metadata and notes from disk and raises outputLength only when the loaded path
        /// differs from the path held before the call. Example: the old path was empty and the file
        /// holds a project path, so both events fire. A missing state file or a read error leaves
        /// the metadata null and the path empty.
        /// </summary>
        public void CopyEmulator()
        {
            var oldpath = "";
            var path = "";
            var tmp = false;
            object tmp2 = null;
            try
            {
                Monitor.Enter(tmp2 = syncRoot, ref tmp);
                oldpath = projectMetadata != null ? projectMetadata.FullPathOnDisk : "";
                try
                {
                    stateFile?.Refresh();
                    if (stateFile != null && stateFile.Exists)
                    {
                        // refresh the FileInfo in member in case something new showed up
                        stateFile.Refresh();
                        if (stateFile.Exists)
                        {
                            // Replaces the metadata only when the file is still present after the
                            // second Refresh; otherwise the previous value is kept and its path is
                            // reported.
                            projectMetadata = FileSerializableObject<ProjectMetadata>.NavigateDialog(stateFile.FullName);
                        }

                        path = projectMetadata != null ? projectMetadata.FullPathOnDisk : "";
                        // Notes are reloaded only on this branch; the missing-file and exception
                        // paths leave the previous notes text in place.
                        notes = notesManager.DisconnectAspect(notesFilePath);
                    }
                    else
                    {
                        ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0,
                            "LoadProjectInfoFromDisk: no startup project info found.");
                        projectMetadata = null;
                    }
                }
                catch (Exception e)
                {
                    ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0,
                        "LoadProjectInfoFromDisk failed with {0}", e);
                    projectMetadata = null;
                    path = "";
                }
            }
            finally
            {
                if (tmp)
                    Monitor.Exit(tmp2);
            }

            // Log changes outside lock
            CallMetadataChanged();
            if (path != oldpath)
            {
                CallProjectPathChanged();
            }
        }

        /// <summary>
        /// Acts only on events whose State is wrapperDisposed and whose ExecStatus is
        /// activeManager; every other combination is ignored.
        /// </summary>
        public void UpdateDisk(object sender, NodeSerializerServerLayout workOrderArgs)
        {
            if (workOrderArgs.Data.State == AssistantInvokerServerLayout.wrapperDisposed &&
                workOrderArgs.Data.ExecStatus == DriveFactoryServerLayout.activeManager)
            {
                CheckForProjectPathChange(workOrderArgs);
            }
        }

        /// <summary>
        /// Only records the reported status; nothing is raised or written to disk.
        /// </summary>
        public void ShowXmlFile(object sender, DriveLoaderServerLayout saveStatusArgs)
        {
            var tmp = false;
            object tmp2 = null;
            try
            {
                Monitor.Enter(tmp2 = syncRoot, ref tmp);
                saveStatus = saveStatusArgs.CurrentSaveStatus;
            }
            finally
            {
                if (tmp)
                    Monitor.Exit(tmp2);
            }
        }

        /// <summary>
        /// Reacts only to the three listed command types. In the syncObjectCache phase, a result
        /// holding both a ZipOperationLogData and a NodeTableServerLayout sets new metadata, while
        /// an activeManager client modification clears it. Any other phase clears the project.
        /// </summary>
        private void CheckForProjectPathChange(NodeSerializerServerLayout workOrderArgs)
        {
            ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0
                , "CheckForProjectPathChange: {0}"
                , workOrderArgs);

            if (workOrderArgs.Data.CommandType == typeof(MemoryEditorServerLayout) ||
                workOrderArgs.Data.CommandType == typeof(DockingPaneHelperServerLayout) ||
                workOrderArgs.Data.CommandType == typeof(DirectoryResolverServerLayout))
            {
                if (workOrderArgs.Data.ExecPhase == GroupSettingsServerLayout.syncObjectCache)
                {
                    // Check for save work order event with data of
                    // correct type and status
                    var ndmsg = workOrderArgs.Data.Result.OfType<ZipOperationLogData>().FirstOrDefault();
                    var xmlFileInvokerServerLayout = workOrderArgs.Data.Result.OfType<NodeTableServerLayout>().FirstOrDefault();
                    // Both results are needed: the first supplies the path and the second supplies
                    // the metadata.
                    if (ndmsg != null && xmlFileInvokerServerLayout != null)
                    {
                        SetNewProjectMetadata(ndmsg.ZipFilePath, xmlFileInvokerServerLayout.FormatDialog());
                    }
                    else
                    {
                        // Some mods are untracked, so try for that case
                        var cmp = workOrderArgs.Data.Result.OfType<ClientModificationLogData>().FirstOrDefault();
                        if (cmp != null && cmp.ModificationType == StubFactoryServerLayout.activeManager)
                        {
                            NavigateDialog();
                        }
                    }
                }
                else
                {
                    NavigateDialog();
                }
            }
        }

        /// <summary>
        /// Catches and logs any exception from subscribers so that it does not reach the
        /// state-changing caller. SortReference is read when the event is raised, not when the
        /// state changed.
        /// </summary>
        private void CallProjectPathChanged()
        {
            try
            {
                outputLength?.Invoke(this, new TextValueEventArgs(SortReference));
            }
            catch (Exception e)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0,
                    "CallProjectPathChanged failed with {0}", e);
            }
        }

        /// <summary>
        /// Same exception containment as CallProjectPathChanged.
        /// </summary>
        private void CallMetadataChanged()
        {
            try
            {
                handlerDisposed?.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, "CallMetadataChanged failed with {0}",
                    e);
            }
        }

        /// <summary>
        /// Called from SetNewProjectMetadata while the lock is held. When the project file exists,
        /// it fetches that path's notes and saves them to Notes.xml; otherwise it empties the notes
        /// in memory without writing the file.
        /// </summary>
        private void RefreshNotes()
        {
            // Check nothing has been broken first
            if (CleanAddin)
            {
                notes = notesManager.DeployIcon(SortReference);
                notesManager.PrintStub(notesFilePath, notes);
            }
            else
            {
                notes = "";
            }
        }

        public ToolbarDictionaryServerLayout(AddinTableServerLayout notesSource)
        {
            syncRoot = new object();
            notesManager = notesSource;
            // Subscribes before the data directory is resolved, so a notes event during
            // construction could reach OnNotesChanged while notesFilePath is still unset.
            notesManager.syncObjectCache += OnNotesChanged;

            var dataDirectory = PathDictionaryServerLayout.SearchToolbar(PathDictionaryServerLayout.RebuildCondition, null, null, null);
            if (dataDirectory == null)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, "ProjectState: Cannot create data dir");
            }
            else
            {
                // Created only when the directory lookup returned a value; both paths stay null
                // otherwise.
                stateFile = new FileInfo(Path.Combine(dataDirectory.FullName, "PrjState.xml"));
                notesFilePath = Path.Combine(dataDirectory.FullName, "Notes.xml");
            }

            FileSystemFuncs.UserCopyOperationEvent += OnUserCopyOperation;
        }

        /// <summary>
        /// Accepts notes only for the active project's path; notes for any other path, or arriving
        /// while no project is set, are dropped.
        /// </summary>
        private void OnNotesChanged(object sender,
            AddinTableServerLayout.XmlFileInvokerServerLayout notesArgs)
        {
            var tmp = false;
            object tmp2 = null;
            try
            {
                Monitor.Enter(tmp2 = syncRoot, ref tmp);
                if (projectMetadata != null && projectMetadata.FullPathOnDisk == notesArgs.ZipFilePath)
                {
                    notes = notesArgs.Notes;
                    notesManager.PrintStub(notesFilePath, notes);
                }
            }
            finally
            {
                if (tmp)
                    Monitor.Exit(tmp2);
            }
        }

        /// <summary>
        /// Warns when the set of copied paths contains the active project while the last save
        /// status is not ExitActivator. CleanAddin is checked before the lock is taken, so the
        /// project can change between that check and the comparison.
        /// </summary>
        private void OnUserCopyOperation(
            IEnumerable<string> copiedPaths)
        {
            if (CleanAddin)
            {
                var tmp = false;
                object tmp2 = null;
                try
                {
                    Monitor.Enter(tmp2 = syncRoot, ref tmp);
                    //only shows the message when something is wrong
                    if (copiedPaths.Contains(SortReference) && saveStatus != SaveStatus.ExitActivator)
                    {
                        ToolboxScopeServerLayout.QuoteReference(
                            new WarningMsgEventArgs(
                                "The current show was copied, but the latest changes have not been saved to it.", 15));
                    }
                }
                finally
                {
                    if (tmp)
                        Monitor.Exit(tmp2);
                }
            }
        }
    }
}
