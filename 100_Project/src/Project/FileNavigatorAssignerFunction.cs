/*
 * Keeps a two-pane file browser (source and destination folders) and sends its state to displays
 * as a FileNavigatorAssignerArgs. Input takes file commands, changes the browse positions or runs
 * file operations through FileSystemFuncs, then always calls UpdateBrowser. UpdateBrowser rebuilds
 * the whole args object: it checks that both folders still exist, reads their contents and
 * metadata, lists the drives and resolves any pending highlight. Disk add and remove events and
 * outside directory-change notices also call UpdateBrowser. All of these hold browseLock, which
 * guards the browse positions, the args and the pending highlight path, so refreshes and commands
 * never interleave.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace Project {
    public class FileNavigatorAssignerFunction : AssignerFunction {
        /// <summary>
        /// Taken again by UpdateBrowser while Input and the disk handlers already hold it; Monitor
        /// locks are reentrant, so this nesting does not deadlock.
        /// </summary>
        protected readonly object browseLock = new object();

        /// <summary>
        /// One instance that every refresh overwrites field by field before it is sent to the
        /// displays.
        /// </summary>
        protected FileNavigatorAssignerArgs browserArgs;
        protected LimitDirInfo srcBrowseInfo;
        protected LimitDirInfo destBrowseInfo;
        /// <summary>
        /// Path to highlight on the next refresh only; UpdateBrowser and ShowError both clear it.
        /// </summary>
        protected string highlightPath;

        protected bool firstUpdate = true;
        /// <summary>
        /// Id returned for the copy/move wait dialog; null when no dialog is shown.
        /// </summary>
        private Guid? waitDialogId;

        /// <summary>
        /// Raised through OnBrowseDirChanged.
        /// </summary>
        public BrowseDirChangedHandler BrowseDirChanged;
        private string userTopLevelDir;
        private string systemTopLevelDir;
        private string fileNameFilterTerm;
        private PartitionLoader mdReader;

        protected FileNavigatorAssignerFunction(string name, AssignerRegularity regularity, int number, int subNumber, DisplayAs displayAs )
            : base( name,regularity,number,subNumber,displayAs,null,InputValidity.COLOUR,OutputValidity.RGBB,DisplayUnits.BUILT_IN,LedColourType.VISION_WORLD_STRIP_DRIVER,true ) {
            // Disk events call into this instance from whichever thread raises them, which is why
            // those handlers take browseLock.
            var diskMgr = FileSystemFuncs.DiskMgr;
            diskMgr.DiskAddHandler += OnDiskAdded;
            diskMgr.DiskRemHandler += new DiskManager.DiskChangeHandler( OnDiskRemoved );
        }

        /// <summary>
        /// Trace source for this file navigator assigner function.
        /// </summary>
        protected static readonly SeverityTraceSource trace = new SeverityTraceSource( "FileNavigatorAssignerFunction",true );

        /// <summary>
        /// Returns and sets the user top level folder that the navigator
        /// will look up to.
        /// </summary>
        protected string UserTopLevelDir {
            get { return userTopLevelDir; }
            set { userTopLevelDir = value; }
        }

        /// <summary>
        /// Returns and sets the system top level folder that the navigator
        /// will look up to.
        /// </summary>
        protected string SystemTopLevelDir {
            get { return systemTopLevelDir; }
            set { systemTopLevelDir = value; }
        }


        /// <summary>
        /// Returns and sets the file name filter to use on directory contents.
        /// </summary>
        protected string FileNameFilterTerm {
            get { return fileNameFilterTerm; }
            set { fileNameFilterTerm = value; }
        }

        /// <summary>
        /// Returns and sets the meta data reader.
        /// </summary>
        protected PartitionLoader MdReader {
            get { return mdReader; }
            set { mdReader = value; }
        }

        #region Event handling
        /// <summary>
        /// This is called whenever the browsed dir gets a notification
        /// that it's content changed.
        /// </summary>
        public void DirectoryContentsChanged( object sender,string path ) {
            // A notice whose sender is this instance is ignored, because Input already refreshes
            // after its own commands.
            FileNavigatorAssignerFunction.trace.TraceEvent( TraceEventType.Information, 0, "DirectoryContentsChanged: '{0}' {1}", Name,path );
            // Did we trigger this change?
            if ( sender as FileNavigatorAssignerFunction == this ) {
                return;
            }

            // lockTaken is set only once the monitor is really acquired, so the finally block
            // never exits a lock it does not hold.
            bool lockTaken = false;
            try {
                Monitor.Enter( browseLock,ref lockTaken );
                // Check if the directories we are browsing still exist?
                if ( Path.GetFullPath( path ).Equals( srcBrowseInfo.CurPos.FullName ) || Path.GetFullPath( path ).Equals( destBrowseInfo.CurPos.FullName ) ) {
                    // Refreshes only when the changed path, made absolute, equals one side's
                    // current folder exactly; string Equals is ordinal and case-sensitive, so a
                    // change in a subfolder does not refresh.
                    UpdateBrowser();
                }

            } finally {
                if ( lockTaken ) {
                    Monitor.Exit( browseLock );
                }
            }
        }

        /// <summary>
        /// Updates the browsing directory contents.
        /// </summary>
        public virtual void UpdateBrowser() {
            bool lockTaken = false;
            try {
                // The same lock pattern as the event handlers, so a direct call from outside is
                // serialised too.
                Monitor.Enter( browseLock,ref lockTaken );
                // Make sure that the target directory does
                // still exist.
                try {
                    // DirectoryInfo caches Exists, so both sides are checked again before
                    // GetDirItem reads them; a side whose folder has gone falls back to its limit
                    // folder.
                    EnsureCurrentDirExists( ref srcBrowseInfo );
                    EnsureCurrentDirExists( ref destBrowseInfo );
                    // Setup the source side
                    browserArgs.SrcBrowseDir = FileSystemFuncs.GetDirItem(srcBrowseInfo.CurPos);
                    // Each side gets its own limit from its path, so the two panes can sit under
                    // different top folders.
                    browserArgs.SrcBrowseDir.BrowseLimit = GetBrowseLimit( browserArgs.SrcBrowseDir);

                    // Setup the destination side
                    browserArgs.DestBrowseDir = FileSystemFuncs.GetDirItem(destBrowseInfo.CurPos);
                    browserArgs.DestBrowseDir.BrowseLimit = GetBrowseLimit( browserArgs.DestBrowseDir);

                    // Get the contents
                    browserArgs.SrcDirItems = FileSystemFuncs.GetDirContents(srcBrowseInfo,FileNameFilterTerm);
                    // Metadata is read for both listings before they are sent, and only for files.
                    ReadMetaData( browserArgs.SrcDirItems );
                    browserArgs.DestDirItems = FileSystemFuncs.GetDirContents(destBrowseInfo,FileNameFilterTerm);
                    ReadMetaData( browserArgs.DestDirItems );

                    // Fill in the drives
                    browserArgs.AvailableSrcDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();
                    // Both drive lists come from separate calls to the same source.
                    browserArgs.AvailableDestDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();

                    // Highlight item
                    browserArgs.HighlightedSrcDirItem = null;
                    // A directory is tried before a file. A path that no longer exists gives no
                    // highlight, and the path is cleared in every case, so it never carries over
                    // to a later refresh.
                    if ( !string.IsNullOrWhiteSpace( highlightPath ) ) {
                        if ( Directory.Exists( highlightPath ) ) {
                            browserArgs.HighlightedSrcDirItem = new DirItem( new DirectoryInfo( highlightPath ) );
                        }
                        else if ( File.Exists( highlightPath ) ) {
                            browserArgs.HighlightedSrcDirItem = FileSystemFuncs.GetDirItem( new FileInfo( highlightPath ) );
                        }
                    }
                    highlightPath = null;
                    // Sent only after every field is filled in; on any exception nothing is sent
                    // and the error is shown instead.
                    SendToDisplays( browserArgs );
                } catch ( Exception ex ) {
                    FileNavigatorAssignerFunction.trace.TraceEvent( TraceEventType.Error,0,"UpdateBrowser: Exception {0}",ex );
                    ShowError( "Error updating browser!" );
                }

            } finally {
                if ( lockTaken ) {
                    Monitor.Exit( browseLock );
                }
            }
        }

        /// <summary>
        /// Directories keep their metadata unchanged; each file gets the result of
        /// MdReader.SortPlugin on its full path, so MdReader must be set before the first refresh.
        /// </summary>
        private void ReadMetaData( IEnumerable<DirItem> items ) {
            foreach ( DirItem dirItem in items ) {
                if ( !dirItem.IsDirectoryType ) {
                    dirItem.ItemMetaData = MdReader.SortPlugin( dirItem.ItemFullPath );
                }
            }
        }
        #endregion

        #region Command handling

        /// <summary>
        /// Every input leads to a refresh, even a value that is not a file command; the refresh
        /// runs after the wait dialog has been closed.
        /// </summary>
        protected override void Input( ValueEventArgs valEvArg ) {
            lock ( browseLock ) {
            try {
                // Any other ValueEventArgs runs no command and only leads to the refresh below.
                if ( valEvArg is FileCmdAssignerArgs ) {
                    FileCmdAssignerArgs fileCmd = valEvArg as FileCmdAssignerArgs;
                    // Called inside the try so the finally block below closes the dialog even when
                    // a command throws.
                    PreCommandAdjustment(fileCmd);
                    switch ( fileCmd.FileCmd ) {
                        case FileCommand.SOURCE_CHANGE_FOLDER:
                            srcBrowseInfo = ChangeBrowseDir( srcBrowseInfo,fileCmd.FirstArgument.First() );
                            break;
                        case FileCommand.DESTINATION_CHANGE_FOLDER:
                            destBrowseInfo = ChangeBrowseDir( destBrowseInfo, fileCmd.FirstArgument.First() );
                            break;
                        case FileCommand.SOURCE_CHANGE_TOP:
                            // Both the current folder and the limit are set to the processed top
                            // path, so that side cannot browse above it.
                            srcBrowseInfo = CreateBrowseInfo(BuildSelectionString(fileCmd.FirstArgument.First()));
                            break;
                        case FileCommand.DESTINATION_CHANGE_TOP:
                            destBrowseInfo = CreateBrowseInfo(BuildSelectionString(fileCmd.FirstArgument.First()));
                            break;
                        case FileCommand.SET_SELECTION_ITEM:
                            // The limit becomes the drive root and the current folder the given
                            // directory. For example "D:\Shows" with second argument "a.show"
                            // browses D:\Shows under D:\ and highlights D:\Shows\a.show on the
                            // refresh.
                            srcBrowseInfo = CreateBrowseInfoAt(fileCmd.FirstArgument.First());
                            highlightPath = fileCmd.SecondArgument != null ? Path.Combine(fileCmd.FirstArgument.First(), fileCmd.SecondArgument) : null;
                            break;
                        case FileCommand.SOURCE_SYSTEM_TOP_CHANGE:
                            // Without a first argument the side starts at the top folder itself;
                            // the switch is kept only if both folders exist.
                            srcBrowseInfo = SwitchBrowseRoot(srcBrowseInfo, SystemTopLevelDir,
                                                            fileCmd.FirstArgument != null ? fileCmd.FirstArgument.FirstOrDefault() : SystemTopLevelDir);
                            break;
                        case FileCommand.SOURCE_USERDATA_TOP_CHANGE:
                            srcBrowseInfo = SwitchBrowseRoot(srcBrowseInfo, UserTopLevelDir,
                                                            fileCmd.FirstArgument != null ? fileCmd.FirstArgument.FirstOrDefault() : UserTopLevelDir);
                            break;
                        case FileCommand.DELETE:
                            // Delete, move and rename get the protected list from
                            // GetProtectedFiles; copy does not.
                            FileSystemFuncs.UserDeleteFiles( fileCmd.FirstArgument,GetProtectedFiles());
                            break;
                        case FileCommand.COPY:
                            FileSystemFuncs.UserCopyFiles( fileCmd.FirstArgument,fileCmd.SecondArgument,fileCmd.ThirdArgument);
                            break;
                        case FileCommand.MOVE:
                            FileSystemFuncs.UserMoveFiles( fileCmd.FirstArgument,fileCmd.SecondArgument, GetProtectedFiles(), fileCmd.ThirdArgument);
                            break;
                        case FileCommand.NEW_FOLDER:
                            // The new folder's full path becomes the highlight for the refresh
                            // that follows.
                            highlightPath = FileSystemFuncs.UserCreateNewFolder(fileCmd.FirstArgument.First()).FullName;
                            break;
                        case FileCommand.RENAME:
                            FileSystemFuncs.UserRenamePath(fileCmd.FirstArgument.First(),fileCmd.SecondArgument,GetProtectedFiles());
                            break;
                        case FileCommand.ADD:
                            FileSystemFuncs.UserSetAttributes(fileCmd.FirstArgument, fileCmd.Attributes);
                            break;
                        default:
                            trace.TraceEvent(TraceEventType.Error, 0, "Error, Unhandled FileCommand '{0}'", fileCmd.FileCmd);
                            break;
                    }
                }
            } catch ( FileOpException ex ) {
                // A FileOpException shows its own message; any other exception, such as First() on
                // an empty argument list, shows a generic message.
                trace.TraceEvent( TraceEventType.Error, 0, "FileOpException during file op {0}", ex );
                ShowError( ex.Message );
            }
            catch ( Exception ex ) {
                trace.TraceEvent( TraceEventType.Error, 0, "Exception during file op {0}", ex );
                ShowError( "Error during file command!" );
            }
            finally {
                // Runs on success and on failure, so waitDialogId is always cleared before the
                // refresh.
                PostCommandAdjustment();
            }
            // Inside the lock, so no disk or directory event can change the browse state between
            // the command and the refresh.
            UpdateBrowser();
            }
        }

        /// <summary>
        /// Only COPY and MOVE get a wait dialog, and only if none is already open.
        /// </summary>
        private void PreCommandAdjustment(FileCmdAssignerArgs fileCmd) {
            if (fileCmd.FileCmd == FileCommand.COPY || fileCmd.FileCmd == FileCommand.MOVE) {
                // Get a copy/move bubble up
                if (!waitDialogId.HasValue) {
                    // For example COPY gives the heading "COPY operation in progress".
                    string headCode = string.Format("{0} operation in progress", fileCmd.FileCmd);
                    RequestData requestData = new RequestData(DialogType.WAIT, headCode, "Please wait", NetworkDisplayScope.LOCAL_ONLY, AppDisplayScope.ALL);
                    // The returned id is kept so PostCommandAdjustment can pass it back to close
                    // this dialog.
                    waitDialogId = Singleton<TreeNodeManager>.Instance.MdManager.SelectIcon(requestData);
                }
            }
        }

        private void PostCommandAdjustment() {
            // Does nothing for commands that opened no dialog.
            if (waitDialogId.HasValue) {
                // Remove exiting bubble
                Singleton<TreeNodeManager>.Instance.MdManager.ToggleDevice(waitDialogId.Value);
                // Reset so the next copy or move can open a new dialog.
                waitDialogId = null;
            }
        }

        /// <summary>
        /// Built fresh on each call, so it always reflects the current value of
        /// Server.State.SaveStub.
        /// </summary>
        protected IEnumerable<Tuple<string, string>> GetProtectedFiles() {
            string activeShape = Singleton<TreeNodeManager>.Instance.Server.State.SaveStub;
            List<Tuple<string, string>> protectedFiles = new List<Tuple<string, string>>();
            // The list holds exactly one entry: the active show file path paired with a label.
            protectedFiles.Add(new Tuple<string, string>(activeShape, "Active showfile"));
            return protectedFiles;
        }

        /// <summary>
        /// This function can be overriden if batch building a navigated selection string
        /// is neccessary.
        /// </summary>
        /// <param name="selection"></param>
        /// <returns></returns>
        protected virtual string BuildSelectionString(string selection) {
            // By default the path is passed through unchanged; CreateBrowseInfo and the change-top
            // commands pass every path through here.
            return selection;
        }

        /// <summary>
        /// Returns the folder a directory item may be browsed up to.
        /// </summary>
        /// <param name="dirItem"></param>
        /// <returns></returns>
        protected string GetBrowseLimit( DirItem dirItem ) {
            // The system top folder is checked first, so if one top folder is a prefix of the
            // other, the system one wins. StartsWith(string) uses the current culture and is
            // case-sensitive; a path that differs only in case falls through to ItemRoot.
            if ( dirItem.ItemFullPath.StartsWith( SystemTopLevelDir ) ) {
                return SystemTopLevelDir;
            }
            if ( dirItem.ItemFullPath.StartsWith( UserTopLevelDir ) ) {
                return UserTopLevelDir;
            }
            // Outside both top folders a pane may browse up to its drive root.
            return dirItem.ItemRoot;
        }
        #endregion Command handling

        #region Member Functions
        /// <summary>
        /// Change's the current browse dir or a sub folder of it.
        /// </summary>
        /// <param name="browseInfo"></param>
        /// <param name="subFolder"></param>
        /// <returns></returns>
        private LimitDirInfo ChangeBrowseDir(LimitDirInfo browseInfo,string subFolder) {
            // A null or empty subfolder moves up one level; any other value is passed on to
            // FileSystemFuncs.ChangeBrowseDir.
            if (string.IsNullOrEmpty(subFolder)) {
                browseInfo = FileSystemFuncs.AscendBrowseDir(browseInfo);
            }
            else {
                browseInfo = FileSystemFuncs.ChangeBrowseDir(browseInfo, subFolder, false);
            }
            return browseInfo;
        }

        /// <summary>
        /// Change the device to navigate.
        /// </summary>
        /// <param name="browseInfo"></param>
        /// <param name="limit"></param>
        /// <param name="currentPos"></param>
        /// <returns></returns>
        private LimitDirInfo SwitchBrowseRoot(LimitDirInfo browseInfo, string limit, string currentPos) {
            try {
                // Built first and returned only when both folders exist, so a missing device
                // leaves the current position unchanged.
                LimitDirInfo buffer = new LimitDirInfo(currentPos, limit);
                if (buffer.CurPos.Exists && buffer.Limit.Exists) {
                    return buffer;
                }
                return browseInfo;
            }
            catch (Exception ex) {
                // A path that cannot be turned into browse info is logged and the old position
                // kept; the user sees no error.
                trace.TraceEvent(TraceEventType.Error, 0, "SwitchBrowseRoot: Cannot switch {0}", ex);
                return browseInfo;
            }
        }


        /// <summary>
        /// Used when a disk is added.
        /// </summary>
        /// <param name="drive"></param>
        private void OnDiskAdded(string drive) {
            // Refreshes both panes so the new drive shows in the drive lists.
            bool lockTaken = false;
            try {
                Monitor.Enter( browseLock,ref lockTaken );
                UpdateBrowser();
            } finally {
                if ( lockTaken ) {
                    Monitor.Exit( browseLock );
                }
            }
        }

        /// <summary>
        /// Handle drives that are removed while being browsed.
        /// </summary>
        /// <param name="drive"></param>
        private void OnDiskRemoved(string drive) {
            // Each side is checked separately; only a side on the removed drive is moved.
            bool lockTaken = false;
            try {
                Monitor.Enter( browseLock,ref lockTaken );
                // Check if we are browsing this drive
                if ( srcBrowseInfo.CurPos.Root.Name.Contains( drive ) ) {
                    // Uses string Contains, so for example drive "E:" matches root name "E:\"; the
                    // side is reset to the user data drive as both its current folder and its
                    // limit.
                    srcBrowseInfo = CreateBrowseInfo(FileSystemFuncs.DiskMgr.UserDataDriveName);
                }
                if ( destBrowseInfo.CurPos.Root.Name.Contains( drive ) ) {
                    destBrowseInfo = CreateBrowseInfo(FileSystemFuncs.DiskMgr.UserDataDriveName);
                }
                UpdateBrowser();
            } finally {
                if ( lockTaken ) {
                    Monitor.Exit( browseLock );
                }
            }
        }

        protected LimitDirInfo CreateBrowseInfo(string path) {
            // The current folder and the limit are the same folder, so the new position starts at
            // its own top.
            return new LimitDirInfo(BuildSelectionString(path), BuildSelectionString(path));            
        }

        private LimitDirInfo CreateBrowseInfoAt(string path) {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            // The limit is the directory's drive root, passed through BuildSelectionString.
            LimitDirInfo loaderFile = CreateBrowseInfo(directoryInfo.Root.Name);
            // The current folder overrides the one CreateBrowseInfo set and is not passed through
            // BuildSelectionString.
            loaderFile.CurPos = directoryInfo;
            return loaderFile;
        }

        #endregion Member Functions

        #region Protected Helpers

        protected virtual void ShowError( string message ) {
            // Cleared so that a failed command leaves no highlight for a later refresh.
            highlightPath = null;
            // Sent as an error message with the value 15; ShowStatus sends a status message the
            // same way.
            StatusBar.VectorEditorAspectToken.UncheckAction(new ErrorMsgEventArgs(message, 15));
        }

        protected virtual void ShowStatus( string message ) {
            StatusBar.VectorEditorAspectToken.UncheckAction(new StatusMsgEventArgs(message, 15));
        }

        /// <summary>
        /// Ensures that the current dir still exists
        /// so we can continue where we left off last time.
        /// </summary>
        /// <param name="browseInfo"></param>
        protected void EnsureCurrentDirExists( ref LimitDirInfo browseInfo ) {
            // Refresh makes Exists report the disk's current state instead of the cached one.
            browseInfo.CurPos.Refresh();
            browseInfo.Limit.Refresh();
            // Only the current folder falls back; the limit itself is never replaced here.
            if ( !browseInfo.CurPos.Exists ) {
                browseInfo.CurPos = browseInfo.Limit;
            }
        }

        protected void OnBrowseDirChanged(string dir) {
            // Copying the delegate to a local first means a handler removed on another thread
            // after the null check cannot cause a null call.
            var browseDirChangedCopy = BrowseDirChanged;
            if (browseDirChangedCopy != null) {
                browseDirChangedCopy(this, dir);
            }
        }

        /// <summary>
        /// Receives the instance that raised the event and the new folder path.
        /// </summary>
        public delegate void BrowseDirChangedHandler(object source, string dir);
        #endregion Protected Helpers
    }
}
