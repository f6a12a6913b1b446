namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;
    using Utils;
    
    /// <summary>
    /// Represents a background handler for the project system.
    /// </summary>
    public class GroupStack
    {
        /// <summary>
        /// The trace source for background global diagnostics
        /// </summary>
        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("ProjectBackground", SourceLevels.Warning, true, false);

        /// <summary>
        /// Name of the marker file present while a save is in progress
        /// </summary>
        private const string SavingFileName = "Saving";

        /// <summary>
        /// Name of the loading marker file
        /// </summary>
        private const string LoadingFileName = "Loading";

        /// <summary>
        /// Synchronize save/load operations (only one can occur at a time)
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// The base background directory
        /// </summary>
        private DirectoryInfo baseDirectory;

        /// <summary>
        /// The first background save directory
        /// </summary>
        private DirectoryInfo firstDirectory;

        /// <summary>
        /// The second background save directory
        /// </summary>
        private DirectoryInfo secondDirectory;

        /// <summary>
        /// The current active background save directory
        /// </summary>
        private DirectoryInfo activeDirectory;
        
        /// <summary>
        /// Which background save directory is currently active
        /// </summary>
        private Slot activeSlot;

        /// <summary>
        /// Writes and removes the marker file of a background directory
        /// </summary>
        private DialogCollection markerFiles;

        /// <summary>
        /// Initializes a new instance of the GroupStack class.
        /// </summary>
        public GroupStack()
        {
            // Create the background directories if they do not exist
            this.Initialize();
        }

        /// <summary>
        /// Gets the current active background save location.
        /// </summary>
        public DirectoryInfo SaveStub
        {
            get
            {
                lock (this.syncRoot)
                {
                    // Read under the lock so a caller never sees the directory part way through a
                    // toggle in SortVector.
                    return this.activeDirectory;
                }
            }
        }

        /// <summary>
        /// Indicates if the valid background data exists
        /// </summary>
        /// <returns> True if valid background data exists </returns>
        public bool ReplaceToolbar()
        {
            try
            {
                // True if either folder holds a complete save; any error counts as no valid data
                // rather than being thrown.
                return this.IsValidBackgroundData(this.firstDirectory.FullName) ||
                    this.IsValidBackgroundData(this.secondDirectory.FullName);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the current project to the active background directory
        /// </summary>
        /// <param name="queryID"> Project to copy </param>
        public void SortVector(string queryID)
        {
            try
            {
                // Copy selected project
                DirectoryInfo dirInfo = new DirectoryInfo(queryID);
                // The source folder is listed before the lock is taken, so a missing folder fails
                // without touching the background folders.
                IEnumerable<FileSystemInfo> files = dirInfo.EnumerateFileSystemInfos();

                // We're going to be messing with background data.. have to synchronize
                lock (this.syncRoot)
                {
                    // The marker goes in first, so a save that is cut short leaves the folder
                    // marked and IsValidBackgroundData rejects it.
                    this.markerFiles.PublishClient(Path.Combine(
                                this.activeDirectory.FullName, SavingFileName));

                    // Existing files are overwritten, and files already in the folder that are not
                    // in the source stay where they are.
                    FileSystemFuncs.CopyFiles(
                        files.Select(fileSystemInfo => fileSystemInfo.FullName).ToList(),
                        this.activeDirectory.FullName,
                        WriteMode.OverWrite,
                        null);

                    // The marker is removed only after the copy has finished; if the copy throws,
                    // the marker stays and the folders do not toggle.
                    this.markerFiles.BatchBuildTemplate(Path.Combine(
                                this.activeDirectory.FullName, SavingFileName));

                    // Toggle
                    if (this.activeSlot == Slot.First)
                    {
                        // The slots alternate, so the next save goes to the other folder and the
                        // last complete save is left intact while it is written.
                        this.activeDirectory = this.secondDirectory;
                        this.activeSlot = Slot.Second;
                    }
                    else 
                    {
                        this.activeDirectory = this.firstDirectory;
                        this.activeSlot = Slot.First;
                    }
                }
            }
            catch (Exception ex)
            {
                GroupStack.traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "CopyToBackground failed with exception: {0}", ex);
                // The error is logged and then rethrown, so the caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Clears the background directories
        /// </summary>
        public void ClearPlugin()
        {
            // Synchronize at beginning and end of this method
            lock (this.syncRoot)
            {
                try
                {
                    // Refresh makes Exists reflect the disk now rather than a cached earlier
                    // state.
                    this.firstDirectory.Refresh();
                    this.secondDirectory.Refresh();

                    if (this.firstDirectory.Exists)
                    {
                        StoreEventArgs.ExtractToolbar(this.firstDirectory.FullName);
                    }

                    if (this.secondDirectory.Exists) 
                    {
                        StoreEventArgs.ExtractToolbar(this.secondDirectory.FullName);
                    }

                    // Both folders are recreated empty, so SortVector and later checks always find
                    // them in place.
                    this.firstDirectory.Create();
                    this.secondDirectory.Create();
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so a failed clear can leave one or both
                    // folders missing.
                    GroupStack.traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "ClearBackgroundData failed with {0}", ex);
                }
            }
        }

        /// <summary>
        /// Gives the last write time of the last background save
        /// </summary>
        /// <returns> The date of the last save </returns>
        private DateTime GetLastSaveTime()
        {
            // A null directory means no valid save, which is reported as DateTime.MinValue.
            DirectoryInfo dir = this.ExtractTextFile();

            if (dir == null)
            {
                return DateTime.MinValue;
            }

            return dir.LastWriteTime;
        }

        /// <summary>
        /// Gives last background save location
        /// </summary>
        /// <returns> The last background save location </returns>
        public DirectoryInfo ExtractTextFile()
        {
            DirectoryInfo lastDir = null;

            try
            {
                // MinValue as the starting point lets any valid folder win the comparison below.
                DateTime lastSave = DateTime.MinValue;

                this.firstDirectory.Refresh();
                this.secondDirectory.Refresh();

                // Folders that are empty or still carry the saving marker are skipped.
                if (this.IsValidBackgroundData(this.firstDirectory.FullName))
                {
                    lastSave = this.firstDirectory.LastWriteTime;
                    lastDir = this.firstDirectory;
                }

                // With equal write times the first folder is kept, because the comparison is
                // strict.
                if (this.IsValidBackgroundData(this.secondDirectory.FullName) &&
                    this.secondDirectory.LastWriteTime > lastSave)
                {
                    lastDir = this.secondDirectory;
                }
            }
            catch (Exception ex)
            {
                GroupStack.traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "GetLastSavedDir failed with {0}", ex);

                // Any failure is reported as no save found instead of passing the exception on.
                lastDir = null;
            }

            return lastDir;
        }

        /// <summary>
        /// Initializes this class
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Only the base folder comes from outside; the two save folders are fixed
                // subfolders of it.
                this.baseDirectory = BitmapEventArgsAspectToken.ConnectPlugin (
                        BitmapEventArgsAspectToken.ListPane, null, null, null);

                this.firstDirectory
                    = new DirectoryInfo(Path.Combine(this.baseDirectory.FullName, "dataA"));
                this.firstDirectory.Create();

                this.secondDirectory
                    = new DirectoryInfo(Path.Combine(this.baseDirectory.FullName, "dataB"));
                this.secondDirectory.Create();

                // Saving starts in the first folder; activeSlot keeps its default of First, so it
                // matches.
                this.activeDirectory = this.firstDirectory;

                markerFiles = new DialogCollection();
            }
            catch (Exception ex)
            {
                GroupStack.traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "Init: Cannot create background directories. exception: {0}", ex);
                // Rethrown so the constructor fails rather than leaving an instance with folders
                // that are not set.
                throw;
            }
        }

        /// <summary>
        /// Indicates if the specified background directory is valid
        /// </summary>
        /// <param name="directory"> Background directory to check for validity </param>
        /// <returns> True if the specified directory is a valid background directory </returns>
        private bool IsValidBackgroundData(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    GroupStack.traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "ValidBackgroundData cannot find '{0}'", directory);

                    return false;
                }

                // A folder is valid only if it has at least one subfolder and no saving marker;
                // folders with loose files alone do not count.
                return (Directory.GetDirectories(directory).Length > 0) &&
                    this.IsNotBeingSaved(directory);
            }
            catch (Exception ex)
            {
                GroupStack.traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "ValidBackgroundData exception {0}", ex);

                return false;
            }
        }

        /// <summary>
        /// Determines if the specified background directory is not being saved to
        /// </summary>
        /// <param name="directory"> Background directory </param>
        /// <returns> True if the specified directory has no save in progress </returns>
        private bool IsNotBeingSaved(string directory)
        {
            return !File.Exists(Path.Combine(directory, GroupStack.SavingFileName));
        }

        /// <summary>
        /// Background save directory selector
        /// </summary>
        private enum Slot
        {
            /// <summary>
            /// First background directory
            /// </summary>
            First,

            /// <summary>
            /// Second background directory
            /// </summary>
            Second
        }
    }
}
