/*
 * Keeps the active project's metadata and notes in memory, saves the metadata to PrjState.xml and
 * passes the notes with the Notes.xml path to the notes manager. File-operation events reach
 * ProcessNetwork, which either installs new metadata through SetNewProjectMetadata or clears it
 * through ExtractBuilder, and DisposeDirectory reloads the state from disk. Every read and write
 * of metadata, notes and saveStatus takes syncRoot, while both events are raised only after the
 * lock is released. categoryEnabled fires after each successful set, clear or reload, and
 * containerCollection fires on each clear and whenever a set or reload changes the project path.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.Utils.Logging;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Extensions;
using PRIRORA.StatusBarLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Project
{
    public class DockingPaneServiceRegistryTree
    {
        private readonly object syncRoot;
        /// <summary>
        /// Stays null when the data directory could not be created; it is assigned only in the
        /// constructor, as is notesFilePath.
        /// </summary>
        private readonly FileInfo stateFile;
        private ProjectMetadata metadata;
        private readonly string notesFilePath;
        private string notes = "";

        /// <summary>
        /// Last status received through QuoteDisk, read by OnUserCopyOperation to decide whether to
        /// warn.
        /// </summary>
        private SaveStatus saveStatus;

        private readonly PluginDesignerRegistryTree notesManager;

        /// <summary>
        /// Raised with the current QuoteSymbol after the project path changes or the project is
        /// cleared.
        /// </summary>
        public EventHandler<TextValueEventArgs> containerCollection;
        /// <summary>
        /// Raised with empty EventArgs after each metadata set, clear or reload that completes.
        /// </summary>
        public EventHandler categoryEnabled;

        public DockingPaneServiceRegistryTree(PluginDesignerRegistryTree manager)
        {
            this.syncRoot = new object();

            this.notesManager = manager;
            // Lets notes edited through the notes manager be saved for the active project; see
            // OnNotesChanged.
            this.notesManager.cancelInitialized += OnNotesChanged;
            
            DirectoryInfo dataDir = PaneTokenStubLoader.ToggleConfig(PaneTokenStubLoader.FindMenu,null, null, null);
            // When the directory is missing, the error is only logged and the object is still
            // built, with stateFile and notesFilePath left null.
            if (dataDir == null)
            {
                DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ProjectState: Cannot create data dir");
            }
            else
            {
                this.stateFile = new FileInfo(Path.Combine(dataDir.FullName, "PrjState.xml"));
                notesFilePath = Path.Combine(dataDir.FullName, "Notes.xml");
            }

            FileSystemFuncs.UserCopyOperationEvent += OnUserCopyOperation;
        }

        private static SeverityTraceSource trace =
       new SeverityTraceSource("ProjectState", System.Diagnostics.SourceLevels.Error, true, false);

        /// <summary>
        /// Accepts the notes only when the event's zip path equals the active project's
        /// FullPathOnDisk, then hands them to the notes manager with notesFilePath. Notes for any
        /// other path, or arriving while no project is loaded, are dropped.
        /// </summary>
        void OnNotesChanged(object sender, PluginDesignerRegistryTree.NodeInvokerRegistryTree e)
        {
            lock (this.syncRoot)
            {
                if (metadata != null && metadata.FullPathOnDisk == e.ZipFilePath)
                {
                    notes = e.Notes;
                    notesManager.UnregisterEditor(notesFilePath, notes);
                }
            }
        }

        private void OnUserCopyOperation(IEnumerable<string> paths)
        {
            // RebuildImage takes syncRoot itself before this method takes it. C# locks are
            // re-entrant, so the QuoteSymbol read nested inside the lock does not block.
            if (RebuildImage)
            {
                lock (syncRoot)
                {
                    // The warning fires only when the active project's exact path is among the
                    // copied paths and the last reported save status is anything but
                    // SavedSuccessfully.
                    if (paths.Contains(QuoteSymbol) && 
                        saveStatus != SaveStatus.SavedSuccessfully)
                    {
                        StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new WarningMsgEventArgs(
                            "The current show was copied, but the latest changes have not been saved to it.", 15));
                    }
                }
            }
        }

        public ProjectMetadata LoadWindow
        {
            get
            {
                lock (this.syncRoot)
                {
                    // With no project loaded, a new empty ProjectMetadata is returned and not
                    // stored, so changes made to it are lost.
                    return (this.metadata ?? new ProjectMetadata());
                }
            }
        }

        public string QuoteSymbol
        {
            get
            {
                lock (this.syncRoot)
                {
                    // Empty string rather than null when no metadata is loaded.
                    return (this.metadata != null) ? this.metadata.FullPathOnDisk : "";
                }
            }
        }
            
        public bool RebuildImage
        {
            get
            {
                lock (this.syncRoot)
                {
                    // Checks the file system on every call while holding the lock; true only when
                    // a project is loaded and its file still exists.
                    return ((this.metadata != null) && File.Exists(this.metadata.FullPathOnDisk));
                }
            }
        }

        public string ResolveDockingPane
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.notes ?? "";
                }
            }
        }

        /// <summary>
        /// Returns a new list that wraps each saved client, so callers can add or remove entries
        /// without touching the metadata; the list is empty when no project is loaded.
        /// </summary>
        public List<ProxyClientDetails> CheckMenuItem()
        {
            lock (this.syncRoot)
            {
                var clients = new List<ProxyClientDetails>();

                if (this.metadata != null)
                {
                    this.metadata.SavedClients.ForEach(client => clients.Add(new ProxyClientDetails(client)));
                }

                return clients;
            }
        }

        /// <summary>
        /// Makes newMetadata the active project at path, writes it to PrjState.xml and refreshes
        /// the notes, then raises the events outside the lock. A failure is logged and rethrown, so
        /// neither event is raised, but the in-memory metadata already holds the new value.
        /// </summary>
        private void SetNewProjectMetadata(string path, ProjectMetadata newMetadata)
        {
            if (path == null)
            {
                DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetNewProjectMetadata: null path");
                throw new GroupSettingsRegistryTree("Bad Metadata path");
            }

            // Read before taking the lock because QuoteSymbol locks on its own; the value is
            // compared afterwards to decide whether the path event is needed.
            string previousPath = this.QuoteSymbol;

            lock (this.syncRoot)
            {
                try
                {
                    this.metadata = newMetadata;
                    // The path is stamped onto the caller's object itself, not onto a copy.
                    this.metadata.FullPathOnDisk = path;
                    FileSerializableObject<ProjectMetadata>.CheckMenuItem(this.metadata, this.stateFile.FullName);

                    DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                        0,
                        "SetNewProjectMetadata: active project path is now '{0}'",
                        this.metadata.FullPathOnDisk);

                    // Must follow the assignment, because UpdateNotes reads RebuildImage and
                    // QuoteSymbol from the new metadata.
                    this.UpdateNotes();
                }
                catch (Exception exception)
                {
                    DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 
                        0, 
                        "SetNewProjectMetadata: error during metadata write: {0}", exception);
                    throw;
                }
                finally
                {
                    // Runs whether the write succeeded or threw.
                    Singleton<NodeRegistryTree>.Instance.Server.Background.LoadWindow();
                }
            }

            this.RaiseMetadataChanged();

            if (previousPath != path)
            {
                this.RaiseProjectPathChanged();
            }
        }

        /// <summary>
        /// Clears metadata and notes before deleting PrjState.xml, so if the delete throws, the
        /// in-memory state is already empty and the error is rethrown without raising events.
        /// FileInfo.Delete does not throw for a file that is already gone.
        /// </summary>
        public void ExtractBuilder()
        {
            lock (this.syncRoot)
            {
                this.metadata = null;
                this.notes = "";
                    
                try
                {
                    this.stateFile.Delete();
                }
                catch (Exception exception)
                {
                    DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ClearProjectData failed with {0}", exception);
                    throw;
                }
                finally
                {
                    Singleton<NodeRegistryTree>.Instance.Server.Background.LoadWindow();
                }
            }

            this.RaiseMetadataChanged();
            this.RaiseProjectPathChanged();
        }

        /// <summary>
        /// Reloads metadata from PrjState.xml and notes from notesFilePath. A missing file or any
        /// load failure leaves metadata null, and failures are logged and swallowed. Notes are
        /// reloaded only when the state file exists; otherwise the previous notes remain.
        /// </summary>
        public void DisposeDirectory()
        {
            // This read of metadata happens under the lock.
            string previousPath = "";
            string loadedPath = "";

            lock (this.syncRoot)
            {
                previousPath = (this.metadata != null) ? this.metadata.FullPathOnDisk : "";
                try
                {
                    if ((this.stateFile != null) && this.stateFile.Exists)
                    {
                        // FileInfo caches its state from the first query, so Refresh makes the
                        // second Exists check reflect the disk as it is now.
                        this.stateFile.Refresh();
                        if (this.stateFile.Exists)
                        {
                            this.metadata = FileSerializableObject<ProjectMetadata>.ExtractBuilder(this.stateFile.FullName);
                        }

                        loadedPath = ((this.metadata != null) ? this.metadata.FullPathOnDisk : "");
                        this.notes = this.notesManager.InsertPane(this.notesFilePath);
                    }
                    else
                    {
                        DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 
                            0, 
                            "LoadProjectInfoFromDisk: no startup project info found.");
                        this.metadata = null;
                    }
                }
                catch (Exception exception)
                {
                    DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Error,
                        0, 
                        "LoadProjectInfoFromDisk failed with {0}", 
                        exception);
                    this.metadata = null;
                    loadedPath = "";
                }
            }

            this.RaiseMetadataChanged();

            // For example, if no project was loaded before (empty string) and the file names a
            // project, the path event fires; reloading the same path raises only the metadata
            // event.
            if (loadedPath != previousPath)
            {
                this.RaiseProjectPathChanged();
            }
        }

        /// <summary>
        /// Handler for file-operation updates; any update outside the matching State and ExecStatus
        /// pair is ignored.
        /// </summary>
        public void ProcessNetwork(object sender, TextFileDictionaryRegistryTree e)
        {
            if (e.Data.State == PageResolverRegistryTree.childUrl && 
                e.Data.ExecStatus == ActivatorEventArgsRegistryTree.parentVersion)
            {
                this.CheckForProjectPathChange(e);
            }
        }

        public void QuoteDisk(object sender, DatabaseStackRegistryTree e)
        {
            lock (this.syncRoot)
            {
                saveStatus = e.CurrentSaveStatus;
            }
        }

        /// <summary>
        /// Acts only on the three listed command types. In phase cancelInitialized, a result that
        /// carries both zip and project log data installs new metadata, a client modification of
        /// type parentVersion clears the project, and anything else changes nothing. In any other
        /// phase the project is cleared unconditionally.
        /// </summary>
        private void CheckForProjectPathChange(TextFileDictionaryRegistryTree operation)
        {
            DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CheckForProjectPathChange: {0}", operation);

            if ((operation.Data.CommandType == typeof(PackageFactoryRegistryTree) ||
                operation.Data.CommandType == typeof(PackageQueueRegistryTree) ||
                operation.Data.CommandType == typeof(ComponentFactoryRegistryTree)))
            {
                if (operation.Data.ExecPhase == ResourceQueueRegistryTree.cancelInitialized)
                {
                    // Only the first entry of each log data type in the result is used.
                    ZipOperationLogData zipOperationLogData = operation.Data.Result.OfType<ZipOperationLogData>().FirstOrDefault();
                    SolutionFactoryRegistryTree projectOperationLogData = operation.Data.Result.OfType<SolutionFactoryRegistryTree>().FirstOrDefault();

                    if (zipOperationLogData != null && projectOperationLogData != null)
                    {
                        this.SetNewProjectMetadata(zipOperationLogData.ZipFilePath, projectOperationLogData.AllocateNode());
                        return;
                    }

                    var cblOperationLogData = operation.Data.Result.OfType<ClientModificationLogData>().FirstOrDefault();

                    if (cblOperationLogData != null && cblOperationLogData.ModificationType == ContextConverterRegistryTree.parentVersion)
                    {
                        this.ExtractBuilder();
                        return;
                    }
                }
                else
                {
                    this.ExtractBuilder();
                }
            }
        }

        /// <summary>
        /// A subscriber that throws stops the rest of the invocation list, but the exception is
        /// logged here and never reaches the caller; RaiseMetadataChanged handles exceptions the
        /// same way.
        /// </summary>
        private void RaiseProjectPathChanged()
        {
            try
            {
                var handler = this.containerCollection;
                handler?.Invoke(this, new TextValueEventArgs(this.QuoteSymbol));
            }
            catch (Exception exception)
            {
                DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CallProjectPathChanged failed with {0}", exception);
            }
        }

        private void RaiseMetadataChanged()
        {
            try
            {
                var handler = this.categoryEnabled;
                handler?.Invoke(this, new EventArgs());
            }
            catch (Exception exception)
            {
                DockingPaneServiceRegistryTree.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CallMetadataChanged failed with {0}", exception);
            }
        }

        /// <summary>
        /// Called only from SetNewProjectMetadata with syncRoot held. When the project file exists,
        /// its notes are loaded through JoinAspect and handed on with notesFilePath; otherwise
        /// notes are reset to empty.
        /// </summary>
        private void UpdateNotes()
        {
            if (this.RebuildImage)
            {
                this.notes = this.notesManager.JoinAspect(this.QuoteSymbol);
                this.notesManager.UnregisterEditor(this.notesFilePath, this.notes);
                return;
            }
            this.notes = "";
        }
    }
}
