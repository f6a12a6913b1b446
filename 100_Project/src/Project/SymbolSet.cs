/*
 * Tracks the currently open project: its metadata, whose FullPathOnDisk is the current path, and
 * its notes, stored as PrjState.xml and Notes.xml in a data directory. Exit reloads both from
 * disk, CleanTextFile installs new metadata, and UnregisterProcess clears it; DisconnectBookmark
 * reaches the last two when a qualifying command finishes. Each of these raises namesList with the
 * resulting path after releasing the lock, and Exit does so only if the path changed. Note edits
 * arrive through the notesStore event, save status through IncreasePane, and copy notifications
 * through CloseConfig. All shared state is read and written under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using NetworkTypes = PRIRORA.NetworkTypes;
using DirectData = PRIRORA.NetworkTypes.DirectData;
using ProjectLib = PRIRORA.ProjectLib;
using Severity = PRIRORA.Severity;
using TalbeVik = PRIRORA.TalbeVik;
using UtilsLib = PRIRORA.UtilsLib;

namespace Project
{
           public class SymbolSet
        {
            /// <summary>
            /// Subscribes to note changes from notesStore and to copy operations reported by
            /// FileSystemFuncs, and works out where the state and notes files live.
            /// </summary>
            public SymbolSet(Project.DialogFactory notesStore)
        {
            this.syncRoot = new object();
            this.notesStore = notesStore;
            this.notesStore.sessionPosition += new EventHandler<Project.DialogFactory.VectorOptions>(this.AttachContext);
            DirectoryInfo dataDir = Utils.BookmarkTreePaneSite.DeployDisk(Utils.BookmarkTreePaneSite.ClearTextFile, null, null, null);
            // Without a data directory, stateFile and notesPath stay null. Exit checks stateFile
            // for null, while UnregisterProcess and CleanTextFile use it directly.
            if (dataDir == null)
            {
                SymbolSet.trace.TraceEvent(TraceEventType.Error, 0, "ProjectState: Cannot create data dir");
            }
            else
            {
                this.stateFile = new FileInfo(Path.Combine(dataDir.FullName, "PrjState.xml"));
                this.notesPath = Path.Combine(dataDir.FullName, "Notes.xml");
            }

            // This is a static event, so this instance is notified of every user copy operation
            // for as long as the subscription stays in place.
            TalbeVik.FileSystem.FileSystemFuncs.UserCopyOperationEvent += new TalbeVik.FileSystem.FileSystemFuncs.FilePathsChangeHandler(this.CloseConfig);
        }
            /// <summary>
            /// The current project path, or an empty string when no project is set. Monitor.Enter
            /// with lockTaken is the same pattern a lock statement uses, and Monitor is reentrant,
            /// so methods that already hold syncRoot can read this property.
            /// </summary>
            public string DisableNode
        {
            get
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                    string path = (this.metadata != null) ? this.metadata.FullPathOnDisk : "";
                    return path;
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(this.syncRoot);
                    }
                }
            }
        }
            /// <summary>
            /// True only when there is metadata and a file exists at its FullPathOnDisk. The disk
            /// check runs while the lock is held.
            /// </summary>
            public bool ChangeMethod
        {
            get
            {
                bool lockTaken = false;
                bool exists;
                try
                {
                    System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                    exists = (this.metadata != null && File.Exists(this.metadata.FullPathOnDisk));
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(this.syncRoot);
                    }
                }

                return exists;
            }
        }
            /// <summary>
            /// The current notes, with null reported as an empty string.
            /// </summary>
            public string FindDockingPane
        {
            get
            {
                bool lockTaken = false;
                string result;
                try
                {
                    System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                    result = (this.notes ?? "");
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(this.syncRoot);
                    }
                }

                return result;
            }
        }
            /// <summary>
            /// Clears the project in memory, deletes the state file and calls the server's
            /// Background.CleanTextFile. That last call runs in a finally block, so it happens
            /// whether or not the delete succeeds.
            /// </summary>
            public void UnregisterProcess()
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                this.metadata = null;
                this.notes = "";
                try
                {
                    // metadata and notes are already cleared at this point. If the delete throws,
                    // the error is logged and rethrown, and the change event below is not raised.
                    this.stateFile.Delete();
                }
                catch (Exception ex)
                {
                    SymbolSet.trace.TraceEvent(TraceEventType.Error, 0, "ClearProjectData failed with {0}", new object[]
                    {
                        ex
                    });
                    throw;
                }
                finally
                {
                    UtilsLib.Singleton<Project.ClientResolver>.Instance.Server.Background.CleanTextFile();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
            // Raised after the lock is released, so subscribers do not run while syncRoot is held.
            // The path they receive is now empty.
            this.ToggleConnection();
        }
            /// <summary>
            /// Reloads the project state from disk. It compares the path before and after the load
            /// and raises namesList only when the path differs.
            /// </summary>
            public void Exit()
        {
            // Read under the lock; it serves only as the baseline for the change check
            // below.
            string previousPath = "";
            string currentPath = "";
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                previousPath = (this.metadata != null) ? this.metadata.FullPathOnDisk : "";
                try
                {
                    if (this.stateFile != null && this.stateFile.Exists)
                    {
                        // FileInfo caches its state, so Refresh re-reads the disk, and the inner
                        // check reflects whether the file still exists.
                        this.stateFile.Refresh();
                        if (this.stateFile.Exists)
                        {
                            this.metadata = UtilsLib.FileSerializableObject<ProjectLib.ProjectMetadata>.IncreasePane(this.stateFile.FullName);
                        }
                        else
                        {
                            this.metadata = null;
                        }

                        currentPath = ((this.metadata != null) ? this.metadata.FullPathOnDisk : "");
                        // Notes are reloaded from notesPath only when a state file was found. In
                        // the else branch the previous notes are left as they were.
                        this.notes = this.notesStore.RebuildStore(this.notesPath);
                    }
                    else
                    {
                        SymbolSet.trace.TraceEvent(TraceEventType.Information, 0, "LoadProjectInfoFromDisk: no startup project info found.");
                        this.metadata = null;
                    }

                }
                catch (Exception ex)
                {
                    SymbolSet.trace.TraceEvent(TraceEventType.Error, 0, "LoadProjectInfoFromDisk failed with {0}", new object[]
                    {
                        ex
                    });
                    // Any load failure leaves no project, so currentPath is reset to empty and a change
                    // event follows if a project was open before.
                    this.metadata = null;
                    currentPath = "";
                }

            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }
            // For example, an empty previous path and a loaded path of show.zip raise the event.
            // Loading the same path that was already open raises nothing.
            if (currentPath != previousPath)
            {
                this.ToggleConnection();
            }

        }
            /// <summary>
            /// Guards metadata, notes and saveStatus against concurrent access from event handlers
            /// and callers.
            /// </summary>
            private readonly object syncRoot;
            /// <summary>
            /// PrjState.xml in the data directory, where the current metadata is saved and from
            /// which Exit reloads it.
            /// </summary>
            private readonly System.IO.FileInfo stateFile;
            /// <summary>
            /// Null when no project is open. Its FullPathOnDisk is what DisableNode reports and
            /// what all path comparisons use.
            /// </summary>
            private ProjectLib.ProjectMetadata metadata;
            private readonly string notesPath;
            /// <summary>
            /// The last status reported through IncreasePane. CloseConfig reads it to decide
            /// whether a copied project had unsaved changes.
            /// </summary>
            private NetworkTypes.SaveStatus saveStatus;
            private readonly DialogFactory notesStore;
            /// <summary>
            /// A public delegate field, not an event. ToggleConnection invokes it with the current
            /// project path.
            /// </summary>
            public EventHandler<NetworkTypes.TextValueEventArgs> namesList;
            private string notes = "";
            private static PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("ProjectState", System.Diagnostics.SourceLevels.Error, true, false);
        /// <summary>
        /// Accepts notes only for the open project. A path comparison that is exact and
        /// case-sensitive decides which notes are stored and written to notesPath. Notes for any
        /// other archive, or any notes while no project is open, are ignored.
        /// </summary>
        private void AttachContext(object sender, Project.DialogFactory.VectorOptions args)
        {
            bool flag = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref flag);
                if (this.metadata != null && this.metadata.FullPathOnDisk == args.ZipFilePath)
                {
                    this.notes = args.Notes;
                    this.notesStore.OrderDisk(this.notesPath, this.notes);
                }

            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }
        /// <summary>
        /// Handles FileSystemFuncs copy notifications. It raises a status-bar warning when the open
        /// project's path is among the copied paths and the last save status is not Unchanged.
        /// </summary>
        private void CloseConfig(IEnumerable<string> copiedPaths)
        {
            bool flag;
            // ChangeMethod takes and releases the lock on its own. If no project file exists on
            // disk, nothing else is checked.
            if (this.ChangeMethod)
            {
                flag = false;
                try
                {
                    Monitor.Enter(this.syncRoot, ref flag);
                    // Contains uses default string equality, so the copied path must match
                    // DisableNode exactly. DisableNode re-enters syncRoot, which Monitor allows on
                    // the same thread.
                    if (copiedPaths.Contains(this.DisableNode) && this.saveStatus != NetworkTypes.SaveStatus.Unchanged)
                    {
                        StatusBar.NetworkConverterPaneSite.AttachAssistant(new NetworkTypes.WarningMsgEventArgs("The current show was copied, but the latest changes have not been saved to it.", 15));
                    }

                }
                finally
                {
                    if (flag)
                    {
                        Monitor.Exit(this.syncRoot);
                    }
                }
            }
        }
        /// <summary>
        /// Makes newMetadata the open project at path. It stamps the path into the metadata, saves
        /// it to stateFile, reloads the notes for it, and then raises namesList after the lock is
        /// released. A null path is rejected before the lock is taken.
        /// </summary>
        private void CleanTextFile(string path, ProjectLib.ProjectMetadata newMetadata)
        {
            if (path == null)
            {
                SymbolSet.trace.TraceEvent(TraceEventType.Error, 0, "SetNewProjectMetadata: null path");
                throw new Project.QueueManager("Bad Metadata path");
            }
            bool flag = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref flag);
                try
                {
                    // The passed-in metadata object itself is stored and changed, not a copy. If
                    // saving fails, it stays as the in-memory project while the error is logged
                    // and rethrown.
                    this.metadata = newMetadata;
                    this.metadata.FullPathOnDisk = path;
                    UtilsLib.FileSerializableObject<ProjectLib.ProjectMetadata>.ToggleConnection(this.metadata, this.stateFile.FullName);
                    SymbolSet.trace.TraceEvent(TraceEventType.Information, 0, "SetNewProjectMetadata: active project path is now '{0}'", new object[]
                    {
                        this.metadata.FullPathOnDisk
                    });
                    // Runs while syncRoot is held. Its calls to ChangeMethod and DisableNode
                    // re-enter the lock on the same thread.
                    this.ExtractToolbar();
                }
                catch (Exception ex)
                {
                    SymbolSet.trace.TraceEvent(TraceEventType.Error, 0, "SetNewProjectMetadata: error during metadata write: {0}", new object[]
                    {
                        ex
                    });
                    throw;
                }
                finally
                {
                    // Background.CleanTextFile is called whether or not the write succeeded.
                    UtilsLib.Singleton<Project.ClientResolver>.Instance.Server.Background.CleanTextFile();
                }

            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
            this.ToggleConnection();
        }
        /// <summary>
        /// Notifies namesList subscribers of the current project path. Any exception thrown by a
        /// handler is logged and not passed on, so callers never see it.
        /// </summary>
        private void ToggleConnection()
        {
            try
            {
                // Copying the delegate into a local means a concurrent change to the field between
                // the null check and the call cannot turn it null.
                EventHandler<NetworkTypes.TextValueEventArgs> namesList = this.namesList;
                if (namesList != null)
                {
                    namesList(this, new NetworkTypes.TextValueEventArgs(this.DisableNode));
                }

            }
            catch (Exception ex)
            {
                SymbolSet.trace.TraceEvent(TraceEventType.Error, 0, "CallProjectPathChanged failed with {0}", new object[]
                {
                    ex
                });
            }
        }
        /// <summary>
        /// Forwards only results whose State is userDataAvailable and whose ExecStatus is
        /// idInstance. All other results are ignored.
        /// </summary>
        public void UncheckAddin(object sender, Project.TreeNodeList args)
        {
            if (args.Data.State == Project.TemplateSettings.userDataAvailable && args.Data.ExecStatus == Project.ConfigCollection.idInstance)
            {
                this.DisconnectBookmark(args);
            }

        }
        /// <summary>
        /// Records the latest save status under the lock for CloseConfig to read.
        /// </summary>
        public void IncreasePane(object sender, Project.ComponentLoader args)
        {
            bool flag = false;
            try
            {
                Monitor.Enter(this.syncRoot, ref flag);
                this.saveStatus = args.CurrentSaveStatus;
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }
        /// <summary>
        /// Decides from a finished command's results whether the open project changed.
        /// </summary>
        private void DisconnectBookmark(Project.TreeNodeList args)
        {
            SymbolSet.trace.TraceEvent(TraceEventType.Information, 0, "CheckForProjectPathChange: {0}", new object[]
            {
                args
            });
            // The check compares exact types, so subclasses of these three command types do not
            // match, and any other command leaves the project untouched.
            if (args.Data.CommandType == typeof(Project.OptionsOptions) || args.Data.CommandType == typeof(Project.DatabaseToken) || args.Data.CommandType == typeof(Project.DeviceStream))
            {
                if (args.Data.ExecPhase == Project.ImageType.sessionPosition)
                {
                    // In the sessionPosition phase, a zip log entry plus an
                    // EmulatorCollectionPaneSite in the results make the entry's ZipFilePath and
                    // its metadata the new project. For example, a result holding both for
                    // show.zip opens show.zip.
                    var fileInfoList = args.Data.Result.OfType<DirectData.ZipOperationLogData>().FirstOrDefault<DirectData.ZipOperationLogData>();
                    var metaData = args.Data.Result.OfType<Project.EmulatorCollectionPaneSite>().FirstOrDefault<Project.EmulatorCollectionPaneSite>();
                    if (fileInfoList != null && metaData != null)
                    {
                        this.CleanTextFile(fileInfoList.ZipFilePath, metaData.SearchServer());
                        return;
                    }

                    // Without that pair, only a Deleted modification record clears the project.
                    // Any other result in this phase leaves it unchanged.
                    var clientModificationLogData = args.Data.Result.OfType<DirectData.ClientModificationLogData>().FirstOrDefault<DirectData.ClientModificationLogData>();
                    if (clientModificationLogData != null && clientModificationLogData.ModificationType == DirectData.Modification.Deleted)
                    {
                        this.UnregisterProcess();
                    }
                }
                else
                {
                    // In any phase other than sessionPosition, these command types always clear
                    // the project.
                    this.UnregisterProcess();
                }
            }
        }
        /// <summary>
        /// If the project file exists, it loads that project's notes from notesStore and writes
        /// them to notesPath. Otherwise it only resets the in-memory notes to an empty string and
        /// leaves the notes file unchanged.
        /// </summary>
        private void ExtractToolbar()
        {
            if (this.ChangeMethod)
            {
                this.notes = this.notesStore.SearchServer(this.DisableNode);
                this.notesStore.OrderDisk(this.notesPath, this.notes);
                return;
            }
            this.notes = "";
        }
    }
}
