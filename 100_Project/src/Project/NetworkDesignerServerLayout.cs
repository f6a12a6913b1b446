/*
 * Keeps two on-disk buffers, dataA and dataB, under a background root so that a new copy of live
 * data never overwrites the last good copy. DisableWindow works under syncLock: it writes a Saving
 * marker into the current buffer, copies the source directory's entries there, calls PrintStub on
 * the marker and then switches to the other buffer. SortReference picks the newer of the buffers
 * that hold at least one subdirectory and no Saving marker. ExitActivator wipes and recreates both
 * buffers.
 */
namespace Project
{
    using System;
    using System.IO;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.FileSystem;

    using Utils;

    /// <remarks />
    public class NetworkDesignerServerLayout
    {
        private const string SavingMarker = "Saving";
        private const string LoadingMarker = "Loading";
        /// <summary>
        /// Serialises DisableWindow and ExitActivator, so a wipe cannot run in the middle of a copy
        /// or a buffer switch.
        /// </summary>
        private readonly object syncLock = new object();
        private DirectoryInfo rootDir;
        private DirectoryInfo dataDirA;
        private DirectoryInfo dataDirB;
        private DirectoryInfo currentDir;
        /// <summary>
        /// Starts at DataA, the enum default, which matches currentDir being set to dataDirA in
        /// Init. DisableWindow changes the two fields together.
        /// </summary>
        private NetworkDesignerServerLayout.ActiveBuffer activeBuffer;
        private ActivatorTokenServerLayout saveMarker;

        /// <remarks />
        public NetworkDesignerServerLayout()
        {
            this.Init();
        }

        private enum ActiveBuffer
        {
            DataA, 
            DataB
        }

    
        private static readonly SeverityTraceSource BackgroundTrace = new SeverityTraceSource("ProjectBackground", System.Diagnostics.SourceLevels.Warning, true, false);

    
        /// <remarks />
        public void DisableWindow(string sourceDir)
        {
            try
            {
                lock (this.syncLock)
                {
                    // The enumeration is lazy and is only read when ToList runs inside the
                    // CopyFiles call, after the marker has been written.
                    var activeDir = new DirectoryInfo(sourceDir);
                    var contents = activeDir.EnumerateFileSystemInfos();
                    
                    // While a Saving marker file exists, IsSaveComplete reports the buffer as
                    // incomplete, so SortReference skips a buffer whose copy was interrupted.
                    this.saveMarker.DeployIcon(Path.Combine(this.currentDir.FullName, SavingMarker));

                    FileSystemFuncs.CopyFiles(contents.Select(GetFullName).ToList(), this.currentDir.FullName, (WriteMode)1);

                    this.saveMarker.PrintStub(Path.Combine(this.currentDir.FullName, SavingMarker));
                    // The switch happens only after the copy, so the next save overwrites the
                    // older buffer. If the copy throws, the switch is skipped and the next call
                    // writes to the same buffer again.
                    if (this.activeBuffer == ActiveBuffer.DataA)
                    {                        
                        this.currentDir = this.dataDirB;
                        this.activeBuffer = ActiveBuffer.DataB;
                    }
                    else
                    {
                        this.currentDir = this.dataDirA;
                        this.activeBuffer = ActiveBuffer.DataA;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is traced and then rethrown, so callers still see it.
                BackgroundTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CopyToBackground failed with exception: {0}", e);
                throw;
            }
        }

        /// <remarks />
        public void ExitActivator()
        {
            lock (this.syncLock)
            {
                try
                {
                    // Refresh updates the cached Exists values before they are tested.
                    this.dataDirA.Refresh();
                    this.dataDirB.Refresh();

                    if (this.dataDirA.Exists)
                    {
                        // CloseFunction deletes and recreates the directory, so the Create calls
                        // below matter only for a buffer that was missing.
                        NodeSettingsServerLayout.CloseFunction(this.dataDirA.FullName);
                    }

                    if (this.dataDirB.Exists)
                    {
                        NodeSettingsServerLayout.CloseFunction(this.dataDirB.FullName);
                    }

                    this.dataDirA.Create();
                    this.dataDirB.Create();
                }
                catch (Exception e)
                {
                    // Unlike DisableWindow, this method traces failures and swallows them.
                    // currentDir and activeBuffer are left unchanged.
                    BackgroundTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ClearBackgroundData failed with {0}", e);
                }
            }
        }

        /// <remarks />
        public DirectoryInfo SortReference()
        {
            DirectoryInfo saveDir = null;
            try
            {
                // Starting at DateTime.MinValue lets a valid dataB win when dataA is not valid.
                // Because dataB must be strictly later, a valid dataA wins ties: A and B both at
                // 10:00 gives A, while B at 10:05 gives B. If neither buffer is valid the result
                // is null.
                DateTime lastWriteTime = DateTime.MinValue;
                this.dataDirA.Refresh();
                this.dataDirB.Refresh();
                if (this.IsValidBackgroundData(this.dataDirA.FullName))
                {
                    lastWriteTime = this.dataDirA.LastWriteTime;
                    saveDir = this.dataDirA;
                }

                if (this.IsValidBackgroundData(this.dataDirB.FullName))
                {
                    if (this.dataDirB.LastWriteTime > lastWriteTime)
                    {
                        saveDir = this.dataDirB;
                    }
                }
            }
            catch (Exception e)
            {
                BackgroundTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetLastSavedDir failed with {0}", e);
                saveDir = null;
            }

            return saveDir;
        }

        private void Init()
        {
            try
            {
                // Any failure here is traced and rethrown, which makes the constructor fail.
                this.rootDir = PathDictionaryServerLayout.SearchToolbar(PathDictionaryServerLayout.ReplaceDisk);

                this.dataDirA = new DirectoryInfo(Path.Combine(this.rootDir.FullName, "dataA"));
                // DirectoryInfo.Create leaves an existing buffer and its contents in place, so
                // saved data survives a restart.
                this.dataDirA.Create();

                this.dataDirB = new DirectoryInfo(Path.Combine(this.rootDir.FullName, "dataB"));
                this.dataDirB.Create();

                this.currentDir = this.dataDirA;
                this.saveMarker = new ActivatorTokenServerLayout();
            }
            catch (Exception e)
            {
                BackgroundTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Init: Cannot create background directories. exception: {0}", e);
                throw;
            }
        }

        private bool IsValidBackgroundData(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    BackgroundTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ValidBackgroundData cannot find '{0}'", directory);
                    return false;
                }

                // A buffer counts as saved data only if it holds at least one subdirectory and has
                // no Saving marker; loose files alone are not enough.
                return Directory.GetDirectories(directory).Length > 0 && this.IsSaveComplete(directory);
            }
            catch (Exception e)
            {
                BackgroundTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ValidBackgroundData exception {0}", e);
                return false;
            }
        }

        private bool IsSaveComplete(string directory)
        {
            return !File.Exists(Path.Combine(directory, SavingMarker));
        }

        /// <summary>
        /// Method-group helper for the Select call in DisableWindow.
        /// </summary>
        private static string GetFullName(FileSystemInfo item)
        {
            return item.FullName;
        }
    }
}
