/*
 * Keeps two alternating save areas under the project background folder and copies saved data into
 * one area at a time. CopyBackground writes into the area in use with a marker set around the
 * copy, then switches to the other area. If the copy throws, the marker is not removed and the
 * area is not switched. An area counts as valid when it holds at least one subdirectory and no
 * marker file. GetLastSavedDir picks the newer valid area, and CopyLatestBackgroundToTemp copies
 * that area into the project temp folder. CopyBackground, ClearBackgroundData and LatestDisk
 * serialize on one lock.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    public class BackgroundData
    {
        /// <summary>
        /// Name of the marker placed inside an area during a copy; DirContainMarker treats an area
        /// holding a file of this name as invalid.
        /// </summary>
        private const string BackgroundFolderName = "Saving";
        /// <summary>
        /// Subfolder names of the two areas under the top background directory.
        /// </summary>
        private const string AreaADatName = "dataA";
        private const string AreaBDatName = "dataB";

        private DirectoryInfo TopDir;
        private DirectoryInfo BackgroundDirA;
        private DirectoryInfo BackgroundDirB;
        /// <summary>
        /// Area the next CopyBackground writes into; it starts at area A and flips after each
        /// completed copy.
        /// </summary>
        private DirectoryInfo InUseDir;
        /// <summary>
        /// Tracks which area InUseDir points to; its default value A matches the start value set in
        /// Init.
        /// </summary>
        private Area _currentDir;
        /// <summary>
        /// Sets and removes the marker around a copy.
        /// </summary>
        private FlagFile DiskData;

        /// <summary>
        /// Serializes CopyBackground, ClearBackgroundData and LatestDisk; CanWrite and
        /// GetLastSavedDir read the areas without it.
        /// </summary>
        private readonly object _dataLock = new object();

        /// <summary>
        /// Creates the directories at once; Init rethrows any failure, so construction fails
        /// instead of leaving an object without areas.
        /// </summary>
        public BackgroundData()
        {
            Init();
        }
        private static readonly PRIRORA.Severity.SeverityTraceSource Tracer =
            new PRIRORA.Severity.SeverityTraceSource("ProjectBackground", SourceLevels.Warning, true, false);

        /// <summary>
        /// Returns the area the next copy writes to, read under the same lock as CopyBackground, so
        /// a running copy finishes and switches first.
        /// </summary>
        public DirectoryInfo LatestDisk
        {
            get
            {
                bool spanEvent = false;
                try
                {
                    // spanEvent becomes true only once the lock is held, so the finally block
                    // releases only a lock actually taken.
                    System.Threading.Monitor.Enter(_dataLock, ref spanEvent);
                    return InUseDir;
                }
                finally
                {
                    if (spanEvent)
                    {
                        System.Threading.Monitor.Exit(_dataLock);
                    }
                }
            }
        }

        #region Public methods

        /// <summary>
        /// True when either area holds valid data; any exception while checking yields false.
        /// </summary>
        public bool CanWrite()
        {
            try
            {
                return ValidBackgroundData(BackgroundDirA.FullName) || ValidBackgroundData(BackgroundDirB.FullName);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies every top-level entry of srcDir into the area in use, overwriting existing files,
        /// then flips to the other area; any exception is traced and rethrown.
        /// </summary>
        public void CopyBackground(string srcDir)
        {
            try
            {
                bool spanEvent = false;
                try
                {
                    System.Threading.Monitor.Enter(_dataLock, ref spanEvent);
                    DirectoryInfo source = new DirectoryInfo(srcDir);
                    var sourceItems = source.EnumerateFileSystemInfos();
                    DiskData.SetFlagFile(Path.Combine(InUseDir.FullName, BackgroundFolderName));
#pragma warning disable 612
                    FileSystemFuncs.CopyFiles(sourceItems.Select(c => c.FullName).ToList(), InUseDir.FullName,
#pragma warning restore 612
                        WriteMode.ForceOverwrite, null);
                    DiskData.DeleteFlagFile(Path.Combine(InUseDir.FullName, BackgroundFolderName));
                    // Flipping only after a full copy sends the next save to the other area and
                    // leaves the area just written as the newest.
                    if (_currentDir == Area.A)
                    {
                        InUseDir = BackgroundDirB;
                        _currentDir = Area.B;
                    }
                    else
                    {
                        InUseDir = BackgroundDirA;
                        _currentDir = Area.A;
                    }
                }
                finally
                {
                    if (spanEvent)
                    {
                        System.Threading.Monitor.Exit(_dataLock);
                    }
                }
            }
            catch (System.Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "CopyToBackground failed with exception: {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Empties both existing areas and recreates them; errors are traced and swallowed, so
        /// callers get no signal of failure.
        /// </summary>
        public void ClearBackgroundData()
        {
            bool spanEvent = false;
            try
            {
                System.Threading.Monitor.Enter(_dataLock, ref spanEvent);
                try
                {
                    // Refresh so Exists reflects the disk now rather than state cached by an
                    // earlier read.
                    BackgroundDirA.Refresh();
                    BackgroundDirB.Refresh();
                    if (BackgroundDirA.Exists)
                    {
                        Server.CleanTempDir(BackgroundDirA.FullName);
                    }
                    if (BackgroundDirB.Exists)
                    {
                        Server.CleanTempDir(BackgroundDirB.FullName);
                    }
                    // Recreating both means later copies and validity checks find the folders
                    // present.
                    BackgroundDirA.Create();
                    BackgroundDirB.Create();
                }
                catch (System.Exception e)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "ClearBackgroundData failed with {0}", e);
                }
            }
            finally
            {
                if (spanEvent)
                {
                    System.Threading.Monitor.Exit(_dataLock);
                }
            }
        }

        /// <summary>
        /// Copies the latest valid background area into the project temp folder, so the server
        /// starts from the data of its last background save. Does nothing when no area is valid.
        /// </summary>
        public void CopyLatestBackgroundToTemp()
        {
            DirectoryInfo latest = GetLastSavedDir();
            if (latest == null)
            {
                return;
            }
            // Makes sure the target folder exists before copying into it.
            Directory.CreateDirectory(SystemFilePaths.ProjectTempDir);
            FileSystemFuncs.CopyFiles(latest.EnumerateFileSystemInfos().Select(c => c.FullName).ToList(), SystemFilePaths.ProjectTempDir,
                WriteMode.ForceOverwrite, null);
        }

        /// <summary>
        /// Returns the valid area with the newer last write time, or null if neither is valid or a
        /// check throws. A wins ties: with A at 10:00 and B at 10:05 B is returned, with equal
        /// times A is kept.
        /// </summary>
        public DirectoryInfo GetLastSavedDir()
        {
            DirectoryInfo lastSaved = null;
            try
            {
                System.DateTime lastWrite = System.DateTime.MinValue;
                BackgroundDirA.Refresh();
                BackgroundDirB.Refresh();
                if (ValidBackgroundData(BackgroundDirA.FullName))
                {
                    lastWrite = BackgroundDirA.LastWriteTime;
                    lastSaved = BackgroundDirA;
                }
                if (ValidBackgroundData(BackgroundDirB.FullName) && BackgroundDirB.LastWriteTime > lastWrite)
                {
                    lastSaved = BackgroundDirB;
                }
            }
            catch (System.Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "GetLastSavedDir failed with {0}", e);
                lastSaved = null;
            }
            return lastSaved;
        }
        
        #endregion

        #region Private methods

        /// <summary>
        /// MinValue stands for no valid save.
        /// </summary>
        private System.DateTime GetLastSavedTime()
        {
            DirectoryInfo lastSaved = GetLastSavedDir();
            if (lastSaved == null)
            {
                return System.DateTime.MinValue;
            }
            return lastSaved.LastWriteTime;
        }

        #region Init

        /// <summary>
        /// CreateDirectory and Create leave existing folders and their contents in place, so a
        /// restart finds earlier saves; InUseDir starts at A.
        /// </summary>
        private void Init()
        {
            try
            {
                TopDir = Directory.CreateDirectory(SystemFilePaths.ProjectBackgroundDir);
                BackgroundDirA = new DirectoryInfo(Path.Combine(TopDir.FullName, AreaADatName));
                BackgroundDirA.Create();
                BackgroundDirB = new DirectoryInfo(Path.Combine(TopDir.FullName, AreaBDatName));
                BackgroundDirB.Create();
                InUseDir = BackgroundDirA;
                DiskData = new FlagFile();
            }
            catch (System.Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Init: Cannot create background directories. exception: {0}", e);
                throw;
            }
        }

        #endregion

        #region Validity checks
        /// <summary>
        /// Valid means the folder exists, contains at least one subdirectory and has no marker
        /// file; a missing folder or any exception counts as invalid and is traced.
        /// </summary>
        private bool ValidBackgroundData(string dir)
        {
            try
            {
                if (!Directory.Exists(dir))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "ValidBackgroundData cannot find '{0}'", dir);
                    return false;
                }
                return Directory.GetDirectories(dir).Length > 0 && DirContainMarker(dir);
            }
            catch (System.Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "ValidBackgroundData exception {0}", e);
                return false;
            }
        }

        /// <summary>
        /// True when no file with the marker name exists in the folder.
        /// </summary>
        private bool DirContainMarker(string dir)
        {
            return !System.IO.File.Exists(Path.Combine(dir, BackgroundFolderName));
        }
        #endregion
        #endregion


        #region Private types
        private enum Area
        {
            A = 0,
            B = 1
        }
        #endregion
    }
}
