/*
 * Keeps a left and a right pane position, each a LimitDirInfo holding a current directory and a
 * limit directory, and rebuilds the m_guiData snapshot from them for the display handler. Commands
 * from the display enter through InputFromDisplay, which runs ExecuteCommand under m_lock, clears
 * the in-progress state, refreshes the browser, and then raises DirUpdated once for each reported
 * pane path. Outside changes come in through DirectoryContentsChanged and the disk add and remove
 * handlers, and lead to the same refresh. Subclasses supply the extension filter and set the
 * top-level directories and MdReader. The pane infos, m_guiData and MdReader are dereferenced
 * without null checks, so a subclass must assign them before the first refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using Path = System.IO.Path;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// Responsibilities:
    ///  * Updates on Directory Contents.
    ///  * Processes Commands.
    /// 
    /// To maintain order, and keep the LimitDirInfos intact, do not access them outside the lock.
    /// </summary>
    public abstract class FileBrowserCommandHandler
    {
        /// <summary>
        /// Current position of the left pane. LocateDir always replaces it, whatever pane the
        /// command names.
        /// </summary>
        protected LimitDirInfo m_leftBrowseDirInfo;
        /// <summary>
        /// The right pane is refreshed, sent and watched for changes only when
        /// m_sendBothLeftAndRight is true.
        /// </summary>
        protected LimitDirInfo m_rightBrowseDirInfo;

        /// <summary>
        /// Full path to mark as server-highlighted on the next left-pane refresh. It is set by
        /// LocateDir and NewDir, and it is cleared after one use by ApplyHighlight or by
        /// ReportError.
        /// </summary>
        protected string m_highlightedPath;

        /// <summary>
        /// A single snapshot that each refresh overwrites in place before it is sent.
        /// </summary>
        protected FileNavigatorAssignerArgs m_guiData;
        /// <summary>
        /// Guards the pane infos, m_guiData, the highlight and the enabled flag. C# locks are
        /// re-entrant, so the nested locks taken when OnDiskAdded or ReportError runs inside
        /// UpdateBrowser do not deadlock.
        /// </summary>
        protected readonly object m_lock = new object();
        /// <summary>
        /// While this is false, UpdateBrowser still refreshes m_guiData but does not send it.
        /// </summary>
        protected bool m_browserUiEnabled = true;
        protected readonly bool m_sendBothLeftAndRight;

        /// <summary>
        /// Raised with this handler as the source after each display command, once for the left
        /// path and once for the right path when both panes are reported.
        /// </summary>
        public DirectoryContentsUpdatedHandler DirUpdated;
        private IFileBrowserDisplayHandler displayHandler;
        /// <summary>
        /// Raised with the command when it starts and with null when it ends, whether or not it
        /// succeeded.
        /// </summary>
        public EventHandler<CommandProgressEventArgs> CommandInProgressChanged;
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FileBrowserCommandHandler", SourceLevels.Information);

        private readonly DisplayNameCreator displayNameCreator;
        private IEnumerable<Tuple<string, string>> bannedPathsInfo;
        private string userTopLevelDir;
        private string systemTopLevelDir;
        private string userTemplatesTopLevelDir;
        private FileMetadataReader mdReader;

        protected FileBrowserCommandHandler(IFileBrowserDisplayHandler displayHandler, DisplayNameCreator dnc, bool sendBothLeftAndRight)
        {
            DisplayHandler = displayHandler;
            displayNameCreator = dnc;
            m_sendBothLeftAndRight = sendBothLeftAndRight;
            // The disk manager is static, so every handler instance gets disk add and remove
            // notifications. Its handlers take m_lock before they touch pane state.
            FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
            FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
        }

        /// <summary>
        /// Each entry is prefixed with "*" to build a listing pattern, so ".txt" becomes "*.txt".
        /// The raw list is also passed to copy and move.
        /// </summary>
        protected abstract List<string> GetExtensionFilterList();
        protected IFileBrowserDisplayHandler DisplayHandler
        {
            get { return displayHandler; }
            private set { displayHandler = value; }
        }

        protected DisplayNameCreator DisplayNameCreator
        {
            get { return displayNameCreator; }
        }

        protected IEnumerable<Tuple<string, string>> BannedPathsInfo
        {
            get { return bannedPathsInfo; }
            set { bannedPathsInfo = value; }
        }

        protected string UserTopLevelDir
        {
            get { return userTopLevelDir; }
            set { userTopLevelDir = value; }
        }

        protected string SystemTopLevelDir
        {
            get { return systemTopLevelDir; }
            set { systemTopLevelDir = value; }
        }

        protected string UserTemplatesTopLevelDir
        {
            get { return userTemplatesTopLevelDir; }
            set { userTemplatesTopLevelDir = value; }
        }

        protected FileMetadataReader MdReader
        {
            get { return mdReader; }
            set { mdReader = value; }
        }
        #region framework

        /// <summary>
        /// Passes a single banned entry, the active showfile with a label, to delete, move and
        /// rename. A null or whitespace path bans nothing.
        /// </summary>
        public void UpdateBannedPaths(string activeShowfilePath)
        {
            if (string.IsNullOrWhiteSpace(activeShowfilePath))
            {
                BannedPathsInfo = null;
                return;
            }

            BannedPathsInfo = new List<Tuple<string, string>> { new Tuple<string, string>(activeShowfilePath, "Active showfile") };
        }

        public void DirectoryContentsChanged(object source, string changeDirPath)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, 
                "DirectoryContentsChanged: '{0}' ", changeDirPath);

            // Skips changes this handler reported itself through DirUpdated, so handlers that
            // listen to each other do not loop.
            if ((source as FileBrowserCommandHandler) == this)
                return;

            lock (m_lock)
            {
                // Because && binds tighter than ||, this matches the left pane, or the right pane
                // only when both are sent. The paths are normalized with GetFullPath and then
                // compared as exact, case-sensitive strings.
                if (Path.GetFullPath(changeDirPath).Equals(m_leftBrowseDirInfo.CurPos.FullName) ||
                 m_sendBothLeftAndRight && Path.GetFullPath(changeDirPath).Equals(m_rightBrowseDirInfo.CurPos.FullName))
                    UpdateBrowser();
            }
        }

        /// <summary>
        /// If the browser interface is disabled, the data will still be updated; however, no events will be sent.
        /// </summary>
        public void SetBrowserUiEnabled(bool uiIsEnabled)
        {
            lock (m_lock)
            {
                // Does something only on a real change. Enabling sends a full refresh. Disabling
                // sends a fresh args object carrying only the disabled flag, not the stale
                // snapshot.
                if (m_browserUiEnabled != uiIsEnabled)
                {
                    m_browserUiEnabled = uiIsEnabled;
                    if (m_browserUiEnabled)
                        UpdateBrowser();
                    else
                        DisplayHandler.SendBrowseData(new FileNavigatorAssignerArgs { BrowserIsEnabled = m_browserUiEnabled });
                }
            }
        }

        public virtual void UpdateBrowser()
        {
            lock (m_lock)
            {
                // Exceptions from the pane refresh and the send are logged and turned into a
                // generic user error instead of propagating to the caller.
                try
                {
                    UpdateLeftPane();
                    if (m_sendBothLeftAndRight)
                        UpdateRightPane();

                    if (m_browserUiEnabled)
                        DisplayHandler.SendBrowseData(m_guiData);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, 
                        "UpdateBrowser: Exception {0}", e);

                    ReportError("Error updating browser!");
                }
            }
        }

        private void UpdateLeftPane()
        {
            // Runs first so that a current directory that has vanished falls back to the limit
            // before it is listed.
            UpdateDirInfo(ref m_leftBrowseDirInfo);

            m_guiData.LhsBrowseDir = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.CurPos);
            // The browse limit is worked out from the item's own path by GetBrowseLimit, so it
            // follows the top-level directory the pane is inside.
            m_guiData.LhsBrowseDir.UpdateBrowseLimit(GetBrowseLimit(m_guiData.LhsBrowseDir));
            m_guiData.LhsDirItems = FileSystemFuncs.GetDirContents(m_leftBrowseDirInfo, GetFilterPatterns());
            ReadMetadata(m_guiData.LhsDirItems);
            m_guiData.AvailableLhsDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();
            // Must run after LhsDirItems has been replaced, so the mark lands on the new items.
            ApplyHighlight();
            m_guiData.LhsDirItems.ForEach(DisplayNameCreator.MakeDisplayName);
        }

        private IEnumerable<string> GetFilterPatterns()
        {
            return GetExtensionFilterList().Select(extension => "*" + extension);
        }

        private void ApplyHighlight()
        {
            // The highlight path is consumed even when no item matches, so a stale path never
            // marks an item on a later refresh.
            if (string.IsNullOrWhiteSpace(m_highlightedPath))
                return;

            var highlightedItem = m_guiData.LhsDirItems.FirstOrDefault(IsHighlightedItem);
            if (highlightedItem != null)
                highlightedItem.IsServerHighlighted = true;

            m_highlightedPath = null;
        }

        private void UpdateRightPane()
        {
            // Mirrors UpdateLeftPane, but no highlight is applied here.
            UpdateDirInfo(ref m_rightBrowseDirInfo);

            m_guiData.RhsBrowseDir = FileSystemFuncs.GetDirItem(m_rightBrowseDirInfo.CurPos);
            m_guiData.RhsBrowseDir.UpdateBrowseLimit(GetBrowseLimit(m_guiData.RhsBrowseDir));
            m_guiData.RhsDirItems = FileSystemFuncs.GetDirContents(m_rightBrowseDirInfo, GetFilterPatterns());
            ReadMetadata(m_guiData.RhsDirItems);
            m_guiData.AvailableRhsDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();
            m_guiData.RhsDirItems.ForEach(DisplayNameCreator.MakeDisplayName);
        }

        private void ReadMetadata(IEnumerable<DirItem> items)
        {
            foreach (var dirItem in items)
                dirItem.ItemMetaData = MdReader.GetMetadata(dirItem);
        }

        /// <summary>
        /// Called when there is new input from the Display.
        /// </summary>
        public virtual void InputFromDisplay(ValueEventArgs valEvArg)
        {
            var fileCmdAssignerArgs = valEvArg as FileCmdAssignerArgs;
            // Any other argument type is logged and dropped, with no refresh and no DirUpdated.
            if (fileCmdAssignerArgs == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, 
                    "InputFromDisplay: invalid argument.");
                return;
            }
            try { ExecuteCommand(fileCmdAssignerArgs); }
            catch (FileOpException e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, 
                    "FileOpException during file op {0}", e);
                // The FileOpException message is shown to the user as it is. Other exceptions only
                // produce generic text.
                ReportError(e.Message);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, 
                    "Exception during file op {0}", e);
                ReportError("Error during file command!");
            }
            finally
            {
                OnCommandInProgress(null);
            }
            // Runs even after a failed command, so the display shows whatever state the filesystem
            // was left in.
            UpdateBrowser();
            string leftPath, rightPath;
            // The paths are copied under the lock, and DirUpdated is raised after the lock is
            // released.
            lock (m_lock)
            {
                leftPath = m_leftBrowseDirInfo.CurPos.FullName;
                rightPath = m_sendBothLeftAndRight ? m_rightBrowseDirInfo.CurPos.FullName : null;
            }
            CallDirChanged(leftPath);
            if (m_sendBothLeftAndRight)
                CallDirChanged(rightPath);
        }

        private void OnCommandInProgress(FileCommand? cmd)
        {
            // Exceptions from subscribers are logged and swallowed, so they cannot abort the
            // command or its cleanup in finally.
            try
            {
                if (CommandInProgressChanged != null)
                    CommandInProgressChanged(this, new CommandProgressEventArgs(cmd));
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, 
                    "Exception during OnCommandInProgress {0}", e);
            }
        }

        private void ExecuteCommand(FileCmdAssignerArgs cmd)
        {
            // Raised before the lock is taken. The whole switch then runs while holding m_lock.
            OnCommandInProgress(cmd.FileCmd);
            lock (m_lock) switch (cmd.FileCmd)
            {
                case FileCommand.ChangeDir:
                    // First() throws on an empty argument list, and InputFromDisplay reports that
                    // as the generic command error.
                    ChangeDir(cmd.PaneType, cmd.FirstArgument.First());
                    break;
                case FileCommand.ChangeDisk:
                    ChangeDisk(cmd.PaneType, GetRootDir(cmd.FirstArgument.First()));
                    break;
                case FileCommand.LocateDir:
                    m_leftBrowseDirInfo = CreateDirInfoForPath(cmd.FirstArgument.First());
                    // For example, "D:\shows" with "a.show" gives the highlight path
                    // "D:\shows\a.show". Without a second argument, no item is highlighted.
                    m_highlightedPath = cmd.SecondArgument != null
                        ? Path.Combine(cmd.FirstArgument.First(), cmd.SecondArgument)
                        : null;
                    break;
                case FileCommand.SetSystemTemplateFilesMode:
                    // Sets both the current directory and the limit to the top-level directory. If
                    // it is invalid or missing, the pane keeps its position.
                    ChangeToTopLevelDir(cmd.PaneType, SystemTopLevelDir);
                    break;
                case FileCommand.SetUserTemplateFilesMode:
                    ChangeToTopLevelDir(cmd.PaneType, UserTemplatesTopLevelDir);
                    break;
                case FileCommand.SetUserFilesMode:
                    ChangeToTopLevelDir(cmd.PaneType, UserTopLevelDir);
                    break;

                // The file operations do not move either pane. The refresh that InputFromDisplay
                // runs afterwards shows their results.
                case FileCommand.Delete:
                    FileSystemFuncs.UserDeleteFiles(cmd.FirstArgument, BannedPathsInfo);
                    break;
                case FileCommand.Copy:
                    FileSystemFuncs.UserCopyFiles(cmd.FirstArgument, cmd.SecondArgument,
                        GetExtensionFilterList());
                    break;
                case FileCommand.Move:
                    FileSystemFuncs.UserMoveFiles(cmd.FirstArgument, cmd.SecondArgument, BannedPathsInfo,
                        GetExtensionFilterList());
                    break;
                case FileCommand.NewDir:
                    // Highlights the created folder, so the next left-pane refresh marks it.
                    m_highlightedPath = FileSystemFuncs.UserCreateNewFolder(cmd.FirstArgument.First()).FullName;
                    break;
                case FileCommand.Rename:
                    FileSystemFuncs.UserRenamePath(cmd.FirstArgument.First(), cmd.SecondArgument, BannedPathsInfo);
                    break;
                case FileCommand.SetAttributes:
                    FileSystemFuncs.UserSetAttributes(cmd.FirstArgument, cmd.Attributes);
                    break;

                default:
                    // An unknown command is only logged, and the caller still refreshes and raises
                    // DirUpdated.
                    s_trace.TraceEvent(TraceEventType.Error, 0, 
                        "Error, Unhandled FileCommand '{0}'", cmd.FileCmd);
                    break;
            }
        }

        #endregion
        #region Fields For UI/LogicOrganization

        /// <summary>
        /// Should be overwritten to return a different ordering placement.
        /// Generally, this is where one would translate a userTopLevelDir and SystemTopLevelDir to 
        /// an internal directory
        /// </summary>
        protected virtual string GetRootDir(string diskName)
        {
            // Only first characters are compared, case-sensitively, and the user drive is checked
            // first. "U:\" matches a user drive named "U". An empty name throws.
            if (diskName[0] == FileSystemFuncs.DiskMgr.UserDataDriveName[0]) return UserTopLevelDir;
            if (diskName[0] == FileSystemFuncs.DiskMgr.SystemDataDriveName[0]) return SystemTopLevelDir;
            return diskName;
        }


        protected virtual string GetBrowseLimit(DirItem item)
        {
            // Matches the top-level dir itself or a path below it; a dir ending in a separator
            // (a drive root) is trimmed of it before the separator is added.
            if (item.ItemFullPath == SystemTopLevelDir ||
                item.ItemFullPath.StartsWith(SystemTopLevelDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)) return SystemTopLevelDir;
            if (item.ItemFullPath == UserTopLevelDir ||
                item.ItemFullPath.StartsWith(UserTopLevelDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)) return UserTopLevelDir;

            // Paths outside both top-level directories are bounded by their own drive root.
            return item.ItemRoot;
        }

        /// <summary>
        /// Navigates to the indicated relative dir, or the parent if a null argument is given.
        /// </summary>
        private void ChangeDir(BrowserPaneType type, string relName)
        {
            var arg = GetPaneDirInfo(type);
            // A null or empty name ascends to the parent. Any other name is resolved relative to
            // the pane's current directory by ChangeBrowseDir.
            arg = string.IsNullOrEmpty(relName)
                      ? FileSystemFuncs.AscendBrowseDir(arg)
                      : FileSystemFuncs.ChangeBrowseDir(arg, relName, false);

            SetPaneDirInfo(type, arg);
        }

        private void ChangeToTopLevelDir(BrowserPaneType type, string correctDir)
        {
            var browseDirInfo = GetPaneDirInfo(type);
            // The same path serves as both the new current directory and the limit.
            var newCurPos = SetAndCheckNewLimitDirInfo(browseDirInfo, correctDir, correctDir);

            SetPaneDirInfo(type, newCurPos);
        }

        private void SetPaneDirInfo(BrowserPaneType type, LimitDirInfo newCurPos)
        {
            if (type == BrowserPaneType.LeftPane) m_leftBrowseDirInfo = newCurPos;
            else m_rightBrowseDirInfo = newCurPos;
        }

        private LimitDirInfo GetPaneDirInfo(BrowserPaneType type)
        {
            return (type == BrowserPaneType.LeftPane) ? m_leftBrowseDirInfo : m_rightBrowseDirInfo;
        }

        private LimitDirInfo SetAndCheckNewLimitDirInfo(LimitDirInfo stubOut, string dirPath, string limitPath)
        {
            // Each failure path returns stubOut, the pane's existing position, so callers can
            // assign the result without checking it.
            if (String.IsNullOrWhiteSpace(dirPath))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                    "SetAndCheckNewLimitDirInfo: the new current path was not a valid string");
                return stubOut;
            }
            if (String.IsNullOrWhiteSpace(limitPath))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                    "SetAndCheckNewLimitDirInfo: the new limit path was not a valid string");
                return stubOut;
            }

            try
            {
                var newCurPos = new LimitDirInfo(dirPath, limitPath);
                // Both directories must exist. Otherwise the position does not change.
                if (newCurPos.CurPos.Exists && newCurPos.Limit.Exists) return newCurPos;
                else
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, 
                        "SetAndCheckNewLimitDirInfo: Non existent directory when checking: {0}", newCurPos);
                    return stubOut;
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, 
                    "SetAndCheckNewLimitDirInfo: Cannot switch {0}", e);
                return stubOut;
            }
        }

        /// <summary>
        /// Checks if a disk is attached, and if so, updates the display.
        /// </summary>
        private void OnDiskAdded(string driveName)
        {
            // Refreshes whichever drive was attached, so the lists of available drives are brought
            // up to date.
            lock (m_lock)
                UpdateBrowser();
        }

        /// <summary>
        /// Checks if a disk is removed, and if so, updates the display.
        /// </summary>
        private void OnDiskRemoved(string driveName)
        {
            lock (m_lock)
            {
                // Contains is a substring test, so a root named "E:\" matches the drive name "E".
                // An affected pane jumps to the user data drive before the refresh.
                if (m_leftBrowseDirInfo.CurPos.Root.Name.Contains(driveName))
                    ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);

                if (m_sendBothLeftAndRight && m_rightBrowseDirInfo.CurPos.Root.Name.Contains(driveName))
                    ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);

                UpdateBrowser();
            }
        }

        /// <summary>
        /// Change the LimitDirInfo for the selected pane to the path. In this case, drivePath is a *relative* root.
        /// </summary>
        protected void ChangeDisk(BrowserPaneType pane, string drivePath)
        {
            // The current directory and the limit are both the mapped root, so the pane starts at
            // the top of its allowed area.
            if (pane == BrowserPaneType.LeftPane)
                m_leftBrowseDirInfo = new LimitDirInfo(GetRootDir(drivePath), GetRootDir(drivePath));
            else
                m_rightBrowseDirInfo = new LimitDirInfo(GetRootDir(drivePath), GetRootDir(drivePath));
        }

        /// <summary>
        /// Change the CurPos for the left side
        /// </summary>
        private LimitDirInfo CreateDirInfoForPath(string dirPath)
        {
            var toChangeToLimDirInfo = new DirectoryInfo(dirPath);
            // The limit comes from the path's mapped root, and then CurPos is replaced by the
            // requested directory. Existence is not checked here, but UpdateDirInfo falls back to
            // the limit on refresh if the directory is missing.
            return new LimitDirInfo(GetRootDir(toChangeToLimDirInfo.Root.Name), GetRootDir(toChangeToLimDirInfo.Root.Name))
            {
                CurPos = toChangeToLimDirInfo
            };
        }

        #endregion
        #region GeneralUtils

        protected void ReportError(string errorString)
        {
            // Clears any pending highlight so that it does not apply after a failed operation.
            lock (m_lock) m_highlightedPath = null;
            DisplayHandler.ReportError(errorString);
        }

        protected void UpdateDirInfo(ref LimitDirInfo curDi)
        {
            // DirectoryInfo caches Exists, so Refresh is needed before the check. Only the current
            // directory falls back, and the limit itself is not checked.
            curDi.CurPos.Refresh();
            curDi.Limit.Refresh();
            if (!curDi.CurPos.Exists) curDi.CurPos = curDi.Limit;
        }

        /// <summary>
        ///     Calls the DirChanged delegate handler
        /// </summary>
        protected void CallDirChanged(string path)
        {
            // Handlers run synchronously on the caller's thread, with this handler as the source.
            if (DirUpdated != null) DirUpdated(this, path);
        }
        #endregion

        private bool IsHighlightedItem(DirItem item)
        {
            // Exact, case-sensitive match against the full path. A path that differs only in case
            // is not highlighted.
            return item.ItemFullPath.Equals(m_highlightedPath);
        }

        // specify which source called for the change to prevent infinite event loops
        public delegate void DirectoryContentsUpdatedHandler(object source, string dir);
    }
}
