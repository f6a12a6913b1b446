using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Diagnostics;
using Ionic.Zip;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// Implements various file system related functions.
    /// </summary>
    public static class FileSystemFuncs
    {
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource(nameof(FileSystemFuncs), SourceLevels.Information);

        #region File System Events

        public delegate void FilePathsChangeHandler(IEnumerable<string> filePaths);

        private static FilePathsChangeHandler _userCopyOperationEvent;

        /// <summary>
        /// Static event to indicate that user copy operation complete. Allows UI to refresh views etc.
        /// </summary>
        public static event FilePathsChangeHandler UserCopyOperationEvent
        {
            // Lock-free add: read the delegate, build the combined one, and publish it only if the
            // field still holds the one read; if another thread changed it meanwhile,
            // CompareExchange returns that newer value and the loop retries from it, so no
            // concurrent subscription is lost.
            add
            {
                // thread-safe add
                FilePathsChangeHandler prev;
                FilePathsChangeHandler subsequent = _userCopyOperationEvent;
                do
                {
                    prev = subsequent;
                    FilePathsChangeHandler next = (FilePathsChangeHandler)Delegate.Combine(prev, value);
                    subsequent = System.Threading.Interlocked.CompareExchange(ref _userCopyOperationEvent, next, prev);
                } while (subsequent != prev);
            }
            // Same compare-and-swap retry as add; removing a handler that was never added leaves
            // the delegate unchanged and the loop ends after one pass.
            remove
            {
                // thread-safe remove
                FilePathsChangeHandler prev;
                FilePathsChangeHandler subsequent = _userCopyOperationEvent;
                do
                {
                    prev = subsequent;
                    FilePathsChangeHandler next = (FilePathsChangeHandler)Delegate.Remove(prev, value);
                    subsequent = System.Threading.Interlocked.CompareExchange(ref _userCopyOperationEvent, next, prev);
                } while (subsequent != prev);
            }
        }

        #endregion

        private const int CopyBufferBytes = 65536;
        private static readonly DiskManager DiskManagerInstance = new DiskManager();

        /// <summary>
        /// Gets the current directory contents as convert list of DirItem nodes.
        /// </summary>
        public static List<DirItem> GetDirContents(LimitDirInfo limitDirInf, IEnumerable<string> searchFilters = null)
        {
            try
            {
                var subDirs = GetSubDirItems(limitDirInf.CurPos);
                var files = GetFileItems(limitDirInf.CurPos, searchFilters);
                List<DirItem> dirItems = subDirs.Concat(files).ToList();
                // The browse limit is applied after MakeDirItemUIInfo has set each item's own root
                // as its limit, so the caller's limit is the one that stays.
                dirItems.ForEach(item => item.UpdateBrowseLimit(limitDirInf.Limit.FullName));
                return dirItems;
            }
            catch (Exception e)
            {
                string currentPath = limitDirInf.CurPos == null ? "NULL" : limitDirInf.CurPos.FullName;
                Logger.TraceEvent(TraceEventType.Error, 0, "GetDirContents: dir '{0}' exception {1}", currentPath, e);
                throw new FileOpException($"Error when reading directory '{GetBaseName(currentPath)}': {e.Message}", e);
            }
        }

        /// <summary>
        /// Gets file info as DirItem (with user info) from FileInfo object.
        /// </summary>
        public static DirItem GetDirItem(FileInfo fileInf)
        {
            var dirItem = new DirItem(fileInf);
            MakeDirItemUIInfo(dirItem);   // add UI info (e.g. drive name etc)
            return dirItem;
        }

        /// <summary>
        /// Gets file info as DirItem (with user info) from DirInfo object.
        /// </summary>
        public static DirItem GetDirItem(DirectoryInfo dirInf)
        {
            var dirItem = new DirItem(dirInf);
            MakeDirItemUIInfo(dirItem);   // add UI info (e.g. drive name etc)
            return dirItem;
        }

        private static IEnumerable<DirItem> GetFileItems(DirectoryInfo dirPath, IEnumerable<string> searchFilters)
        {
            List<FileInfo> files;
            if (searchFilters == null)
            {
                files = dirPath.GetFiles().ToList();
            }
            else
            {
                files = new List<FileInfo>();
                foreach (string searchPattern in searchFilters)
                {
                    files.AddRange(dirPath.GetFiles(searchPattern));
                }
            }
            // Names starting with a dot are hidden from the listing, matching the folder filter.
            // Overlapping search patterns can add the same file more than once.
            files = files.Where(file => !file.Name.StartsWith(".")).ToList();
            return files.Select(file => GetDirItem(file))
                        .OrderBy(item => item.ItemName, PRIRORA.UtilsLib.NaturalSortComparer.Ascending);
        }

        private static IEnumerable<DirItem> GetSubDirItems(DirectoryInfo dirPath)
        {
            return dirPath.GetDirectories().Where(subDir => !subDir.Name.StartsWith("."))
                          .Select(subDir => GetDirItem(subDir))
                          .OrderBy(item => item.ItemName, PRIRORA.UtilsLib.NaturalSortComparer.Ascending);
        }

        private static void MakeDirItemUIInfo(DirItem item)
        {
            try
            {
                item.UIPath = DiskManagerInstance.GetUserPath(item.ItemFullPath);                   // calculate UI path for display
                item.UIDriveName = DiskManagerInstance.GetDriveUserName(item.ItemFullPath);         // calculate UI drive for display
                item.UpdateBrowseLimit(item.ItemRoot);                                              // set browse limit and determine UI path mode
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "MakeDirItemUIInfo: exception {0}", e);
                throw;  // rethrow
            }
        }

        // property Disk Manager

        public static DiskManager DiskMgr => DiskManagerInstance;

        /// <summary>
        /// Navigates up the directory tree if within the defined browsing limits.
        /// Expects normalised LimitDirInfo (as returned by GetNormalisedPath method).
        /// </summary>
        public static LimitDirInfo AscendBrowseDir(LimitDirInfo limitDirInf)
        {
            try
            {
                // Nothing changes when there is no parent, as at a drive root, or when either
                // folder has vanished, so the caller gets back the same object.
                if (limitDirInf.CurPos.Parent == null || !limitDirInf.CurPos.Exists || !limitDirInf.Limit.Exists)
                {
                    return limitDirInf;         // no change - no parent (as at project level) or either dir not exists
                }

                // check if already at limit (do not go above)
                if (limitDirInf.CurPos.FullName != limitDirInf.Limit.FullName)
                {
                    limitDirInf.CurPos = limitDirInf.CurPos.Parent;
                }
                return limitDirInf;
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "AscendBrowseDir: dir '{0}' exception {1}", limitDirInf.CurPos == null ? "NULL" : limitDirInf.CurPos.FullName, e);
                return null;
            }
        }

        /// <summary>
        /// Attempts to set the current browser display using specified directory. If createDir is true and an error occurs
        /// trying to navigate, then the specified directory is created.
        /// </summary>
        /// <param name="curLimitDirInf">The current state containing the Limit directory and CurPos directory</param>
        /// <param name="newDirPath">Directory to navigate to</param>
        /// <param name="createDir">Flag indicating whether to create new directory as defined in newDirPath</param>
        /// <returns>LimitDirInfo containing updated current position or null if error occurred.</returns>
        public static LimitDirInfo ChangeBrowseDir(LimitDirInfo curLimitDirInf, string newDirPath, bool createDir = false)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "ChangeBrowseDir called with new='{0}' current='{1}'", newDirPath, curLimitDirInf.CurPos == null ? "NULL" : curLimitDirInf.CurPos.FullName);
            try
            {
                // check limits
                if (curLimitDirInf.Limit.Parent != null && CheckPathIsRooted(newDirPath, curLimitDirInf.Limit.Parent.FullName))
                {
                    // goes outside limits - do not change
                    return curLimitDirInf;
                }

                var dir = new DirectoryInfo(newDirPath);
                var file = new FileInfo(newDirPath);

                // A file path is ignored so that the current position always stays a folder.
                if (file.Exists)
                {
                    // fail silently, do nothing
                    return curLimitDirInf;  // no change
                }

                if (!dir.Exists)
                {
                    if (createDir)
                    {
                        dir.Create();
                        curLimitDirInf.CurPos = dir;
                    }
                    // else - ignore dir as not exists and not create
                }
                else
                {
                    curLimitDirInf.CurPos = dir;
                }
            }
            catch (Exception e)
            {
                string cur = curLimitDirInf.CurPos == null ? "NULL" : curLimitDirInf.CurPos.FullName;
                Logger.TraceEvent(TraceEventType.Error, 0, "ChangeBrowseDir: cur '{0}' new '{1}' exception {2}", cur, newDirPath, e);
                throw new FileOpException($"Error when changing directory: cur '{GetBaseName(cur)}' new '{GetBaseName(newDirPath)}': {e.Message}", e);
            }

            // return same object indicating state possibly changed
            return curLimitDirInf;
        }

        /// <summary>
        /// Creates a new structure LimitDirInfo to cater for change drive button press.
        /// </summary>
        public static LimitDirInfo ChangeBrowseDrive(string driveName, string rootDir)
        {
            try
            {
                if (!DiskIsReady(driveName))
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "ChangeBrowseDrive: Disk '{0}' is not available", driveName);
                    throw new FileOpException($"Disk '{driveName}' is not available");
                }

                // Only the first character is used as the drive letter, so "D:\proj" and "D" both
                // mean drive D; an empty string throws IndexOutOfRangeException, which is caught
                // here but not in DiskIsReady.
                var diskInfo = new DriveInfo(driveName[0].ToString(CultureInfo.InvariantCulture));
                // diskInfo.Name contains the full drive name C:\ or D:\ etc

                var limitDirInfo = new LimitDirInfo(diskInfo.Name, rootDir);
                if (!limitDirInfo.Limit.Exists)
                {
                    limitDirInfo.Limit.Create();
                    // Refresh is needed because Exists is cached on the instance and would stay
                    // false after Create.
                    limitDirInfo.Limit.Refresh();
                }

                return limitDirInfo;    // contains valid directory info for limit dir and cur pos dir
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "ChangeBrowseDrive: driveName '{0}' rootDir '{1}' exception {2}", driveName, rootDir, e);
                return null;
            }
        }

        #region File System Utilities Functions


        /// <summary>
        /// Determines whether a drive is current and available.
        /// </summary>
        /// <param name="diskName">The drive being examined.</param>
        /// <returns>Yes or No.</returns>
        public static bool DiskIsReady(string diskName)
        {
            var diskInfo = new DriveInfo(diskName[0].ToString(CultureInfo.InvariantCulture));
            return diskInfo.IsReady;
        }

        /// <summary>
        /// Determines whether a path is valid and path exists
        /// </summary>
        public static bool PathExists(string path)
        {
            return IsValidDir(path) || IsValidFile(path);
        }

        public static bool IsValidFile(string path)
        {
            try
            {
                return new FileInfo(path).Exists;

            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "IsValidFile: exception {0}", e);
                return false;
            }
        }

        public static bool IsValidDir(string path)
        {
            try
            {
                return new DirectoryInfo(path).Exists;
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "IsValidDir: exception {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Copies a file or directory from source path to destination directory using specified options.
        /// </summary>
        /// <param name="sourcePath">Source path can be directory or file</param>
        /// <param name="destDir">Destination directory (must exist or else exception)</param>
        /// <param name="mode">Write mode specifying overwrite or no overwrite</param>
        /// <param name="extensionFilter">Filter containing list of extension names that should be copied or if null - no filter applied, all extensions apply.</param>
        /// <returns>true if success - path copied/created.</returns>
        public static bool CopyFileOrDirectory(string sourcePath, string destDir, WriteMode mode = WriteMode.NoOverWrite, IEnumerable<string> extensionFilter = null)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "CopyFileOrDirectory called with src '{0}' dest '{1}'", sourcePath, destDir);

            bool sourceIsDir = Directory.Exists(sourcePath);
            bool sourceIsFile = File.Exists(sourcePath);
            if (!sourceIsDir && !sourceIsFile)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CopyFileOrDirectory: Invalid source path for copy '{0}'", sourcePath);
                throw new FileOpException($"Invalid source path for copy '{GetBaseName(sourcePath)}'");
            }

            if (!Directory.Exists(destDir))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CopyFileOrDirectory: Invalid destination directory for copy '{0}'", destDir);
                throw new FileOpException($"Invalid directory for copy '{GetBaseName(destDir)}'");
            }

            // Both paths get a trailing separator before the prefix test so that a destination of
            // "C:\data2" is not taken as inside a source of "C:\data", while "C:\data\sub" is. The
            // test is ordinal and case-sensitive.
            if ((Path.GetFullPath(destDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)
                .StartsWith(Path.GetFullPath(sourcePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CopyFileOrDirectory: Cannot copy directory '{0}' to a subdir of itself '{1}'", sourcePath, destDir);
                throw new FileOpException($"Cannot copy a directory '{GetBaseName(sourcePath)}' to a subdir of itself '{GetBaseName(destDir)}'");
            }

            // This comparison is an exact string match of the full paths, so paths that differ
            // only in letter case are not caught here.
            if (Equals(Path.GetFullPath(destDir), Path.GetFullPath(sourcePath)))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CopyFileOrDirectory: Cannot copy a directory/file '{0}' onto itself", sourcePath);
                throw new FileOpException($"Cannot copy a directory/file '{GetBaseName(sourcePath)}' onto itself");
            }

            // finally attempt the copy
            if (sourceIsDir)
            {
                return CopyDirectory(sourcePath, destDir, true, mode, extensionFilter);
            }
            return CopyFile(sourcePath, destDir, mode, extensionFilter);
        }

        private static bool CopyFile(string sourcePath, string destDir, WriteMode writeMode, IEnumerable<string> extensionFilter = null)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "CopyFile called with src '{0}' dest '{1}'", sourcePath, destDir);
            if (extensionFilter != null && !extensionFilter.Any(sourcePath.EndsWith))
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, "CopyFile: not copying '{0}' as extension is filtered.", sourcePath);
                return false; // not copied due to filtering
            }

            string actualDest = Path.Combine(destDir, Path.GetFileName(sourcePath));

            // The check compares the raw strings, so it only matches when sourcePath is spelled
            // the same as the combined destination; the earlier checks in CopyFileOrDirectory run
            // before this for public callers.
            if (Equals(actualDest, sourcePath))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CopyFile: source '{0}' equals dest", actualDest);
                throw new FileOpException($"Cannot copy if source and destination are identical '{GetBaseName(actualDest)}'");
            }

            if (writeMode == WriteMode.NoOverWrite && File.Exists(actualDest))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CopyFile: destination '{0}' exists", actualDest);
                throw new FileOpException($"Cannot copy as destination file '{GetBaseName(actualDest)}' exists.");
            }

            try
            {
                // open the source file and copy the file and create to new using destPath
                var srcFileInf = new FileInfo(sourcePath);
                var newFileInf = new FileInfo(actualDest);
                if (srcFileInf.Exists && Directory.Exists(destDir))
                {
                    // use stream to copy should be faster than File.Copy() especially on network
                    using (var source = new FileStream(sourcePath, FileMode.Open, FileSystemRights.Read, FileShare.None, CopyBufferBytes, FileOptions.None))
                    {
                        // Truncate is used only when the file exists, which the NoOverWrite check
                        // above has already rejected; CreateNew throws if the file appears between
                        // the check and the open.
                        FileMode mode = File.Exists(actualDest) ? FileMode.Truncate : FileMode.CreateNew;
                        using (var dest = new FileStream(actualDest, mode, FileSystemRights.Write, FileShare.None, CopyBufferBytes, FileOptions.None))
                        {
                            source.CopyTo(dest);
                            // Flush(true) forces the data through the OS cache to the device
                            // before the stream closes, so the following attribute copy and any
                            // later step see the written file.
                            dest.Flush(true);   // helps when destination is network drive and writes should be flushed before next op.
                        }
                    }

                    // update attributes to be same as originals
                    CopyAttributes(srcFileInf, newFileInf);
                }
                else
                {
                    if (!srcFileInf.Exists)
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, "CopyFile: missing source '{0}'", srcFileInf.FullName);
                    }
                    if (!Directory.Exists(destDir))
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, "CopyFile: missing destination '{0}'", destDir);
                    }
                    throw new FileOpException($"Missing source '{GetBaseName(sourcePath)}' or destination '{GetBaseName(destDir)}' during copy");
                }
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CopyFile: path '{0}' -> '{1}' exception {2}", sourcePath, destDir, e);
                throw new FileOpException($"Error when copying '{GetBaseName(sourcePath)}' -> '{GetBaseName(destDir)}': {e.Message}", e);
            }

            return true;
        }

        private static bool CopyDirectory(string sourcePath, string destDir, bool recursive, WriteMode writeMode, IEnumerable<string> extensionFilter = null)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "CopyDirectory src '{0}' dest '{1}'", sourcePath, destDir);

            var sourceDir = new DirectoryInfo(sourcePath);
            var destDirInfo = new DirectoryInfo(destDir);

            if (!sourceDir.Exists || !destDirInfo.Exists)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Invalid path arguments when copying directory '{0}'", sourcePath);
                throw new FileOpException($"Invalid path when copying directory '{sourcePath}'");
            }

            // Parent is null for a drive root such as "C:\", so this line throws
            // NullReferenceException there, and that exception is not wrapped in FileOpException.
            if (Equals(sourceDir.Parent.FullName, destDirInfo.FullName))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CopyDirectory: cannot copy '{0}' to itself", sourceDir.Parent.FullName);
                throw new FileOpException($"Cannot copy a directory '{sourceDir.Parent.Name}' onto itself");
            }

            // create actual dest path, and check (1) if an file exists with name (2) if a dir exists with name
            var actualDestDir = new DirectoryInfo(Path.Combine(destDir, sourceDir.Name));
            var destFileInfo = new FileInfo(Path.Combine(destDir, sourceDir.Name));
            if (destFileInfo.Exists)
            {
                throw new FileOpException($"Cannot copy a directory '{sourcePath}' onto file '{destFileInfo.Name}'");
            }
            // In ForceOverwrite mode an existing destination folder is deleted recursively before
            // copying, so files that exist only in the destination do not survive the copy.
            if (actualDestDir.Exists)
            {
                // delete this dir first if it exists and overwrite enabled
                if (writeMode == WriteMode.ForceOverwrite)
                {
                    try
                    {
                        actualDestDir.Delete(true);
                    }
                    catch (Exception e)
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, "CopyDirectory: cannot copy '{0}', exception '{1}'", actualDestDir.FullName, e);
                        throw new FileOpException($"Error when trying to replace dir '{actualDestDir.Name}': {e.Message}", e);
                    }
                }
                else
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "CopyDirectory: cannot copy '{0}', path already exists", actualDestDir.FullName);
                    throw new FileOpException($"Copy error, destination dir '{actualDestDir.Name}' exists.");
                }
            }

            // create actual dest dir
            try
            {
                actualDestDir.Create();
                Logger.TraceEvent(TraceEventType.Verbose, 0, "CopyDirectory: created dir '{0}'", actualDestDir.FullName);
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CopyDirectory: exception during copy of '{0}': {1}", actualDestDir.FullName, e);
                throw new FileOpException($"Error when copying'{actualDestDir.Name}': {e.Message}", e);
            }

            // The result is false if any file was skipped by the extension filter, even when no
            // error occurred. The folders themselves are still created, so a filtered copy can
            // leave empty folders behind.
            bool copied = true;
            foreach (FileInfo file in sourceDir.GetFiles())
            {
                // copy each file
                copied &= CopyFile(file.FullName, actualDestDir.FullName, writeMode, extensionFilter);
            }

            if (recursive)
            {
                // copy each subdir
                foreach (DirectoryInfo childDir in sourceDir.GetDirectories())
                {
                    // Each subfolder is copied into the newly created folder, so the tree is
                    // rebuilt one level at a time. Exceptions stop the copy partway and leave what
                    // was already written in place.
                    copied &= CopyDirectory(childDir.FullName, actualDestDir.FullName, true, writeMode, extensionFilter);
                }
            }
            return copied;
        }

        /// <summary>
        /// Copies one or more paths (file or directory) to the destination path using specified options.
        /// </summary>
        /// <param name="sourcePaths">A list of paths (file or directories) to copy.</param>
        /// <param name="destDir">The destination directory.</param>
        /// <param name="copyMode">Flags controlling whether to overwrite an existing directory/file during copy.</param>
        /// <param name="extensionFilter">A list of extension strings e.g. ".png" defining which extensions should be copied. If null then no filtering is applied i.e. all extensions copied.</param>
        public static void CopyFiles(List<string> sourcePaths, string destDir, WriteMode copyMode = WriteMode.NoOverWrite, IEnumerable<string> extensionFilter = null)
        {
            // Paths are copied in list order and the first failure stops the rest; items copied
            // before the failure stay in the destination.
            sourcePaths.ForEach(it => { CopyFileOrDirectory(it, destDir, copyMode, extensionFilter); });
        }

        /// <summary>
        /// Renames a file.
        /// </summary>
        /// <param name="oldPathName">The old path name.</param>
        /// <param name="newPathName">The new name without directory path.</param>
        public static void RenameFile(string oldPathName, string newPathName)
        {
            var dirInfo = new DirectoryInfo(oldPathName);
            string newFullPath = Path.Combine(dirInfo.Parent.FullName, newPathName);

            var file = new FileInfo(oldPathName);
            if (file.Exists)
            {
                if (IsReadOnly(file))
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "RenamePath: Cannot rename read-only file '{0}'", oldPathName);
                    throw new FileOpException("Cannot rename read-only file.");
                }

                // A name that differs only in case is allowed even though it "exists", because on
                // a case-insensitive file system the existing entry is the file itself. ToLower
                // here uses the current culture.
                if (newFullPath.ToLower().Equals(oldPathName.ToLower()) || !PathExists(newFullPath))
                {
                    file.MoveTo(newFullPath);
                }
                else
                {
                    // supplied new name already exists
                    Logger.TraceEvent(TraceEventType.Error, 0, "RenamePath: Supplied file name '{0}' already exists", newFullPath);
                    throw new FileOpException($"Supplied file name '{GetBaseName(newFullPath)}' already exists.");
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "RenamePath: source '{0}' does not exist", oldPathName);
                throw new FileOpException($"Rename: source '{GetBaseName(oldPathName)}' does not exist.");
            }
        }

        /// <summary>
        /// Renames a directory.
        /// </summary>
        /// <param name="oldPathName">The old name with full path.</param>
        /// <param name="newPathName">The newName without directory path.</param>
        public static void RenameDir(string oldPathName, string newPathName)
        {
            var dirInfo = new DirectoryInfo(oldPathName);
            string newFullPath = Path.Combine(dirInfo.Parent.FullName, newPathName);

            // When the folder does not exist the method returns without doing anything or
            // throwing, unlike RenameFile.
            if (dirInfo.Exists)
            {
                if (IsReadOnly(dirInfo))
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "RenamePath: Cannot rename read-only dir '{0}'", oldPathName);
                    throw new FileOpException("Cannot rename read-only directory.");
                }

                // A folder whose parent is the drive root counts as the top-level folder and may
                // not be renamed; a drive root itself has no parent and throws before reaching
                // this point.
                if (string.Equals(dirInfo.Parent.FullName, dirInfo.Root.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    // this is the root (project) dir
                    Logger.TraceEvent(TraceEventType.Error, 0, "RenamePath: Cannot rename the top level project directory");
                    throw new FileOpException("Cannot rename the top level project directory.");
                }

                // check if new name already exists
                if (PathExists(newFullPath))
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "RenamePath: Supplied directory name '{0}' already exists", newFullPath);
                    throw new FileOpException($"Supplied directory name '{GetBaseName(newFullPath)}' already exists.");
                }

                // can rename
                dirInfo.MoveTo(newFullPath);
            }
        }

        /// <summary>
        /// Creates a randomly named temp directory within the local machine context.
        /// </summary>
        /// <returns>The full path of the newly created temp path.</returns>
        public static string CreateTempDirectory()
        {
            try
            {
                // GetRandomFileName gives an 8.3-style random name, so a fresh folder under the
                // user's temp path is created on each call. Callers must handle a null return.
                DirectoryInfo tempDirInfo = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
                return tempDirInfo.FullName;
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Could not create temp dir with {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Determines if a path is a directory or file, and return associated FileAttributes.
        /// <param name="path">The file path to be examined.</param>
        /// </summary>
        public static FileAttributes GetAttributes(string path)
        {
            FileAttributes fileAttributes;
            try
            {
                var dirInfo = new DirectoryInfo(path);
                var fileInfo = new FileInfo(path);
                if (fileInfo.Exists)
                {
                    fileAttributes = fileInfo.Attributes;
                }
                else if (dirInfo.Exists)
                {
                    fileAttributes = dirInfo.Attributes;
                }
                else
                {
                    throw new InvalidOperationException($"Invalid path '{GetBaseName(path)}'");
                }
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "SetAttributes: path '{0}' Exception {1} ", path ?? "null", e);
                throw new FileOpException("Error getting attributes for path");
            }
            return fileAttributes;
        }

        /// <summary>
        /// Attempt to completely remove the specified directory
        /// </summary>
        /// <param name="dirPath">desired path</param>
        public static void ForceDeleteDir(string dirPath)
        {
            if (Directory.Exists(dirPath))
            {
                try
                {
                    // Both lists are taken before any deletion so the loops work on a fixed
                    // snapshot. Attributes are reset to Normal first because File.Delete fails on
                    // read-only files.
                    string[] files = Directory.GetFiles(dirPath);
                    string[] dirs = Directory.GetDirectories(dirPath);

                    foreach (string file in files)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }

                    foreach (string dir in dirs)
                    {
                        ForceDeleteDir(dir);
                    }

                    // The folder's own read-only flag is also cleared so that Delete with
                    // recursive set to false can remove the folder once it is empty.
                    File.SetAttributes(dirPath, FileAttributes.Normal);
                    Directory.Delete(dirPath, false);
                }
                catch (Exception e)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "ForceDeleteDir: exception {0} when deleting '{1}'", e, dirPath);
                    // If any step of the manual walk fails, one recursive Directory.Delete is
                    // tried on whatever is left; if that fails too, the exception goes to the
                    // caller.
                    ForceDeleteDirSecondTry(dirPath);
                }
            }
        }

        private static void ForceDeleteDirSecondTry(string fullPath)
        {
            try
            {
                Directory.Delete(fullPath, true);
            }
            catch (Exception e) // if this fails again - forget it
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "ForceDeleteDirSecondTry: exception {0} with path '{1}'", e, fullPath);
                throw;
            }
        }

        #endregion

        #region File System Helper Functions

        private static void CheckFreeSpace(IEnumerable<string> itemPaths, string destPath, bool forceCheck = false)
        {
            // Free space is measured only when the source drive differs from the destination, or
            // when a check is forced. A move within the same drive is a copy followed by a delete,
            // so it still needs space but is not checked here.
            bool sumrequired = IsDifferentDrive(itemPaths, destPath) | forceCheck;
            if (sumrequired)
            {
                long itemsSize = DiskManagerInstance.GetAvailableSpace(destPath);
                // The total counts file lengths only, with no allowance for cluster slack or
                // folder entries, so a copy that just fits by this count can still run out of
                // space.
                if (CalculateTotalSize(itemPaths) > itemsSize)
                {
                    throw new FileOpException("Cannot copy/move data: not enough free space on destination drive");
                }
            }
        }

        private static void CheckSourcePaths(IEnumerable<string> sourcePaths, string destDir)
        {
            if (!sourcePaths.Any())
            {
                throw new FileOpException("There are no source paths to copy/move");
            }

            // GetPathRoot groups paths by root exactly as written, so "c:\" and "C:\" count as two
            // drives here, while IsDifferentDrive compares them in upper case.
            int distinctDrives = sourcePaths.Select(Path.GetPathRoot).Distinct().Count();
            if (distinctDrives > 1)
            {
                throw new FileOpException("Cannot copy/move data from more than one source drive");
            }
        }

        private static bool IsDifferentDrive(IEnumerable<string> itemPaths, string destPath)
        {
            // Only the first source is compared, which is enough because CheckSourcePaths has
            // already required all sources to share one root. An empty list would throw here.
            string sourceDrive = Path.GetPathRoot(itemPaths.First()).ToUpper();
            string destDrive = Path.GetPathRoot(destPath).ToUpper();
            return !string.Equals(sourceDrive, destDrive);
        }

        private static void MoveFiles(List<string> sourcePaths, string destDir, WriteMode copyMode = WriteMode.NoOverWrite, IEnumerable<string> extensionFilter = null)
        {
            // The source is deleted only when the copy reports true, so a file skipped by the
            // extension filter, or a folder with any skipped file, stays at the source. Deletion
            // is recursive, so a copied folder is removed as a whole.
            sourcePaths.ForEach(it => { if (CopyFileOrDirectory(it, destDir, copyMode, extensionFilter)) { DeletePath(it, true); } });
        }

        private static void DeletePath(string itemPath, bool deleteNonEmptyDirs = false)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "DeletePath called with path '{0}', deleteNonEmptyDirs={1}", itemPath, deleteNonEmptyDirs);
            // The path is made absolute first so that the existence checks and the delete all
            // refer to the same item, whatever the process's current folder is.
            itemPath = Path.GetFullPath(itemPath);
            var dirInfo = new DirectoryInfo(itemPath);
            var fileInfo = new FileInfo(itemPath);
            if (!dirInfo.Exists && !fileInfo.Exists)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "DeletePath: non-existent path '{0}'", GetBaseName(itemPath));
                throw new FileOpException($"Invalid path '{GetBaseName(itemPath)}' for delete.");
            }

            try
            {
                if (dirInfo.Exists)
                {
                    // If deleteNonEmptyDirs is false, a folder that is not empty throws
                    // IOException, which is wrapped below; UserDeleteFiles uses that default.
                    dirInfo.Delete(deleteNonEmptyDirs);
                }
                else
                {
                    fileInfo.Delete();
                }
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "DeletePath: delete of '{0}', exception {1}", itemPath, e);
                throw new FileOpException($"Error when deleting '{GetBaseName(itemPath)}': {e.Message}", e);
            }
        }

        private static void DeletePaths(List<string> itemPaths, bool deleteNonEmptyDirs = false)
        {
            itemPaths.ForEach(fileOrDirName => DeletePath(fileOrDirName, deleteNonEmptyDirs));
        }

        private static void CheckReadOnly(IEnumerable<string> itemPaths, bool checkForRecursiveReadOnly = false)
        {
            foreach (string fileOrDirName in itemPaths)
            {
                var dirInfo = new DirectoryInfo(Path.GetFullPath(fileOrDirName));
                var fileInfo = new FileInfo(Path.GetFullPath(fileOrDirName));

                if (dirInfo.Exists)
                {
                    if (checkForRecursiveReadOnly)
                    {
                        // must include subfiles and dirs when copying
                        if (GetReadonly(fileOrDirName).Any())
                        {
                            throw new FileOpException($"Directory '{dirInfo.Name}' contains read-only files");   // can't copy/move otherwise
                        }
                    }
                    else if (IsReadOnly(dirInfo))
                    {
                        throw new FileOpException($"Directory '{dirInfo.Name}' is read-only");
                    }
                }

                if (fileInfo.Exists && IsReadOnly(fileInfo))
                {
                    throw new FileOpException($"Directory '{fileInfo.Name}' is read-only.");
                }
            }
        }

        private static Tuple<string, string> FindDoNotModifyMatch(IEnumerable<string> itemPaths, IEnumerable<Tuple<string, string>> doNotModifyList)
        {
            Tuple<string, string> result = null;
            if (doNotModifyList != null)
            {
                // The list is materialised once so a lazy sequence is not re-enumerated for every
                // path tested.
                var listCopy = doNotModifyList.ToList();         // shallow copy to allow mutation
                foreach (string itemPath in itemPaths)
                {
                    // check if the name exists because it's part of critical: package, or solution, or build configuration (if supplied).
                    result = listCopy.FirstOrDefault(it => CheckPathIsRooted(itemPath, it.Item1));
                    if (result != null)         // found
                    {
                        break;
                    }
                }
            }

            return result;
        }

        private static void CheckDoNotModify(IEnumerable<string> itemPaths, IEnumerable<Tuple<string, string>> doNotModifyList)
        {
            Tuple<string, string> result = FindDoNotModifyMatch(itemPaths, doNotModifyList);
            if (result != null)
            {
                throw new FileOpException($"Cannot modify this file path ({Path.GetFileName(result.Item2)})");
            }
        }

        private static string GetBaseName(string fullNamePath)
        {
            try
            {
                // This takes the text after the last backslash, for example "C:\proj\a.txt" gives
                // "a.txt"; a path ending in a backslash gives an empty string. Null input lands in
                // the catch and gives "?".
                int firstDirDelim = fullNamePath.LastIndexOf("\\", StringComparison.Ordinal);
                return (firstDirDelim >= 0 ? fullNamePath.Substring(firstDirDelim) : fullNamePath).Replace("\\", "");
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "GetBaseName: exception {0}", e);
                return "?";     // !
            }
        }

        private static bool IsReadOnly(FileSystemInfo it)
        {
            return (it.Attributes & FileAttributes.ReadOnly) != 0;
        }

        private static IEnumerable<FileSystemInfo> GetReadonly(string filePath)
        {
            return RecursiveGetFileInfoList(filePath).Where(IsReadOnly);
        }

        private static long CalculateSize(string filePath)
        {
            // Folders are in the list too, so they are filtered out and only the file lengths are
            // summed. Items that cannot be read are left out silently, which makes the size
            // smaller than it really is.
            return RecursiveGetFileInfoList(filePath).Select(f => f as FileInfo).Where(e => e != null).Select(e => e.Length).Sum();
        }

        private static long CalculateTotalSize(IEnumerable<string> fileOrDirNames)
        {
            long totalSize = 0;
            fileOrDirNames.ToList().ForEach(fileOrDirName => totalSize += CalculateSize(fileOrDirName));
            return totalSize;
        }

        /// <summary>
        /// Recursively descends tree starting at fileOrDirPath building a list of all sub dirs/files inside it
        /// </summary>
        /// <param name="fileOrDirPath">File or directory to start searching from - client can check more than one path and combine the results.</param>
        private static IEnumerable<FileSystemInfo> RecursiveGetFileInfoList(string fileOrDirPath)
        {
            var itemInfoList = new List<FileSystemInfo>();
            try
            {
                var dirInfo = new DirectoryInfo(fileOrDirPath);
                var fileInfo = new FileInfo(fileOrDirPath);

                if (dirInfo.Exists)
                {
                    itemInfoList.Add(dirInfo);
                    foreach (FileSystemInfo item in dirInfo.EnumerateFileSystemInfos())
                    {
                        // recurse subdirs
                        itemInfoList = itemInfoList.Concat(RecursiveGetFileInfoList(item.FullName)).ToList();
                    }
                }

                if (fileInfo.Exists)
                {
                    itemInfoList.Add(fileInfo);
                }
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "RecursiveGetFileInfoList: exception {0}", e);
            }
            return itemInfoList;
        }

        // copies the attributes of the source item onto the destination item
        private static void CopyAttributes(FileSystemInfo srcFileInf, FileSystemInfo destFileInf)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "CopyAttributes: src= '{0}' dest= '{1}'", srcFileInf, destFileInf);
            // Both objects are refreshed because FileSystemInfo caches its state; without this the
            // destination could report that it does not exist, or carry stale attributes taken
            // before the copy.
            srcFileInf.Refresh();
            destFileInf.Refresh();
            destFileInf.Attributes = srcFileInf.Attributes;
        }

        private static bool CheckPathIsRooted(string fullPath, string rootedPath)
        {
            try
            {
                // if equal - means goes to root of tree
                bool equality = Path.GetFullPath(rootedPath).Equals(Path.GetFullPath(fullPath));

                // if copying inside itself then path includes (wildcard) - means goes to root of tree
                bool inclusion = Path.GetFullPath(rootedPath).StartsWith(Path.GetFullPath(fullPath + Path.DirectorySeparatorChar));

                return equality || inclusion;
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "CheckPathIsRooted: exception {0}", e);
                // Any failure counts as a match, so bad paths block the browse change or the
                // modification instead of letting it through.
                return true;        // for safety assume yes if exception occurs
            }
        }

        #endregion

        /// <summary>
        /// Create a new folder in given folder path
        /// </summary>
        public static DirectoryInfo UserCreateNewFolder(string folderPath)
        {
            Logger.TraceEvent(TraceEventType.Information, 0, "UserCreateNewFolder: trying to create new folder '{0}'", folderPath);
            try
            {
                var dirInfo = new DirectoryInfo(folderPath);
                if (dirInfo.Exists)
                {
                    throw new FileOpException("Cannot create folder '" + GetBaseName(folderPath) + "' as it already exists");
                }

                dirInfo.Create();

                return dirInfo;
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "UserCreateNewFolder: path '{0}' exception {1}", folderPath, e);
                throw new FileOpException($"Cannot create folder '{GetBaseName(folderPath)}': {e.Message}", e);
            }
        }

        public static void UserCopyFiles(List<string> sourcePaths, string destDir, IEnumerable<string> extensionFilter = null)
        {
            sourcePaths.ForEach(it => Logger.TraceEvent(TraceEventType.Information, 0, "UserCopyFiles: copy path '{0}' to '{1}'", it, destDir));
            CheckSourcePaths(sourcePaths, destDir);
            // For copies the space check is always forced, because a copy within the same drive
            // still needs room for the new data.
            CheckFreeSpace(sourcePaths, destDir, true);
            // For a copy only the destination folder's own flag is checked; read-only sources can
            // be read and copied.
            CheckReadOnly(new List<string> { destDir });
            CopyFiles(sourcePaths, destDir, WriteMode.NoOverWrite, extensionFilter);

            // notify anything interested that a user copy operation complete
            _userCopyOperationEvent?.Invoke(sourcePaths);
        }

        /// <summary>
        /// File move operation - moves files into (new) destination folder.
        /// </summary>
        public static void UserMoveFiles(List<string> sourcePaths, string destDir, IEnumerable<Tuple<string, string>> doNotDeleteList, IEnumerable<string> extensionFilter)
        {
            sourcePaths.ForEach(it => Logger.TraceEvent(TraceEventType.Information, 0, "UserMoveFiles: move file '{0}' to '{1}'", it, destDir));
            CheckSourcePaths(sourcePaths, destDir);
            CheckFreeSpace(sourcePaths, destDir);

            // check source paths contain no read-only items
            CheckReadOnly(sourcePaths, true);

            // check destination is not read-only
            CheckReadOnly(new List<string> { destDir });
            CheckDoNotModify(sourcePaths, doNotDeleteList);

            try
            {
                MoveFiles(sourcePaths, destDir, WriteMode.NoOverWrite, extensionFilter);
            }
            catch (FileOpException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "MoveFiles: dest '{0}' exception {1}", destDir, e);
                throw new FileOpException($"Error during move to '{GetBaseName(destDir)}' {e.Message}", e);
            }
        }

        public static void UserDeleteFiles(List<string> paths, IEnumerable<Tuple<string, string>> doNotDeleteList)
        {
            paths.ForEach(it => Logger.TraceEvent(TraceEventType.Information, 0, "UserDeleteFiles: delete path '{0}'", it));
            // Deletion is not recursive, so non-empty folders fail in DeletePath; earlier paths in
            // the list are already deleted by then.
            CheckReadOnly(paths, true);
            CheckDoNotModify(paths, doNotDeleteList);
            DeletePaths(paths);
        }

        /// <summary>
        /// File rename operation, can rename read-only files, but not package/solution nor parent dirs.
        /// </summary>
        /// <param name="path">Path to be renamed (with full path)</param>
        /// <param name="newName">New name of the path without parent path.</param>
        public static void UserRenamePath(string path, string newName, IEnumerable<Tuple<string, string>> doNotRenameList)
        {
            Logger.TraceEvent(TraceEventType.Information, 0, "UserRenamePath: called with path '{0}', new name '{1}'", path, newName);
            // Protection is checked before the type of the path is known; a path that is neither
            // folder nor file goes to RenameFile, which reports it as missing.
            Tuple<string, string> result = FindDoNotModifyMatch(new List<string> { path }, doNotRenameList);
            if (result != null)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "RenamePath: Cannot rename: '{0}' is part of '{1}'", GetBaseName(path), result.Item2);
                throw new FileOpException($"Cannot rename: '{GetBaseName(path)}' is part of {result.Item2}.");
            }

            if (Directory.Exists(path))
            {
                RenameDir(path, newName);
            }
            else
            {
                RenameFile(path, newName);
            }
        }

        /// <summary>
        /// Attempts to set The dir/file attributes of all items in the supplied paths list.
        /// </summary>
        /// <param name="pathList">The list of dir/file paths.</param>
        /// <param name="newAttributes">The new attributes to set.</param>
        public static void UserSetAttributes(List<string> pathList, FileAttributes newAttributes)
        {
            pathList.ForEach(it => UserSetAttributes(it, newAttributes));
        }

        /// <summary>
        /// Attempts to set The dir/file attributes on specified path.
        /// </summary>
        /// <param name="path">The dir/file path</param>
        /// <param name="newAttributes">The new attributes to set</param>
        public static void UserSetAttributes(string path, FileAttributes newAttributes)
        {
            Logger.TraceEvent(TraceEventType.Information, 0, "UserSetAttributes: called with path='{0}', attributes='{1}'", path, newAttributes);
            try
            {
                var dirInfo = new DirectoryInfo(path);
                var fileInfo = new FileInfo(path);
                if (fileInfo.Exists)
                {
                    // The attributes are replaced as a whole, not merged, so any flag left out of
                    // newAttributes is cleared.
                    fileInfo.Attributes = newAttributes;
                }
                else if (dirInfo.Exists)
                {
                    dirInfo.Attributes = newAttributes;
                }
                else
                {
                    throw new InvalidOperationException($"Invalid path '{GetBaseName(path)}'");
                }
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "SetAttributes: path '{0}' Exception {1} ", path ?? "null", e);
                throw new FileOpException("Error setting attributes on path");
            }
        }

        #region Zip Functions

        // Zip operations are delegated to the Archiver.

        private static readonly Archiver ArchiveInstance = new Archiver();

        public static void Zip(string zipFilePath, string dirPath, string comment = "")
        {
            ArchiveInstance.Zip(zipFilePath, dirPath, comment);
        }

        public static void UnZip(string zipFilePath, string unpackDestPath)
        {
            ArchiveInstance.UnZip(zipFilePath, unpackDestPath);
        }

        public static string GetComment(string zipFilePath)
        {
            return ArchiveInstance.GetComment(zipFilePath);
        }

        public static void SetComment(string zipFilePath, string comment)
        {
            ArchiveInstance.SetComment(zipFilePath, comment);
        }

        public static void ReadZipEntryToStream(string zipFilePath, string fileEntryPath, Stream s)
        {
            ArchiveInstance.ReadZipEntryToStream(zipFilePath, fileEntryPath, s);
        }

        public static IEnumerable<ZipEntryStreamData> TryGetZipEntryStreamDatas(string zipFilePath, IEnumerable<string> zipEntryPaths)
        {
            return ArchiveInstance.TryGetZipEntryStreamDatas(zipFilePath, zipEntryPaths);
        }

        public static bool ZipEntryExists(string zipFilePath, string fileEntryPath)
        {
            return ArchiveInstance.ZipEntryExists(zipFilePath, fileEntryPath);
        }

        public static void WriteZipEntryViaStream(string zipFilePath, string zipFileEntry, Stream s)
        {
            ArchiveInstance.WriteZipEntryViaStream(zipFilePath, zipFileEntry, s);
        }

        public static void DiagPrintZipEntries(string zipFilePath)
        {
            ArchiveInstance.DiagPrintZipEntries(zipFilePath);
        }

        #endregion
    }
}
