/*
 * Keeps one or two browser panes in step with the file system and with commands that arrive from a
 * display. A command enters through InputFromDisplay and runs under m_lock through
 * HandleFileCommand, which moves a pane or calls a FileSystemFuncs operation. UpdateBrowser then
 * rebuilds each pane into the shared m_guiData: it refreshes the pane's directory, lists its
 * contents, reads metadata, applies any pending highlight and makes display names, and sends the
 * result to the display handler only while the UI is enabled. Disk add and remove events, and
 * DirUpdated events from other handlers routed into DirectoryContentsChanged, start the same
 * refresh, and every path that touches pane state takes m_lock. Derived classes supply the
 * extension filter and must set m_guiData, MdReader and the top level directories before the first
 * refresh runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    /// <summary>
    /// A FileBrowserCommandHandler is an object that manages a file browser.
    /// </summary>
    public abstract class FileBrowserCommandHandler
    {
        #region Fields

        #region Statics
        /// <summary>
        /// The trace source for the <see cref="FileBrowserCommandHandler"/>.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FileBrowserCommandHandler", SourceLevels.Information);
        #endregion

        #region Protected and Private Variables
        /// <summary>
        /// The left directory info.
        /// </summary>
        protected LimitDirInfo m_leftBrowseDirInfo;

        /// <summary>
        /// The right directory info.
        /// </summary>
        protected LimitDirInfo m_rightBrowseDirInfo;

        /// <summary>
        /// The path to highlight in the left panel.
        /// </summary>
        protected string m_highlightedPath;

        /// <summary>
        /// The gui data.
        /// </summary>
        protected FileNavigatorAssignerArgs m_guiData;

        /// <summary>
        /// True if the left and right panels are sent.
        /// </summary>
        protected readonly bool m_sendBothLeftAndRight;

        /// <summary>
        /// Receives every browse data message and error report; it is set only once, in the
        /// constructor.
        /// </summary>
        private IFileBrowserDisplayHandler m_displayHandler;

        /// <summary>
        /// Called on each listed item after metadata and highlighting, so display names are made
        /// last in each pane refresh.
        /// </summary>
        private readonly DisplayNameCreator m_displayNameCreator;
        /// <summary>
        /// Null when no showfile is active; otherwise it holds exactly the one entry built by
        /// UpdateBannedPaths, and it is handed unchanged to delete, move and rename.
        /// </summary>
        private IEnumerable<Tuple<string, string>> m_bannedPathsInfo;
        /// <summary>
        /// Both GetRootDir and GetBrowseLimit compare against this value, so it must be set before
        /// the first disk change or refresh.
        /// </summary>
        private string m_userTopLevelDir;
        /// <summary>
        /// Checked before UserTopLevelDir in GetBrowseLimit, so a path under both tops gets this
        /// one as its limit.
        /// </summary>
        private string m_systemTopLevelDir;
        private string m_userTemplatesTopLevelDir;
        /// <summary>
        /// Used by ReadMetadata for every listed item, so it must be non-null before any pane
        /// refresh.
        /// </summary>
        private FileMetadataReader m_mdReader;

        #endregion
        #endregion

        #region Events
        /// <summary>
        /// Event that allows interested parties to get updated when the contents of the current directory are updated.
        /// Source: The object on which it is fired.
        /// Args: the dir whose contents has been updated.
        /// </summary>
        public DirectoryContentsUpdatedHandler DirUpdated;

        /// <summary>
        /// The command in progress changed event.
        /// </summary>
        public EventHandler<CommandProgressEventArgs> CommandInProgressChanged;

        #endregion

        #region Constructors
        /// <summary>
        /// Protected Constructor.
        /// </summary>
        /// <param name="displayHandler">The file browser display handler.</param>
        /// <param name="dnc">The display name creator.</param>
        /// <param name="sendBothLeftAndRight">True if both left and right browser panels are to be updated.</param>
        protected FileBrowserCommandHandler(IFileBrowserDisplayHandler displayHandler, DisplayNameCreator dnc, bool sendBothLeftAndRight)
        {
            // Goes through the private setter, which leaves the display handler fixed for the
            // object's lifetime.
            DisplayHandler = displayHandler;
            m_displayNameCreator = dnc;
            m_sendBothLeftAndRight = sendBothLeftAndRight;
            // Both disk handlers take m_lock and refresh, so a disk change can arrive on another
            // thread while a command is running and simply waits for it.
            FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
            FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
        }


        #endregion

        #region Properties, Delegates and Enums
        /// <summary>
        /// Handler for updates of a directory's contents.
        /// </summary>
        public delegate void DirectoryContentsUpdatedHandler(object source, string dir);

        #region Properties


        /// <summary>
        /// Gets the display handler.
        /// </summary>
        protected IFileBrowserDisplayHandler DisplayHandler
        {
            get { return m_displayHandler; }
            private set { m_displayHandler = value; }
        }

        /// <summary>
        /// Gets the display name creator.
        /// </summary>
        protected DisplayNameCreator DisplayNameCreator
        {
            get { return m_displayNameCreator; }
        }

        /// <summary>
        /// Gets or sets the banned paths info: an enumerable of Paths and their respective human level description of why they are banned.
        /// </summary>
        protected IEnumerable<Tuple<string, string>> BannedPathsInfo
        {
            get { return m_bannedPathsInfo; }
            set { m_bannedPathsInfo = value; }
        }

        /// <summary>
        /// Gets or sets the full path of the top level user dir.
        /// </summary>
        protected string UserTopLevelDir
        {
            get { return m_userTopLevelDir; }
            set { m_userTopLevelDir = value; }
        }

        /// <summary>
        /// Gets or sets the full path of the top level system dir.
        /// </summary>
        protected string SystemTopLevelDir
        {
            get { return m_systemTopLevelDir; }
            set { m_systemTopLevelDir = value; }
        }

        /// <summary>
        /// Gets or sets the full path of the top level dir to display for templates of the User.
        /// </summary>
        protected string UserTemplatesTopLevelDir
        {
            get { return m_userTemplatesTopLevelDir; }
            set { m_userTemplatesTopLevelDir = value; }
        }

        /// <summary>
        /// Gets or sets the file metadata reader.
        /// </summary>
        protected FileMetadataReader MdReader
        {
            get { return m_mdReader; }
            set { m_mdReader = value; }
        }

        #endregion
        #endregion

        #region Public Methods


        /// <summary>
        /// Sets the banned paths.
        /// </summary>
        /// <param name="activeShowfilePath">The path to the active showfile.</param>
        public void UpdateBannedPaths(string activeShowfilePath)
        {
            // A blank path clears the list to null instead of storing an empty entry.
            if (string.IsNullOrWhiteSpace(activeShowfilePath))
            {
                m_bannedPathsInfo = null;
                return;
            }

            m_bannedPathsInfo = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(activeShowfilePath, "Active showfile")
            };
        }

        /// <summary>
        /// Called when a directory's contents changes.
        /// </summary>
        /// <param name="source">Source of the call.</param>
        /// <param name="changeDirPath">The dir which is updated. </param>
        public void DirectoryContentsChanged(object source, string changeDirPath)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "DirectoryContentsChanged: '{0}' ", changeDirPath);
            // Skips events this object raised itself; InputFromDisplay has already refreshed
            // before it raises DirUpdated.
            if (source as FileBrowserCommandHandler == this)
            {
                return;
            }
            lock (m_lock)
            {
                // The full path is compared with ordinal, case-sensitive equality, so "C:\Shows\"
                // and "C:\Shows" do not match and no refresh happens.
                if (Path.GetFullPath(changeDirPath).Equals(m_leftBrowseDirInfo.CurPos.FullName) ||
                    (m_sendBothLeftAndRight && Path.GetFullPath(changeDirPath).Equals(m_rightBrowseDirInfo.CurPos.FullName)))
                {
                    UpdateBrowser();
                }
            }
        }

        public void SetBrowserUiEnabled(bool uiIsEnabled)
        {
            lock (m_lock)
            {
                // Repeated calls with the same value do nothing, so no extra refreshes or messages
                // reach the display.
                if (m_browserUiEnabled != uiIsEnabled)
                {
                    m_browserUiEnabled = uiIsEnabled;
                    if (m_browserUiEnabled)
                    {
                        // Turning the UI back on does a full refresh, because updates made while
                        // it was off were never sent.
                        UpdateBrowser();
                    }
                    else
                    {
                        // A fresh args object is sent instead of m_guiData, so the display gets
                        // only the disabled flag and none of the pane data.
                        DisplayHandler.SendBrowseData(new FileNavigatorAssignerArgs { BrowserIsEnabled = m_browserUiEnabled });
                    }
                }
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Updates the browser.
        /// </summary>
        public virtual void UpdateBrowser()
        {
            lock (m_lock)
            {
                try
                {
                    // The left pane is always rebuilt; its results are written into the shared
                    // m_guiData rather than into a new object.
                    UpdateLeftPane();

                    if (m_sendBothLeftAndRight)
                    {
                        UpdateRightPane();
                    }

                    // While the UI is disabled the panes are still rebuilt, so m_guiData stays
                    // current for when it is enabled again.
                    if (m_browserUiEnabled)
                    {
                        DisplayHandler.SendBrowseData(m_guiData);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions stop here and are not rethrown, so disk handlers and
                    // InputFromDisplay carry on after a failed refresh and the user sees only the
                    // generic message.
                    s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateBrowser: Exception {0}", ex);

                    ReportError("Error updating browser!");
                }
            }
        }

        private void UpdateLeftPane()
        {
            // Refreshes first, so a current directory that was deleted falls back to the limit
            // before it is listed.
            UpdateDirInfo(ref m_leftBrowseDirInfo);
            m_guiData.LhsBrowseDir = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.CurPos);
            // The limit is worked out from the pane's own directory item, so it follows whichever
            // top level tree the pane is now in.
            m_guiData.LhsBrowseDir.UpdateBrowseLimit(GetBrowseLimit(m_guiData.LhsBrowseDir));
            // Only items that match the derived class's extension patterns are listed.
            m_guiData.LhsDirItems = FileSystemFuncs.GetDirContents(m_leftBrowseDirInfo, GetExtensionPatterns());
            ReadMetadata(m_guiData.LhsDirItems);
            // The drive list is read again on every refresh, which is how OnDiskAdded makes a new
            // disk appear.
            m_guiData.AvailableLhsDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();

            // Highlighting runs only on the left pane and must come after the items are listed,
            // since it searches them.
            ApplyHighlight();

            m_guiData.LhsDirItems.ForEach(DisplayNameCreator.MakeDisplayName);
        }

        private IEnumerable<string> GetExtensionPatterns()
        {
            // Turns each filter entry into a wildcard pattern; for example ".abc" becomes "*.abc".
            // The Select is lazy, so the list is read when the contents are listed.
            return GetExtensionFilterList().Select(x => "*" + x);
        }

        private void ApplyHighlight()
        {
            // With nothing pending, the highlight state is left untouched.
            if (string.IsNullOrWhiteSpace(m_highlightedPath))
            {
                return;
            }
            // Only the first item whose full path matches exactly is flagged.
            var server = m_guiData.LhsDirItems.FirstOrDefault(IsHighlightedItem);
            if (server != null)
            {
                server.IsServerHighlighted = true;
            }
            // The highlight is used once: it is cleared after one refresh whether or not a
            // matching item was found.
            m_highlightedPath = null;
        }

        private void UpdateRightPane()
        {
            // Same steps as the left pane but without highlighting, so NewDir and LocateDir
            // highlights show only on the left.
            UpdateDirInfo(ref m_rightBrowseDirInfo);
            m_guiData.RhsBrowseDir = FileSystemFuncs.GetDirItem(m_rightBrowseDirInfo.CurPos);
            m_guiData.RhsBrowseDir.UpdateBrowseLimit(GetBrowseLimit(m_guiData.RhsBrowseDir));
            m_guiData.RhsDirItems = FileSystemFuncs.GetDirContents(m_rightBrowseDirInfo, GetExtensionPatterns());
            ReadMetadata(m_guiData.RhsDirItems);
            m_guiData.AvailableRhsDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();

            m_guiData.RhsDirItems.ForEach(DisplayNameCreator.MakeDisplayName);
        }

        private void ReadMetadata(IEnumerable<DirItem> itemList)
        {
            foreach (var item in itemList)
            {
                // Directories and files go down separate metadata paths inside the reader, chosen
                // per item.
                item.ItemMetaData = MdReader.GetMetadata(item);
            }
        }

        /// <summary>
        /// Called when there is file or folder command from the display.
        /// </summary>
        /// <param name="valEvArg">The value event argument.</param>
        public virtual void InputFromDisplay(ValueEventArgs valEvArg)
        {
            // Any args of another type are traced and dropped with no refresh and no in-progress
            // notices.
            var args = valEvArg as FileCmdAssignerArgs;
            if (args == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "InputFromDisplay: invalid argument.");
                return;
            }
            try
            {
                HandleFileCommand(args);
            }
            catch (FileOpException ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "FileOpException during file op {0}", ex);

                // A FileOpException's own message reaches the user; any other exception, including
                // an empty argument list hitting First(), gets the generic text below.
                ReportError(ex.Message);
            }
            catch (Exception ex)
            {

                s_trace.TraceEvent(TraceEventType.Error, 0, "Exception during file op {0}", ex);

                ReportError("Error during file command!");
            }

            finally
            {
                // The finally block clears the in-progress state with null even when the command
                // threw.
                OnCommandInProgress(null);
            }

            // The refresh runs after every command, so both successful and failed operations show
            // the real directory state.
            UpdateBrowser();

            string leftPath, rightPath;
            // The current paths are read under the lock, but DirUpdated is raised after the lock
            // is released, so subscribers run without holding m_lock.
            lock (m_lock)
            {
                leftPath = m_leftBrowseDirInfo.CurPos.FullName;
                rightPath = m_sendBothLeftAndRight ? m_rightBrowseDirInfo.CurPos.FullName : null;
            }

            CallDirChanged(leftPath);

            // Without both panes, rightPath is null and no event is raised for it.
            if (m_sendBothLeftAndRight)
            {
                CallDirChanged(rightPath);
            }
        }

        private void OnCommandInProgress(FileCommand? fileCommand)
        {
            try
            {
                // Subscriber exceptions are only traced, so a faulty listener cannot abort a
                // command or skip the refresh that follows.
                CommandInProgressChanged?.Invoke(this, new CommandProgressEventArgs(fileCommand));
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Exception during OnCommandInProgress {0}", e);
            }
        }

        private void HandleFileCommand(FileCmdAssignerArgs args)
        {
            // Listeners hear about the command before the lock is taken, so they are told even
            // while another thread holds the pane state.
            OnCommandInProgress(args.FileCmd);
            lock (m_lock) switch (args.FileCmd)
            {
                case FileCommand.ChangeDir:
                    // Only the first entry of FirstArgument is used for a directory change; an
                    // empty value means go up one level.
                    ChangeDir(args.PaneType, args.FirstArgument.First());
                    break;
                case FileCommand.ChangeDisk:
                    // The disk name is mapped through GetRootDir here, and ChangeDisk maps it
                    // again; for the user data drive the second call gets UserTopLevelDir itself.
                    ChangeDisk(args.PaneType, GetRootDir(args.FirstArgument.First()));
                    break;
                case FileCommand.LocateDir:
                    // Always replaces the left pane whatever PaneType says, since highlighting
                    // only runs on the left.
                    m_leftBrowseDirInfo = GetLocateDirInfo(args.FirstArgument.First());
                    // With a file name in SecondArgument, that file inside the located directory
                    // is highlighted on the next refresh; with none, any earlier pending highlight
                    // is cleared.
                    m_highlightedPath =
                        args.SecondArgument != null ? Path.Combine(args.FirstArgument.First(), args.SecondArgument) : null;
                    break;
                case FileCommand.SetSystemTemplateFilesMode:
                    SetFilesMode(args.PaneType, SystemTopLevelDir);
                    break;
                case FileCommand.SetUserTemplateFilesMode:
                    SetFilesMode(args.PaneType, UserTemplatesTopLevelDir);
                    break;
                case FileCommand.SetUserFilesMode:
                    SetFilesMode(args.PaneType, UserTopLevelDir);
                    break;
                case FileCommand.Delete:
                    // Delete, Move and Rename get the banned list, which may be null; Copy and
                    // SetAttributes do not.
                    FileSystemFuncs.UserDeleteFiles(args.FirstArgument, BannedPathsInfo);
                    break;
                case FileCommand.Copy:
                    FileSystemFuncs.UserCopyFiles(args.FirstArgument, args.SecondArgument, GetExtensionFilterList());
                    break;
                case FileCommand.Move:
                    FileSystemFuncs.UserMoveFiles(args.FirstArgument, args.SecondArgument, BannedPathsInfo,
                                                  GetExtensionFilterList());
                    break;
                case FileCommand.NewDir:
                    // The new folder is highlighted on the refresh that InputFromDisplay does
                    // next.
                    m_highlightedPath = FileSystemFuncs.UserCreateNewFolder(args.FirstArgument.First()).FullName;
                    break;
                case FileCommand.Rename:
                    FileSystemFuncs.UserRenamePath(args.FirstArgument.First(), args.SecondArgument, BannedPathsInfo);
                    break;
                case FileCommand.SetAttributes:
                    FileSystemFuncs.UserSetAttributes(args.FirstArgument, args.Attributes);
                    break;
                default:
                    // Unknown commands are only traced, yet InputFromDisplay still refreshes and
                    // raises DirUpdated afterwards.
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Error, Unhandled FileCommand '{0}'", args.FileCmd);
                    break;
            }
        }



        /// <summary>
        /// Gets the root directory of the given path, a helper method.
        /// </summary>
        /// <param name="diskName">The disk name.</param>
        protected virtual string GetRootDir(string diskName)
        {
            // Only the first character of each name is compared, case-sensitively; for example,
            // with a user data drive name of "D:", the name "D:\" returns UserTopLevelDir. An
            // empty diskName throws.
            if (diskName[0] == FileSystemFuncs.DiskMgr.UserDataDriveName[0])
            {
                return UserTopLevelDir;
            }
            // The user drive is checked first, so if both drive names start with the same letter
            // the user directory wins. Any other disk is returned unchanged.
            return (diskName[0] == FileSystemFuncs.DiskMgr.SystemDataDriveName[0]) ? SystemTopLevelDir : diskName;
        }

        /// <summary>
        /// Gets the browse limit of the specified dir item.
        /// </summary>
        /// <param name="item">The directory item.</param>
        protected virtual string GetBrowseLimit(DirItem item)
        {
            // This is a plain prefix test: with SystemTopLevelDir "C:\Sys", the path
            // "C:\SysOther\a" also gets "C:\Sys" as its limit.
            if (item.ItemFullPath.StartsWith(SystemTopLevelDir))
            {
                return SystemTopLevelDir;
            }
            if (item.ItemFullPath.StartsWith(UserTopLevelDir))
            {
                return UserTopLevelDir;
            }
            // Items outside both top level directories can be browsed up to their drive root.
            return item.ItemRoot;
        }


        private void ChangeDir(BrowserPaneType panelType, string dirToDisplay)
        {
            var limitDirInfo = GetPaneDirInfo(panelType);

            // A null or empty target steps up one level; any other value asks FileSystemFuncs to
            // move to that directory within the pane's current limit.
            limitDirInfo = String.IsNullOrEmpty(dirToDisplay)
                               ? FileSystemFuncs.AscendBrowseDir(limitDirInfo)
                               : FileSystemFuncs.ChangeBrowseDir(limitDirInfo, dirToDisplay, false);
            SetPaneDirInfo(panelType, limitDirInfo);
        }

        private void SetFilesMode(BrowserPaneType panelType, string dirToDisplay)
        {
            var limitDirInfo = GetPaneDirInfo(panelType);

            // Both the current position and the limit become the mode's top directory, so the pane
            // is confined to that tree.
            limitDirInfo = SetAndCheckNewLimitDirInfo(limitDirInfo, dirToDisplay, dirToDisplay);
            SetPaneDirInfo(panelType, limitDirInfo);
        }

        private void SetPaneDirInfo(BrowserPaneType panelType, LimitDirInfo limitDirInfo)
        {
            if (panelType == BrowserPaneType.LeftPane)
            {
                m_leftBrowseDirInfo = limitDirInfo;
            }
            else
            {
                m_rightBrowseDirInfo = limitDirInfo;
            }
        }

        private LimitDirInfo GetPaneDirInfo(BrowserPaneType panelType)
        {
            return (panelType == BrowserPaneType.LeftPane) ? m_leftBrowseDirInfo : m_rightBrowseDirInfo;
        }

        private LimitDirInfo SetAndCheckNewLimitDirInfo(LimitDirInfo currentLimitDirInfo, string newCurPath, string newLimitPath)
        {
            // Every failure path returns the unchanged current info, so a bad mode switch leaves
            // the pane where it was.
            if (string.IsNullOrWhiteSpace(newCurPath))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                    "SetAndCheckNewLimitDirInfo: the new current path was not a valid string");
                return currentLimitDirInfo;
            }
            if (string.IsNullOrWhiteSpace(newLimitPath))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                    "SetAndCheckNewLimitDirInfo: the new limit path was not a valid string");
                return currentLimitDirInfo;
            }
            try
            {
                var newLimitDirInfo = new LimitDirInfo(newCurPath, newLimitPath);
                // Both directories must exist; a missing template or user directory is traced and
                // ignored.
                if (newLimitDirInfo.CurPos.Exists && newLimitDirInfo.Limit.Exists)
                {
                    return newLimitDirInfo;
                }

                s_trace.TraceEvent(TraceEventType.Warning, 0,
                    "SetAndCheckNewLimitDirInfo: Non existent directory when checking: {0}", newLimitDirInfo);

                return currentLimitDirInfo;
            }
            catch (Exception e)
            {

                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "SetAndCheckNewLimitDirInfo: Cannot switch {0}", e);
                return currentLimitDirInfo;
            }
        }

        private void OnDiskAdded(string id)
        {
            lock (m_lock)
            {
                // The refresh is all that is needed, because it reads the drive list again.
                UpdateBrowser();
            }
        }

        private void OnDiskRemoved(string driveName)
        {
            lock (m_lock)
            {
                // A substring test on the root name; for example, a root of "E:\" contains a
                // removed drive name of "E:".
                if (m_leftBrowseDirInfo.CurPos.Root.Name.Contains(driveName))
                {
                    // A pane on the removed drive is moved to the user data drive, which
                    // GetRootDir maps to UserTopLevelDir.
                    ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
                }

                // The right pane is checked only when both panes are sent.
                if (m_sendBothLeftAndRight && m_rightBrowseDirInfo.CurPos.Root.Name.Contains(driveName))
                {
                    ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
                }

                UpdateBrowser();
            }
        }

        /// <summary>
        /// Changes the disk.
        /// </summary>
        protected void ChangeDisk(BrowserPaneType pane, string drivePath)
        {
            // Current position and limit are both set to the mapped root, with no existence check,
            // unlike SetFilesMode.
            if (pane == BrowserPaneType.LeftPane)
            {
                m_leftBrowseDirInfo = new LimitDirInfo(GetRootDir(drivePath), GetRootDir(drivePath));
            }
            else
            {
                m_rightBrowseDirInfo = new LimitDirInfo(GetRootDir(drivePath), GetRootDir(drivePath));
            }
        }
        
        private LimitDirInfo GetLocateDirInfo(string displayFile)
        {
            var newCurPos = new DirectoryInfo(displayFile);
            // The limit is the mapped root of the target's own drive, while the current position
            // is the target directory itself; if that directory does not exist, the next
            // UpdateDirInfo falls back to the limit.
            return new LimitDirInfo(GetRootDir(newCurPos.Root.Name), GetRootDir(newCurPos.Root.Name))
            {
                CurPos = newCurPos
            };
        }

        /// <summary>
        /// Reports an error.
        /// </summary>
        /// <param name="errorString">The error string.</param>
        protected void ReportError(string errorString)
        {
            // Clears any pending highlight, so a highlight set by a failed command is not shown;
            // the lock is released before the display handler is called.
            lock (m_lock) m_highlightedPath = null;
            DisplayHandler.ReportError(errorString);
        }

        /// <summary>
        /// Updates the directory info
        /// </summary>
        /// <param name="curDi">The cur-di.</param>
        protected void UpdateDirInfo(ref LimitDirInfo curDi)
        {
            // Both are refreshed so that Exists reflects the disk now and not cached state from an
            // earlier check.
            curDi.CurPos.Refresh();
            curDi.Limit.Refresh();
            if (!curDi.CurPos.Exists)
            {
                // Falls back to the limit, not the nearest existing parent; the ref parameter lets
                // the new current position reach the caller's field.
                curDi.CurPos = curDi.Limit;
            }
        }

        /// <summary>
        /// Calls the directory contents changed handler.
        /// </summary>
        protected void CallDirChanged(string path)
        {
            // With no subscribers this does nothing; DirectoryContentsChanged on other handlers is
            // a matching subscriber.
            DirUpdated?.Invoke(this, path);
        }
        #endregion

        #region Private - Helper Methods
        #region Accessor Methods
        #region GetAccessors

        private bool IsHighlightedItem(DirItem diritem)
        {
            // Ordinal, case-sensitive, exact match against the pending highlight path.
            return diritem.ItemFullPath.Equals(m_highlightedPath);
        }

        /// <summary>
        /// Guards the pane infos, highlight, UI flag and m_guiData. C# lock is reentrant, so the
        /// nested locks in OnDiskAdded, OnDiskRemoved and UpdateBrowser do not deadlock.
        /// </summary>
        protected readonly object m_lock = new object();
        /// <summary>
        /// Starts enabled, so refreshes are sent to the display until SetBrowserUiEnabled(false) is
        /// called.
        /// </summary>
        protected bool m_browserUiEnabled = true;
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Entries are used raw for copy and move and with a "*" prefix for listing, so ".abc"
        /// filters the listing by "*.abc".
        /// </summary>
        protected abstract List<string> GetExtensionFilterList();
    }
}
