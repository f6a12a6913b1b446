/*
 * Drives a two-pane file browser with a source and a destination browse position, each bounded by
 * a limit folder. Input applies a file command to these positions and publishes a fresh state
 * snapshot to the displays after every change. Copy and move run inside a busy indicator, errors
 * go to the status bar, and UpdateBrowser is always called afterwards. UpdateBrowser falls back to
 * the limit when a position has vanished, lists both folders with metadata for files, and
 * highlights m_newDir once before clearing it. Drive add and remove callbacks and directory change
 * notices also end in UpdateBrowser, all serialized by the same reentrant lock.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.StatusBarLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Base class for directory navigator functions
    /// </summary>
    public class ConfigService : AssignerFunction
    {
        #region Construction
        /// <summary>
        /// Combines its handlers with any already on the shared disk manager, so earlier
        /// subscribers keep theirs and drive arrival and removal reach this instance.
        /// </summary>
        protected ConfigService(string name, AssignerRegularity updateReqRate,
            int defaultAreaId, int numberOfAreas, DisplayAs displayAs)
            : base(name, updateReqRate, defaultAreaId, numberOfAreas, displayAs, null)
        {
            var mgr = FileSystemFuncs.DiskMgr;
            mgr.DiskAddHandler = (DiskManager.DiskChangeHandler)System.Delegate.Combine(mgr.DiskAddHandler, new DiskManager.DiskChangeHandler(HandleNewDrive));
            var mgr2 = FileSystemFuncs.DiskMgr;
            mgr2.DiskRemHandler = (DiskManager.DiskChangeHandler)System.Delegate.Combine(mgr2.DiskRemHandler, new DiskManager.DiskChangeHandler(HandleLostDrive));
        }
        #endregion

        #region Datamembers
        protected static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("FileNavigatorAssignerFunction", true);

        public delegate void FileBrowserFunctionEventHandler(object source, string dir);

        /// <summary>
        ///     Event signals a request to view specified directory
        /// </summary>
        public FileBrowserFunctionEventHandler ViewDirRequest;

        /// <summary>
        /// Guards the browse positions, m_newDir and m_stateValues; Monitor is reentrant, so
        /// methods already holding it can call UpdateBrowser, which takes it again.
        /// </summary>
        protected readonly object m_dirLock = new object();

        // data representing current state of the browser func or display.
        // used in UpdateState
        protected LimitDirInfo m_srcBrowseDir;
        /// <summary>
        /// Destination position, handled like the source one; only the source side gets a
        /// highlighted item.
        /// </summary>
        protected LimitDirInfo m_destBrowseDir;
        /// <summary>
        /// Path to highlight in the source list on the next UpdateBrowser; UpdateBrowser consumes
        /// it and ReportError clears it.
        /// </summary>
        protected string m_newDir;
        protected bool m_dataValid = true;
        protected string UserTopLevelDir { get; set; }
        protected string SystemTopLevelDir { get; set; }
        protected string FileNameFilterTerm { get; set; }
        protected RegistryStream MdReader { get; set; }
        protected FileNavigatorAssignerArgs m_stateValues;
        /// <summary>
        /// Id of the busy indicator shown during copy or move; null when none is shown.
        /// </summary>
        private System.Guid? m_subStateRef;
        #endregion

        /// <summary>
        /// Refreshes only when the changed path resolves to one of the current positions, using an
        /// exact string comparison of full paths, so a change in a subfolder triggers nothing.
        /// </summary>
        public void DirectoryContentsChanged(object source, string path)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "DirectoryContentsChanged: '{0}' {1}", Name, path);
            if (ReferenceEquals(source as ConfigService, this)) return; // ignore requests from ourselves as we already updated our state
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(m_dirLock, ref lockTaken);
                if (System.IO.Path.GetFullPath(path).Equals(m_srcBrowseDir.CurPos.FullName) ||
                    System.IO.Path.GetFullPath(path).Equals(m_destBrowseDir.CurPos.FullName))
                {
                    UpdateBrowser();
                }
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_dirLock);
            }
        }

        /// <summary>
        /// Rebuilds the full state snapshot and sends it to the displays; on any exception the
        /// error is traced and reported and nothing is sent.
        /// </summary>
        public virtual void UpdateBrowser()
        {
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(m_dirLock, ref lockTaken);
                try
                {
                    // A position whose folder was removed falls back to its limit: for example, a
                    // deleted D:\Shows\Old inside limit D:\ returns to D:\.
                    SortClient(ref m_srcBrowseDir);
                    SortClient(ref m_destBrowseDir);

                    // Current browse dirs
                    m_stateValues.SrcBrowseDir = FileSystemFuncs.GetDirItem(m_srcBrowseDir.CurPos);
                    // The limit sent to the display is derived from the path by GetBrowseLimit,
                    // not taken from the stored LimitDirInfo.
                    m_stateValues.SrcBrowseDir.BrowseLimit = GetBrowseLimit(m_stateValues.SrcBrowseDir);
                    m_stateValues.DestBrowseDir = FileSystemFuncs.GetDirItem(m_destBrowseDir.CurPos);
                    m_stateValues.DestBrowseDir.BrowseLimit = GetBrowseLimit(m_stateValues.DestBrowseDir);

                    // Current browse dirs content
                    m_stateValues.SrcDirItems = FileSystemFuncs.GetDirContents(m_srcBrowseDir, FileNameFilterTerm);
                    // Only files get metadata; folders are skipped.
                    LoadMetadata(m_stateValues.SrcDirItems);
                    m_stateValues.DestDirItems = FileSystemFuncs.GetDirContents(m_destBrowseDir, FileNameFilterTerm);
                    LoadMetadata(m_stateValues.DestDirItems);

                    // Both drive lists come from the same query.
                    m_stateValues.AvailableSrcDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();
                    m_stateValues.AvailableDestDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();

                    // Reset first so a stale highlight never carries over.
                    m_stateValues.HighlightedSrcDirItem = null;

                    // Highlights only a path that still exists, as a folder item or a file item.
                    if (!string.IsNullOrWhiteSpace(m_newDir))
                    {
                        if (System.IO.Directory.Exists(m_newDir))
                        {
                            m_stateValues.HighlightedSrcDirItem = new DirItem(new DirectoryInfo(m_newDir));
                        }
                        else if (System.IO.File.Exists(m_newDir))
                        {
                            m_stateValues.HighlightedSrcDirItem = FileSystemFuncs.GetDirItem(new FileInfo(m_newDir));
                        }
                    }
                    // Clearing here limits the highlight to this one update.
                    m_newDir = null;
                    SendToDisplays(m_stateValues);
                }
                catch (System.Exception e)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateBrowser: Exception {0}", e);
                    ReportError("Error updating browser!");
                }
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_dirLock);
            }
        }

        /// <summary>
        /// Fills ItemMetaData for each non-directory item from MdReader; folders are left as they
        /// are.
        /// </summary>
        private void LoadMetadata(System.Collections.Generic.IEnumerable<DirItem> dirItems)
        {
            foreach (var dirItem in dirItems)
            {
                if (!dirItem.IsDirectoryType)
                {
                    dirItem.ItemMetaData = MdReader.RebuildStore(dirItem.ItemFullPath);
                }
            }
        }

        /// <summary>
        /// Inputs that are not file commands change nothing but still trigger a refresh. Each
        /// command runs under m_dirLock, the busy indicator is cleared in finally, and
        /// UpdateBrowser runs even after an error, outside the lock.
        /// </summary>
        protected override void Input(ValueEventArgs valEvArg)
        {
            try
            {
                if (valEvArg is FileCmdAssignerArgs)
                {
                    var valEv = valEvArg as FileCmdAssignerArgs;
                    // Runs before the lock so the indicator is set up before a copy or move
                    // starts.
                    ConfigureSubState(valEv);
                    lock (m_dirLock)
                    switch (valEv.FileCmd)
                    {
                        case FileCommand.SrcPage:
                            // The first argument names the folder to enter; an empty one goes up
                            // through AscendBrowseDir.
                            m_srcBrowseDir = GetNewBrowseDir(m_srcBrowseDir, valEv.FirstArgument.First());
                            break;
                        case FileCommand.DestPage:
                            m_destBrowseDir = GetNewBrowseDir(m_destBrowseDir, valEv.FirstArgument.First());
                            break;
                        case FileCommand.SetSrcDrive:
                            // A drive change places both position and limit at the adjusted drive
                            // name.
                            m_srcBrowseDir = ParDisk(AdjustDiskName(valEv.FirstArgument.First()));
                            break;
                        case FileCommand.SetDestDrive:
                            m_destBrowseDir = ParDisk(AdjustDiskName(valEv.FirstArgument.First()));
                            break;
                        case FileCommand.PlayDir:
                            // Shows the given folder bounded by its drive root and marks the
                            // second argument for highlighting: D:\Shows with a.show highlights
                            // D:\Shows\a.show.
                            m_srcBrowseDir = ReplaceShow(valEv.FirstArgument.First());
                            m_newDir = valEv.SecondArgument != null ?
                                System.IO.Path.Combine(valEv.FirstArgument.First(), valEv.SecondArgument) : null;
                            break;
                        case FileCommand.Cc:
                            // Switches to the system top level as limit, starting at the first
                            // argument or the top level itself; an invalid target keeps the old
                            // position.
                            m_srcBrowseDir = SwitchBrowseRoot(m_srcBrowseDir, SystemTopLevelDir, valEv.FirstArgument != null ?
                                valEv.FirstArgument.FirstOrDefault() : SystemTopLevelDir);
                            break;
                        case FileCommand.UlRootSelectShow:
                            m_srcBrowseDir = SwitchBrowseRoot(m_srcBrowseDir, UserTopLevelDir, valEv.FirstArgument != null ?
                                valEv.FirstArgument.FirstOrDefault() : UserTopLevelDir);
                            break;
                        case FileCommand.Delete:
                            // Delete, move and rename receive the ReplaceSolution list together
                            // with their paths.
                            FileSystemFuncs.UserDeleteFiles(valEv.FirstArgument, ReplaceSolution());
                            break;
                        case FileCommand.Copy:
                            FileSystemFuncs.UserCopyFiles(valEv.FirstArgument, valEv.SecondArgument, valEv.ThirdArgument);
                            break;
                        case FileCommand.Move:
                            FileSystemFuncs.UserMoveFiles(valEv.FirstArgument, valEv.SecondArgument, ReplaceSolution(),
                                valEv.ThirdArgument);
                            break;
                        case FileCommand.Create:
                            // The new folder is highlighted on the following refresh.
                            m_newDir = FileSystemFuncs.UserCreateNewFolder(valEv.FirstArgument.First()).FullName;
                            break;
                        case FileCommand.Rename:
                            FileSystemFuncs.UserRenamePath(valEv.FirstArgument.First(), valEv.SecondArgument, ReplaceSolution());
                            break;
                        case FileCommand.SetAttrib:
                            FileSystemFuncs.UserSetAttributes(valEv.FirstArgument, valEv.Attributes);
                            break;
                        default:
                            // Unknown commands are traced and otherwise ignored; the refresh still
                            // runs.
                            Tracer.TraceEvent(TraceEventType.Error, 0, "Error, Unhandled FileCommand '{0}'", valEv.FileCmd);
                            break;
                    }
                }
            }
            catch (FileOpException fe)
            {
                // File operation errors show their own message; any other exception shows a
                // generic one.
                Tracer.TraceEvent(TraceEventType.Error, 0, "FileOpException during file op {0}", fe);
                ReportError(fe.Message);
            }
            catch (System.Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Exception during file op {0}", e);
                ReportError("Error during file command!");
            }
            finally
            {
                ClearSubState();
            }
            UpdateBrowser();
        }

        /// <summary>
        /// Opens one busy indicator for copy or move only, and never a second one while an id is
        /// still held.
        /// </summary>
        private void ConfigureSubState(FileCmdAssignerArgs v)
        {
            if (v.FileCmd == FileCommand.Copy || v.FileCmd == FileCommand.Move)
            {
                if (!m_subStateRef.HasValue)
                {
                    var statusText = string.Format("{0} operation in progress", v.FileCmd);
                    RequestData details = new RequestData(DialogType.NoWin, statusText, "Please wait");
                    m_subStateRef = Singleton<ClientResolver>.Instance.MdManager.ToggleConnection(details);
                }
            }
        }

        /// <summary>
        /// Closes the indicator opened by ConfigureSubState and forgets its id, so the next copy or
        /// move can open one again.
        /// </summary>
        private void ClearSubState()
        {
            if (m_subStateRef.HasValue)
            {
                Singleton<ClientResolver>.Instance.MdManager.IncreasePane(m_subStateRef.Value);
                m_subStateRef = null;
            }
        }

        /// <summary>
        /// Builds a one-entry list pairing the server state's DisableNode path with the label
        /// "Active showfile".
        /// </summary>
        protected System.Collections.Generic.IEnumerable<System.Tuple<string, string>> ReplaceSolution()
        {
            var path = Singleton<ClientResolver>.Instance.Server.State.DisableNode;
            var smtList = new System.Collections.Generic.List<System.Tuple<string, string>>();
            smtList.Add(new System.Tuple<string, string>(path, "Active showfile"));
            return smtList;
        }

        /// <summary>
        /// Hook for subclasses to map a drive name; the base returns it unchanged.
        /// </summary>
        protected virtual string AdjustDiskName(string dirName)
        {
            return dirName;
        }

        /// <summary>
        /// Picks the limit by path prefix, checking the system top level first, then the user top
        /// level, else ItemRoot. With system top C:\Sys, C:\Sys\A gives C:\Sys, while a path
        /// matching neither gives its ItemRoot.
        /// </summary>
        protected string GetBrowseLimit(DirItem item)
        {
            if (item.ItemFullPath.StartsWith(SystemTopLevelDir)) return SystemTopLevelDir;
            if (item.ItemFullPath.StartsWith(UserTopLevelDir)) return UserTopLevelDir;
            return item.ItemRoot;
        }

        /// <summary>
        /// A null or empty parent ascends through AscendBrowseDir; otherwise ChangeBrowseDir moves
        /// into parent.
        /// </summary>
        private LimitDirInfo GetNewBrowseDir(LimitDirInfo browseDir, string parent)
        {
            if (string.IsNullOrEmpty(parent))
            {
                browseDir = FileSystemFuncs.AscendBrowseDir(browseDir);
            }
            else
            {
                browseDir = FileSystemFuncs.ChangeBrowseDir(browseDir, parent, false);
            }
            return browseDir;
        }

        /// <summary>
        /// Accepts the new position only when both it and its limit exist; otherwise, or if
        /// building it throws, the previous position stays.
        /// </summary>
        private LimitDirInfo SwitchBrowseRoot(LimitDirInfo old, string limit, string cur)
        {
            try
            {
                var newBrowseDir = new LimitDirInfo(cur, limit);
                if (newBrowseDir.CurPos.Exists && newBrowseDir.Limit.Exists)
                {
                    return newBrowseDir;
                }
                return old;
            }
            catch (System.Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "SwitchBrowseRoot: Cannot switch {0}", e);
                return old;
            }
        }

        /// <summary>
        /// Refreshes so the drive lists include the new drive.
        /// </summary>
        private void HandleNewDrive(string name)
        {
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(m_dirLock, ref lockTaken);
                UpdateBrowser();
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_dirLock);
            }
        }

        /// <summary>
        /// Moves any pane whose root name contains the removed drive's name to the user data drive,
        /// then refreshes; matching is a substring test on the root name.
        /// </summary>
        private void HandleLostDrive(string name)
        {
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(m_dirLock, ref lockTaken);
                if (m_srcBrowseDir.CurPos.Root.Name.Contains(name))
                {
                    m_srcBrowseDir = ParDisk(FileSystemFuncs.DiskMgr.UserDataDriveName);
                }
                if (m_destBrowseDir.CurPos.Root.Name.Contains(name))
                {
                    m_destBrowseDir = ParDisk(FileSystemFuncs.DiskMgr.UserDataDriveName);
                }
                UpdateBrowser();
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_dirLock);
            }
        }

        /// <summary>
        /// Position and limit both start at the adjusted name.
        /// </summary>
        protected LimitDirInfo ParDisk(string name)
        {
            return new LimitDirInfo(AdjustDiskName(name), AdjustDiskName(name));
        }

        /// <summary>
        /// Uses the drive root as limit and moves the position down to dir, so browsing upward
        /// stops at that root.
        /// </summary>
        private LimitDirInfo ReplaceShow(string dir)
        {
            var newDir = new DirectoryInfo(dir);
            var newBrowse = ParDisk(newDir.Root.Name);
            newBrowse.CurPos = newDir;
            return newBrowse;
        }

        /// <summary>
        /// Clears m_newDir so no highlight follows a failed command, then posts the message to the
        /// status bar.
        /// </summary>
        protected virtual void ReportError(string msg)
        {
            m_newDir = null;
            StatusBar.NetworkConverterPaneSite.AttachAssistant(new ErrorMsgEventArgs(msg, 15));
        }

        protected virtual void ShowPane(string msg)
        {
            StatusBar.NetworkConverterPaneSite.AttachAssistant(new StatusMsgEventArgs(msg, 15));
        }

        /// <summary>
        /// Refreshes the cached state of both folders and resets the position to the limit if the
        /// position no longer exists; the limit itself is not checked.
        /// </summary>
        protected void SortClient(ref LimitDirInfo curDir)
        {
            curDir.CurPos.Refresh();
            curDir.Limit.Refresh();
            if (!curDir.CurPos.Exists)
            {
                curDir.CurPos = curDir.Limit;
            }
        }

        /// <summary>
        /// Raises ViewDirRequest with this as sender; copying the handler to a local first means an
        /// unsubscribe between the check and the call cannot lead to a null invocation.
        /// </summary>
        protected void UpdatePropertiesPane(string message)
        {
            var handler = ViewDirRequest;
            if (handler != null)
            {
                handler(this, message);
            }
        }
    }
}
