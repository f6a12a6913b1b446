namespace Project
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.DirectData;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;
    using TE = Utils.BitmapEventArgsAspectToken;

    /// <summary>
    /// Recognizes two specific actions on current project: Change and Close
    /// Raises ProjectPathChanged event only if those actions ARE recognized
    /// Also knows how to save/retrieve data from the xml file
    /// Note that events can be raised on different threads.
    /// </summary>
    public class EditorService
    {
        #region Fields
        /// <summary>
        /// Guards metadata, notes and saveStatus. Callers must not raise the path-changed event
        /// while holding it.
        /// </summary>
        private readonly object syncRoot;
        private readonly FileInfo stateFile;
        private ProjectMetadata metadata;
        private readonly string notesFile;
        private SaveStatus saveStatus;
        private readonly NetworkConverter notesStore;
        private string notes = "";
        #endregion


        private static SeverityTraceSource trace =
              new SeverityTraceSource("ProjectState", SourceLevels.Error, true, false);
        /// <summary>
        /// Raised when project path changed
        /// </summary>
        public EventHandler<TextValueEventArgs> session;

        public EditorService(NetworkConverter converter)
        {
            this.syncRoot = new object();
            this.notesStore = converter;
            this.notesStore.activeFont += this.OnNotesChanged;

            //init file path
            DirectoryInfo dir = TE.ConnectPlugin(TE.ReplaceDeployment, null, null, null);
            // Without a data directory stateFile stays null. Persisting or deleting state then
            // throws, while loading treats the state as absent.
            if (dir == null) {
                trace.TraceEvent(TraceEventType.Error, 0, "ProjectState: Cannot create data dir");
            } else {
                this.stateFile = new FileInfo(Path.Combine(dir.FullName, "PrjState.xml"));
                this.notesFile = Path.Combine(dir.FullName, "Notes.xml");
            }

            FileSystemFuncs.UserCopyOperationEvent += this.OnUserFilesCopied;
        }

        /// <summary>
        /// Takes over the notes reported for the active project and stores them.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">notes and path of the project they belong to</param>
        private void OnNotesChanged(object sender, NetworkConverter.TeltanexManager e)
        {
            bool lockTaken = false;
            object lockObject = default(object);

            try {
                Monitor.Enter(lockObject = this.syncRoot, ref lockTaken);

                // Notes for any other file are dropped. This stops a late report for a previous
                // project from overwriting the active one's notes.
                if (this.metadata != null && this.metadata.FullPathOnDisk == e.ZipFilePath) {
                    this.notes = e.Notes;
                    this.notesStore.BatchBuildTemplate(this.notesFile, this.notes);
                }
            }
            finally {
                if (lockTaken)
                    Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// We warn when the active project file gets copied while it has unsaved changes.
        /// </summary>
        /// <param name="paths">list of full paths to copied files</param>
        private void OnUserFilesCopied(System.Collections.Generic.IEnumerable<string> paths)
        {
            // Checked before taking the lock. ReplaceToolbar takes the same lock itself, which
            // Monitor allows because it is re-entrant.
            if (this.ReplaceToolbar) {
                bool lockTaken = false;
                object lockObject = default(object);

                try {
                    Monitor.Enter(lockObject = this.syncRoot, ref lockTaken);

                    // If the project is copied to a different location while the current project
                    // has some unsaved data we need to notify
                    // about possible inconsistency...
                    if (paths.Contains(this.SaveStub) && this.saveStatus != SaveStatus.Saved)
                        StatusBar.VectorEditorAspectToken.UncheckAction(new WarningMsgEventArgs("The current show was copied, but the latest changes have not been saved to it.", 15));
                }
                finally {
                    if (lockTaken)
                        Monitor.Exit(lockObject);
                }
            }
        }

        /// <summary>
        /// Absolute path to the current project.
        /// If there is no project set, then this property returns an empty string.
        /// Getter may be called at any time.  But it is only ever set via SetNewProjectMetadata...
        /// </summary>
        public string SaveStub
        {
            get
            {
                bool lockTaken = false;
                string result;
                object lockObject = default(object);

                try {
                    Monitor.Enter(lockObject = this.syncRoot, ref lockTaken);
                    result = this.metadata != null ? this.metadata.FullPathOnDisk : "";
                }
                finally {
                    if (lockTaken)
                        Monitor.Exit(lockObject);
                }

                return result;
            }
        }

        /// <summary>
        /// Is there an active project file
        /// </summary>
        public bool ReplaceToolbar
        {
            get
            {
                bool lockTaken = false;
                bool result;
                object lockObject = default(object);

                try {
                    Monitor.Enter(lockObject = this.syncRoot, ref lockTaken);
                    // Also touches the disk, so a project whose file has been deleted reads as
                    // inactive even though metadata is still set.
                    result = this.metadata != null && File.Exists(this.metadata.FullPathOnDisk);
                }
                finally {
                    if (lockTaken)
                        Monitor.Exit(lockObject);
                }

                return result;
            }
        }

        public string SortVector
        {
            get
            {

                bool lockTaken = false;
                string result;
                object lockObject = default(object);

                try {
                    Monitor.Enter(lockObject = this.syncRoot, ref lockTaken);
                    result = this.notes ?? "";
                }
                finally {
                    if (lockTaken)
                        Monitor.Exit(lockObject);
                }

                return result;
            }
        }

        /// <summary>
        /// Sets the current project path and metadata,
        /// saves it to the disk.
        /// </summary>
        /// <param name="path">Full path to the project</param>
        /// <param name="projectMetadata">ProjectMetadata object</param>
        private void SetNewProjectMetadata(string path, ProjectMetadata projectMetadata)
        {
            // Fails before taking the lock, leaving the current state untouched. A null
            // projectMetadata is not checked and throws inside the try block.
            if (path == null) {
                trace.TraceEvent(TraceEventType.Error, 0, "SetNewProjectMetadata: null path");
                throw new ControlSite("Bad Metadata path");
            }

            bool lockTaken = false;
            object lockObject = default(object);

            try {
                Monitor.Enter(lockObject = this.syncRoot, ref lockTaken);

                try {
                    // The metadata is assigned before the write, so if the write fails memory
                    // already holds the new project while the file keeps the old one.
                    this.metadata = projectMetadata;
                    this.metadata.FullPathOnDisk = path;
                    FileSerializableObject<ProjectMetadata>.ExtractTextFile(this.metadata, this.stateFile.FullName);

                    trace.TraceEvent(TraceEventType.Information, 0, "SetNewProjectMetadata: active project path is now '{0}'", this.metadata.FullPathOnDisk);

                    //init notes from disk
                    this.InitNotes();
                }
                catch (Exception ex) {
                    trace.TraceEvent(TraceEventType.Error, 0, "SetNewProjectMetadata: error during metadata write: {0}", ex);
                    throw;
                }
                finally {
                    // Runs whether or not the write succeeded, so background work always follows
                    // every state change.
                    Singleton<TreeNodeManager>.Instance.Server.Background.ClearPlugin();
                }
            }
            finally {
                if (lockTaken)
                    Monitor.Exit(lockObject);
            }

            // Raised only after the lock is released, because handlers read SaveStub and may call
            // back in.
            this.CallProjectPathChanged();
        }

        /// <summary>
        /// Sets current project path to 'null', effectively closing the project
        /// Notifies about path change.
        /// </summary>
        public void QuoteStub()
        {
            bool lockTaken = false;
            object lockObject = default(object);

            try {
                Monitor.Enter(lockObject = this.syncRoot, ref lockTaken);

                //set current path to null and delete the file.
                this.metadata = null; this.notes = "";
                try { this.stateFile.Delete(); }
                catch (Exception ex) {
                    trace.TraceEvent(TraceEventType.Error, 0, "ClearProjectData failed with {0}", ex);
                    throw;
                }
                finally {
                    Singleton<TreeNodeManager>.Instance.Server.Background.ClearPlugin();
                }
            }
            finally {
                if (lockTaken)
                    Monitor.Exit(lockObject);
            }

            this.CallProjectPathChanged();
        }

        /// <summary>
        /// Loads project DATA from file
        /// OVERWRITES previous data
        /// </summary>
        public void ExtractTextFile()
        {
            // Read under the lock; curr is compared with it afterwards to decide whether
            // listeners are notified.
            string prev = "";
            string curr = "";

            bool lockTaken = false;
            object lockObject = default(object);

            try {
                Monitor.Enter(lockObject = this.syncRoot, ref lockTaken);
                prev = this.metadata != null ? this.metadata.FullPathOnDisk : "";
                try {
                    if (this.stateFile != null && this.stateFile.Exists) {
                        // Checked again after Refresh, because FileInfo.Exists can hold a cached
                        // value that is out of date.
                        this.stateFile.Refresh();
                        if (this.stateFile.Exists) {
                            this.metadata = FileSerializableObject<ProjectMetadata>.ShowDatabase(this.stateFile.FullName);
                        }

                        curr = this.metadata != null ? this.metadata.FullPathOnDisk : "";
                        // Notes are reloaded even when the metadata file disappeared between the
                        // two checks; in that case the previous metadata is kept.
                        this.notes = this.notesStore.SortPlugin(this.notesFile);
                    } else {
                        trace.TraceEvent(TraceEventType.Information, 0, "LoadProjectInfoFromDisk: no startup project info found.");
                        this.metadata = null;
                    }
                }
                catch (Exception ex) {
                    trace.TraceEvent(TraceEventType.Error, 0, "LoadProjectInfoFromDisk failed with {0}", ex);
                    // A failed load leaves no active project. curr is reset to "", so listeners are told
                    // only if a project was set before.
                    this.metadata = null;
                    curr = "";
                }
            }
            finally {
                if (lockTaken)
                    Monitor.Exit(lockObject);
            }

            if (curr != prev)
                this.CallProjectPathChanged();
        }

        /// <summary>
        /// Notifies listeners about project path change
        /// Should be called without (outside of locking), since it will
        /// lead to attempt to retrieve the project data...
        /// </summary>
        private void CallProjectPathChanged()
        {
            try {
                // The handler is copied before the check so that a concurrent unsubscribe cannot
                // null it. Handler exceptions are logged and not rethrown, so they cannot undo
                // state that has already been saved.
                EventHandler<TextValueEventArgs> handler = this.session;
                if (handler != null)
                    handler(this, new TextValueEventArgs(this.SaveStub));
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, "CallProjectPathChanged failed with {0}", ex);
            }
        }

        /// <summary>
        /// When a task finishes, check whether the current project path changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Workflow event of the task</param>
        public void ShowDatabase(object sender, ToolbarInvoker e)
        {
            // Only tasks that are both in the completed state and done with the success status are
            // inspected.
            if (e.Data.State == StubHelper.uriHandle && 
                e.Data.ExecStatus == ActionConverter.sessionCache) {
                this.CheckForProjectPathChange(e);
            }
        }

        public void ToggleDevice(object sender, StreamFactory e)
        {
            bool lockTaken = false;
            object lockObject = default(object);

            try {
                Monitor.Enter(lockObject = this.syncRoot, ref lockTaken);

                // Save current status, but don't modify anything...
                this.saveStatus = e.CurrentSaveStatus;
            }
            finally {
                if (lockTaken)
                    Monitor.Exit(lockObject);
            }
        }

        private void CheckForProjectPathChange(ToolbarInvoker e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "CheckForProjectPathChange: {0}", e);

            // if some task dealing with project data finished
            if (e.Data.CommandType == typeof(SelectionAttribute) || e.Data.CommandType == typeof(DeviceSet) || e.Data.CommandType == typeof(ImageInfo)) {
                if (e.Data.ExecPhase == GroupSite.activeFont) {
                    ZipOperationLogData projUrlPath = e.Data.Result.OfType<ZipOperationLogData>().FirstOrDefault();
                    OptionsEditor projectInfo = e.Data.Result.OfType<OptionsEditor>().FirstOrDefault();

                    // The path and the metadata must both be present in the result. Otherwise only
                    // a removal log entry closes the project, and anything else leaves it
                    // unchanged.
                    if (projUrlPath != null && projectInfo != null) {
                        // call project state to set metadata
                        this.SetNewProjectMetadata(projUrlPath.ZipFilePath, projectInfo.PublishClient());
                    } else {
                        ClientModificationLogData delLogData = e.Data.Result.OfType<ClientModificationLogData>().FirstOrDefault();
                        if (delLogData != null && delLogData.ModificationType == Modification.Removed) {
                            this.QuoteStub();
                        }
                    }
                } else {
                    // Notify - active task branch ended with an error...
                    // this project state is most probably invalid...
                    this.QuoteStub();
                }
            }
        }

        private void InitNotes()
        {
            if (this.ReplaceToolbar) {
                // Runs under the caller's lock. Notes are read for the new path and written back
                // at once, so the notes file always matches the active project.
                this.notes = this.notesStore.PublishClient(this.SaveStub);
                this.notesStore.BatchBuildTemplate(this.notesFile, this.notes);
            } else {
                this.notes = "";
            }
        }

    }
}
