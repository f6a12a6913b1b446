/*
 * Keeps track of the active project: its ProjectMetadata, the path of its archive on disk, its
 * user notes and its save status, and tells listeners when these change. The metadata is kept in
 * PrjState.xml and the notes in Notes.xml under the project directory, so LoadProjectInfoFromDisk
 * can read them back later. Server command events drive the changes: a finished load, save or
 * clear either sets new metadata from the command's result or clears it. Fields are changed under
 * one lock, while MetadataChanged and CurrentProjectPathChanged are raised after that lock is
 * released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;


namespace PRIRORA.ProjectLib
{
    public class ProjectState
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ProjectState", SourceLevels.Warning);
        /// <summary>
        /// Guards currentMetadata, userNotes and saveStatus. The public getters take the lock too,
        /// and because the lock is reentrant they can be called from code that already holds it.
        /// </summary>
        private readonly object lockObject = new object();

        private readonly FileInfo stateFile;
        /// <summary>
        /// Null means no project is loaded; the getters then return an empty ProjectMetadata, an
        /// empty path and an empty client list.
        /// </summary>
        private ProjectMetadata currentMetadata;

        private readonly string notesFilePath;
        private SaveStatus saveStatus;
      
        private string userNotes = "";
        private readonly NotesHelper notesHelper;
        /// <summary>
        /// Publishes the active project path to the displays as a per-console text value that
        /// starts out empty.
        /// </summary>
        private readonly ProjectStatusAssignerFunction<TextValueEventArgs> showfilePathFunction;

        public ProjectState(NotesHelper notesHelper)
        {
            this.notesHelper = notesHelper;
            this.notesHelper.UserNotesChanged += OnUserNotesChanged;

            try
            {
                // CreateDirectory does nothing if the directory already exists. If it fails, the
                // error is logged and stateFile and notesFilePath stay null.
                DirectoryInfo di = System.IO.Directory.CreateDirectory(SystemFilePaths.ProjectDir);
                stateFile = new FileInfo(Path.Combine(di.FullName, "PrjState.xml"));
                notesFilePath = Path.Combine(di.FullName, "Notes.xml");
            }
            catch(Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error,
                                     "Unable to create project directory with {0}",
                                     ex);
            }
            showfilePathFunction =
                new ProjectStatusAssignerFunction<TextValueEventArgs>("CurrentShowfilePath",
                                                                      AssignerRegularity.PerConsole,
                                                                      0,
                                                                      0,
                                                                      new TextValueEventArgs(
                                                                          string.Empty),
                                                                      DisplayAs.DisplayAsString);

            FileSystemFuncs.UserCopyOperationEvent += OnUserCopyOperation;
        }

        private void OnUserNotesChanged(object sender,
                                          NotesHelper.UserNotesChangedEventArgs e)
        {
            lock(lockObject)
            {
                // Notes edits are kept only when they belong to the archive that is currently
                // loaded; edits for any other archive are ignored.
                if(currentMetadata != null &&
                   currentMetadata.FullPathOnDisk == e.ZipFilePath)
                {
                    userNotes = e.Notes;
                    // Writing Notes.xml keeps the local copy in step, so LoadProjectInfoFromDisk
                    // reads back the latest notes.
                    notesHelper.WriteUserNotesToXmlFile(notesFilePath, userNotes);
                }
            }   
        }


        public ProjectMetadata Metadata
        {
            get
            {
                lock (lockObject)
                {
                    // This never returns null: with no project loaded, a fresh empty
                    // ProjectMetadata is returned on each call, and changes made to it are not
                    // kept.
                    return currentMetadata ?? new ProjectMetadata();
                }
            }
        }

        public string ProjectPath
        {
            get
            {
                lock (lockObject)
                {
                    return currentMetadata != null ? currentMetadata.FullPathOnDisk : "";
                }
            }
        }

        public bool ProjectPathValid
        {
            get
            {
                lock (lockObject)
                {
                    // Valid means a project is set and its archive still exists on disk, so every
                    // read of this property touches the file system.
                    return currentMetadata != null && File.Exists(currentMetadata.FullPathOnDisk);
                }
            }
        }

        public string ProjectNotes
        {
            get
            {
                lock (lockObject)
                {
                    return userNotes ?? "";
                }
            }
        }

        public List<ProxyClientDetails> GetCurClientMetadata()
        {
            lock (lockObject)
            {
                List<ProxyClientDetails> clients = new List<ProxyClientDetails>();
                // Each saved client is wrapped in a new ProxyClientDetails inside a new list; with
                // no metadata, the list is empty.
                currentMetadata?.SavedClients.ForEach(client => clients.Add(new ProxyClientDetails(client)));
                return clients;
            }
        }

        private void SetNewProjectMetadata(string newPath, ProjectMetadata metadata)
        {
            // A null path is refused before any state changes, and the exception goes to the
            // caller.
            if(newPath == null)
            {
                Log.TraceEvent(TraceEventType.Error,
                                           0,
                                           "SetNewProjectMetadata: null path");
                throw new ProjectCommandException("Bad Metadata path");
            }

            // The old path is read through the property, which takes the lock on its own, before
            // the main lock is entered.
            string oldPath = ProjectPath;

            lock (lockObject)
            {
                try
                {
                    currentMetadata = metadata;
                    // The passed metadata object is kept and changed in place: its FullPathOnDisk
                    // is overwritten with the archive path.
                    currentMetadata.FullPathOnDisk = newPath;

                    CheckAndCorrectMetadataTimeStamp();

                    // PrjState.xml is written after the timestamp check, so a save time in the
                    // future is stored as DateTime.MinValue.
                    FileSerializableObject<ProjectMetadata>.SerializeViaXmlSerializer(currentMetadata, stateFile.FullName);

                    Log.TraceEvent(TraceEventType.Information,
                                               0,
                                               "SetNewProjectMetadata: active project path is now '{0}'",
                                               currentMetadata.FullPathOnDisk);

                    // Notes are taken from the newly set archive and also written to Notes.xml; if
                    // the archive file does not exist, the notes become empty and Notes.xml is
                    // left unchanged.
                    LoadUserNotesFromArchive();
                }
                catch(Exception ex)
                {
                    Log.TraceEvent(TraceEventType.Error,
                                               0,
                                               "SetNewProjectMetadata: error during metadata write: {0}",
                                               ex);
                    throw;
                }
                finally
                {
                    // Background data is cleared whether the write succeeded or failed.
                    Singleton<Project>.Instance.Server.Background.ClearBackgroundData();
                }
            }

            CallMetadataChanged();

            // MetadataChanged is always raised after a successful set, but the path event is
            // raised only when the path differs; for example, saving again to the same archive
            // raises only MetadataChanged.
            if(oldPath != newPath)
            {
                CallProjectPathChanged();
            }
        }

        private void CheckAndCorrectMetadataTimeStamp()
        {
            // A save time later than the local clock is replaced by DateTime.MinValue, so it reads
            // as the earliest possible time instead of a future one.
            if(currentMetadata.LastSavedTime > DateTime.Now)
            {
                Log.TraceEvent(TraceEventType.Warning,
                                     0,
                                     string.Format(
                                         "CheckAndCorrectMetadataTimeStamp: resetting the save time of metadata from \"{0}\" as it is in the future ({1}).",
                                         currentMetadata.FullPathOnDisk,
                                         currentMetadata.LastSavedTime));
                currentMetadata.LastSavedTime = DateTime.MinValue;
            }
        }

        public void ClearProjectData()
        {
            lock(lockObject)
            {
                // The in-memory state is reset before the delete, so it stays cleared even if the
                // delete throws; FileInfo.Delete on a missing file is not an error.
                currentMetadata = null;
                userNotes = "";
                
                try
                {
                    stateFile.Delete();   
                }
                catch(Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error,
                                         0,
                                         "ClearProjectData failed with {0}",
                                         e);
                    throw;
                }
                finally
                {
                    Singleton<Project>.Instance.Server.Background.ClearBackgroundData();
                }
            }

            // After a successful clear, both events are raised every time, even when no project
            // was loaded before.
            CallMetadataChanged();
            CallProjectPathChanged();
        }

        public void LoadProjectInfoFromDisk()
        {
            string oldPath = "";
            string newPath = "";
            lock(lockObject)
            {
                oldPath = currentMetadata != null ? currentMetadata.FullPathOnDisk : "";
                try
                {
                    if(stateFile != null && stateFile.Exists)
                    {
                        // FileInfo caches Exists, so Refresh is called and Exists is checked
                        // again; if the file vanished in between, the metadata becomes null.
                        stateFile.Refresh();
                        if(stateFile.Exists)
                        {
                            currentMetadata = FileSerializableObject<ProjectMetadata>.DeserializeViaXmlSerializer(stateFile.FullName);    
                        }
                        else
                        {
                            currentMetadata = null;
                        }
                        
                        if(currentMetadata != null)
                        {
                            newPath = currentMetadata.FullPathOnDisk;
                            CheckAndCorrectMetadataTimeStamp();
                        }

                        // Notes are read from the local Notes.xml, not from the archive, even when
                        // the state file was gone on the second check.
                        userNotes = notesHelper.ReadUserNotesFromXmlFile(notesFilePath);

                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Information,
                                      0,
                                   "LoadProjectInfoFromDisk: no startup project info found.");
                        currentMetadata = null;
                    }
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error,
                                  0,
                               "LoadProjectInfoFromDisk failed with {0}",
                               e);
                    // On any failure the project is treated as unloaded, and the path event fires
                    // if a project was set before.
                    currentMetadata = null;
                    newPath = "";
                }
            }

            CallMetadataChanged();
            if (newPath != oldPath)
            {
                CallProjectPathChanged();
            }
        }

        public void OnCommandEvent(object sender, ServerCommandDataEventArgs e)
        {
            if(e.Data.State == CommandState.CommandFinished &&
               e.Data.ExecStatus == WorkStatus.Finished)
            {
                CheckForProjectPathChange(e);
            }
        }

        public void OnSavedStatusChange(object o, SaveStatusEventArgs e)
        {
            lock (lockObject)
            {
                saveStatus = e.CurrentSaveStatus;
            }
        }

        public EventHandler<TextValueEventArgs> CurrentProjectPathChanged;

        public EventHandler MetadataChanged;
        

        private void CheckForProjectPathChange(ServerCommandDataEventArgs e)
        {
            Log.TraceEvent(TraceEventType.Information, 0,
                "CheckForProjectPathChange: {0}", e);
            if(e.Data.CmdType == CommandType.UserLoad ||
               e.Data.CmdType == CommandType.Clear ||
               e.Data.CmdType == CommandType.UserSave)
            {
                // In the main work phase, the result is searched for a zip log and an XML metadata
                // wrapper; both are needed to set a new project.
                if(e.Data.ExecPhase == WorkPhase.MainWorkPhase)
                {
                    ZipOperationLogData zipLogData =
                        e.Data.Result.OfType<ZipOperationLogData>().FirstOrDefault();
                    XmlMetadataWrapper wrapper =
                        e.Data.Result.OfType<XmlMetadataWrapper>().FirstOrDefault();

                    if(zipLogData != null && wrapper != null)
                    {
                        SetNewProjectMetadata(zipLogData.ZipFilePath, wrapper.GetMetadata());
                    }
                    else
                    {
                        ClientModificationLogData modificationLogData =
                            e.Data.Result.OfType<ClientModificationLogData>().
                                FirstOrDefault();
                        // Without both of those, only a result that records a Clear modification
                        // clears the project; any other main-phase result leaves it unchanged.
                        if(modificationLogData != null &&
                           modificationLogData.ModificationType == Modification.Clear)
                        {
                            ClearProjectData();
                        }
                    }
                }
                else if(e.Data.CmdType == CommandType.UserLoad ||
                        e.Data.CmdType == CommandType.UserSave)
                {
                    // A load or save that finished outside the main work phase clears the project,
                    // while a Clear command outside that phase changes nothing.
                    ClearProjectData();
                }
            }
        }

        private void CallProjectPathChanged()
        {
            // Errors from listeners or from the display update are logged and not passed back. An
            // exception from one listener skips the remaining listeners and the display update.
            try
            {
                Log.TraceEvent(TraceEventType.Information,
                                           0,
                                           "CallProjectPathChanged called with path \"{0}\" (valid={1})",
                                           ProjectPath,
                                           ProjectPathValid);

                // ProjectPath is read again here under its own lock, so the value sent is whatever
                // is current when this method runs.
                TextValueEventArgs localData = new TextValueEventArgs(ProjectPath);
                CurrentProjectPathChanged?.Invoke(this, localData);
                showfilePathFunction.SendToDisplays(localData);
            }
            catch(Exception e)
            {
                Log.TraceEvent(TraceEventType.Error,
                                           0,
                                           "CallProjectPathChanged failed with {0}",
                                           e);
            }
        }

        private void CallMetadataChanged()
        {
            try
            {
                MetadataChanged?.Invoke(this, new EventArgs());
            }
            catch(Exception e)
            {
                Log.TraceEvent(TraceEventType.Error,
                                           0,
                                           "CallMetadataChanged failed with {0}",
                                           e);
            }
        }

        private void LoadUserNotesFromArchive()
        {
            // This is called from SetNewProjectMetadata with the lock already held.
            if(ProjectPathValid)
            {
                userNotes = notesHelper.GetUserNotesOnArchive(ProjectPath);
                notesHelper.WriteUserNotesToXmlFile(notesFilePath, userNotes);
            }
            else
            {
                userNotes = "";
            }
        }

        private void OnUserCopyOperation(IEnumerable<string> copiedPaths)
        {
            if(ProjectPathValid)
            {
                lock(lockObject)
                {
                    // Warns only when the active archive is among the copied paths and the last
                    // save status is not SavedToUserFile, meaning the copy may lack unsaved
                    // changes.
                    if(copiedPaths.Contains(ProjectPath) && saveStatus != SaveStatus.SavedToUserFile)
                    {
                        StatusBarLib.StatusBar.SendMessage(
                            new WarningMsgEventArgs(
                                "The current show was copied, but the latest changes have not been saved to it."));
                    }
                }
            }
        }
       
    }
}
