/*
 * Runs a file browser as an assigner function. It keeps a source browse position and, for dual
 * displayers, a destination one, each held as a current directory plus a limit. Input carries out
 * file commands that move these positions or change files. After every input, ResolveView rebuilds
 * the shared FileNavigatorAssignerArgs (directory, items, metadata, drives, highlight), sends it
 * to the displays, and SaveAssistant then reports each current directory through a delegate. Disk
 * add and remove events, along with change notices arriving through OrderFile, also trigger
 * refreshes. All of this happens under the nextUserData lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.ModalDialogLib;
using PRIRORA.StatusBarLib;

namespace Project
{
    /// <summary>
    /// Assigner function that browses a source directory and, for dual displayers, a destination
    /// directory, and carries out file commands on them.
    /// </summary>
    public class ToolbarTableServerLayout : AssignerFunction
    {
        /// <summary>
        /// The first field is the source position. The second is the destination, which is read
        /// only when isDualDisplayer is true. Both must be assigned before the first refresh,
        /// because the code dereferences them.
        /// </summary>
        protected LimitDirInfo firstHandlerAndsyncObjectCache, previousUrlAndsyncObjectCache;

        /// <summary>
        /// The full path to highlight on the next source refresh. It is cleared once an item
        /// matches, or when an error is reported.
        /// </summary>
        protected string keywordsTokenAndsyncObjectCache;
        /// <summary>
        /// Refilled on every refresh and sent to the displays, so it must be assigned before
        /// ResolveView first runs.
        /// </summary>
        protected FileNavigatorAssignerArgs messageAvailableAndsyncObjectCache;
        /// <summary>
        /// Holds a value only while a Copy or Move busy dialog is open.
        /// </summary>
        private Guid? busyDialogId;
        private readonly ServerEditorServerLayout navigatorProps;
        private readonly bool isDualDisplayer;

        public delegate void DeploymentSiteServerLayout(object source, string dir);
        /// <summary>
        /// Called by SaveAssistant with this instance as the source. Its signature matches
        /// OrderFile.
        /// </summary>
        public DeploymentSiteServerLayout messageTokenAndsyncObjectCache;

        protected ToolbarTableServerLayout(string name,
            AssignerRegularity regularity,
            int upstreamAssigners, int downstreamAssigners,
            DisplayAs displayAs,
            ServerEditorServerLayout fileNavigatorAssignerProps,
            bool isDualDisplayer)
            : base(
            name: name,
            regularity: regularity,
            upper: upstreamAssigners, lower: downstreamAssigners,
            displayType: displayAs,
            valueEvArg: null,
            inputValidity: InputValidity.ByType,
            outputValidity: OutputValidity.ByType,
            displayUnits: DisplayUnits.Characters,
            ledColourType: LedColourType.Off,
            provideWarningStatus: true)
        {
            // Disk add and remove events can fire from the moment the constructor returns, and
            // each one triggers a refresh.
            navigatorProps = fileNavigatorAssignerProps;
            this.isDualDisplayer = isDualDisplayer;

            // Hook into the filesystem to detect changes
            FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
            FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
        }

        /// <summary>
        /// For use by derived instances only.
        /// </summary>
        protected string UserTopLevelDir { get; set; }

        protected string SystemTopLevelDir { get; set; }
        protected string FileNameFilterTerm { get; set; }

        /// <summary>
        /// Guards the browse positions and the args object. Monitor locks are re-entrant, so
        /// OrderFile and the disk handlers can call ResolveView while already holding the lock.
        /// </summary>
        protected readonly object nextUserData = new object();

        protected bool windowInstanceAndsyncObjectCache = true;

        protected static readonly SeverityTraceSource firstName = 
            new SeverityTraceSource("FileNavigatorAssignerFunction", true);

        // Protected for derived classes that need to work with the metadata reader
        protected RegistryConverterServerLayout MdReader { get; set; }

        #region Event handlers  

        /// <summary>  
        /// The directory contents changed since last browser update   
        /// </summary>  
        public void OrderFile(object propagatingClass, string dir)
        {
            // Logged before filtering, so notices that are later ignored still show up in the
            // trace.
            firstName.TraceEvent(TraceEventType.Information, 0, "DirectoryContentsChanged: '{0}' {1}", Name, dir);

            // Ignores notices whose source is this instance, such as those raised by its own
            // SaveAssistant.
            if (ReferenceEquals(propagatingClass, this))
                return;

            lock (nextUserData)
            {
                // The incoming path is normalized with GetFullPath and then compared with
                // string.Equals, which is ordinal and case-sensitive. "C:\Data" therefore does not
                // match "c:\data". A refresh happens only when the path is the source directory,
                // or the destination directory on a dual displayer.
                if (Path.GetFullPath(dir).Equals(firstHandlerAndsyncObjectCache.CurPos.FullName) ||
                    (isDualDisplayer && Path.GetFullPath(dir).Equals(previousUrlAndsyncObjectCache.CurPos.FullName)))
                    ResolveView();
            }
        }

        #endregion  

        /// <summary>
        /// Refreshes the browse data and sends it to the displays.
        /// </summary>
        public virtual void ResolveView()
        {
            lock(nextUserData)
            {
                try
                {
                    // Source is refreshed first, then destination, and only then are the args
                    // sent. An exception at any step cancels the send, and the user sees a serious
                    // error.
                    UpdateSrcBrowser();
                    if (isDualDisplayer)
                        UpdateDestBrowser();
                    this.SendToDisplays(messageAvailableAndsyncObjectCache);
                }
                catch (Exception ex)
                {
                    firstName.TraceEvent(TraceEventType.Error, 0, "UpdateBrowser: Exception {0}", ex);
                    ReplaceStub("Error updating browser!");
                }
            }
        }

        private void UpdateSrcBrowser()
        {
            // Before anything is listed, falls back to the limit directory if the current
            // directory has disappeared.
            FindOutline(ref firstHandlerAndsyncObjectCache);

            messageAvailableAndsyncObjectCache.SrcBrowseDir = FileSystemFuncs.GetDirItem(firstHandlerAndsyncObjectCache.CurPos);
            // The browse limit becomes the matching top-level directory, or otherwise the drive
            // root. See SortDeployment.
            messageAvailableAndsyncObjectCache.SrcBrowseDir.UpdateBrowseLimit(SortDeployment(messageAvailableAndsyncObjectCache.SrcBrowseDir));
            messageAvailableAndsyncObjectCache.SrcDirItems = FileSystemFuncs.GetDirContents(firstHandlerAndsyncObjectCache, FileNameFilterTerm);
            // MdReader must be set whenever the listing contains files, since each one is passed
            // to it.
            ReadMetaData(messageAvailableAndsyncObjectCache.SrcDirItems);
            messageAvailableAndsyncObjectCache.AvailableSrcDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();

            // Cleared first so that a highlight from an earlier refresh does not carry over.
            messageAvailableAndsyncObjectCache.HighlightedSrcDirItem = null;

            foreach (var item in messageAvailableAndsyncObjectCache.SrcDirItems)
            {
                // An exact full-path match is required. For example, SetSrcDir with "D:\shows" and
                // "a.txt" stores "D:\shows\a.txt", and the item with that path is highlighted.
                // Clearing the term afterwards makes the highlight apply to one refresh only.
                if (!string.IsNullOrWhiteSpace(keywordsTokenAndsyncObjectCache) && item.ItemFullPath == keywordsTokenAndsyncObjectCache)
                {
                    item.IsServerHighlighted = true;
                    messageAvailableAndsyncObjectCache.HighlightedSrcDirItem = item;
                    keywordsTokenAndsyncObjectCache = null;
                }
            }

            messageAvailableAndsyncObjectCache.SrcDirItems.ForEach(navigatorProps.EnablePane);
        }

        /// <summary>
        /// Works like UpdateSrcBrowser but for the destination position. It does no highlighting.
        /// </summary>
        private void UpdateDestBrowser()
        {
            FindOutline(ref previousUrlAndsyncObjectCache);

            messageAvailableAndsyncObjectCache.DestBrowseDir = FileSystemFuncs.GetDirItem(previousUrlAndsyncObjectCache.CurPos);
            messageAvailableAndsyncObjectCache.DestBrowseDir.UpdateBrowseLimit(SortDeployment(messageAvailableAndsyncObjectCache.DestBrowseDir));
            messageAvailableAndsyncObjectCache.DestDirItems = FileSystemFuncs.GetDirContents(previousUrlAndsyncObjectCache, FileNameFilterTerm);
            ReadMetaData(messageAvailableAndsyncObjectCache.DestDirItems);
            messageAvailableAndsyncObjectCache.AvailableDestDrives = FileSystemFuncs.DiskMgr.GetAvailableDrives();
            messageAvailableAndsyncObjectCache.DestDirItems.ForEach(navigatorProps.EnablePane);
        }


        /// <summary>
        /// Reads the metadata of every file item that is not a directory.
        /// </summary>
        /// <param name="fileNames"></param>
        private void ReadMetaData(IEnumerable<DirItem> fileNames)
        {
            // Directories are skipped, so only file items get ItemMetaData set.
            foreach (var item in fileNames)
            {
                if (!item.IsDirectoryType)
                {
                    item.ItemMetaData = MdReader.UncheckMethod(item.ItemFullPath);
                }
            }
        }

        #region Input from subsidiaries


        /// <summary>
        /// Values that are not FileCmdAssignerArgs are ignored, but the refresh and the
        /// SaveAssistant calls after the try block still run. They also run after a failed command.
        /// </summary>
        protected override void Input(ValueEventArgs valEvArg)
        {
            try
            {
                // Extract file command and process it.
                if (valEvArg is FileCmdAssignerArgs)
                {
                    FileCmdAssignerArgs file_command =
                        valEvArg as FileCmdAssignerArgs;

                    // Prevent updates during sensitive operations
                    ShowBusyDialog(file_command);

                    switch (file_command.FileCmd)
                    {
                        case FileCommand.ChangeSrcDir:
                            // First() throws on an empty argument list. The general catch below
                            // handles that and shows "Error during file command!".
                            firstHandlerAndsyncObjectCache = NavigateBrowseDir(firstHandlerAndsyncObjectCache, file_command.FirstArgument.First());
                            break;

                        case FileCommand.ChangeDestDir:
                            // Destination commands are ignored on a single displayer.
                            if (!isDualDisplayer)
                                break;
                            previousUrlAndsyncObjectCache = NavigateBrowseDir(previousUrlAndsyncObjectCache, file_command.FirstArgument.First());
                            break;

                        case FileCommand.ChangeSrcDrive:
                            // ShowToolbox applies ProcessSymbol again to the value it receives, so
                            // on this path an override gets its own output as input.
                            firstHandlerAndsyncObjectCache = ShowToolbox(ProcessSymbol(file_command.FirstArgument.First()));
                            break;

                        case FileCommand.ChangeDestDrive:
                            if (!isDualDisplayer)
                                break;
                            previousUrlAndsyncObjectCache = ShowToolbox(ProcessSymbol(file_command.FirstArgument.First()));
                            break;

                        case FileCommand.SetSrcDir:
                            firstHandlerAndsyncObjectCache = BrowseDirOnRoot(file_command.FirstArgument.First());
                            // Item to highlight, if given
                            keywordsTokenAndsyncObjectCache = file_command.SecondArgument != null ?
                                Path.Combine(file_command.FirstArgument.First(), file_command.SecondArgument) : null;
                            break;

                        case FileCommand.SwitchSystemTopLevelDir:
                            // With no arguments, the browse root switches to SystemTopLevelDir
                            // itself. Otherwise the first argument is used with SystemTopLevelDir
                            // as the limit, and an empty list passes null as the directory.
                            firstHandlerAndsyncObjectCache = SwitchBrowseRoot(firstHandlerAndsyncObjectCache, SystemTopLevelDir, file_command.FirstArgument != null ?
                                file_command.FirstArgument.FirstOrDefault() : SystemTopLevelDir);
                            break;

                        case FileCommand.SwitchUserTopLevelDir:
                            firstHandlerAndsyncObjectCache = SwitchBrowseRoot(firstHandlerAndsyncObjectCache, UserTopLevelDir, file_command.FirstArgument != null ?
                                file_command.FirstArgument.FirstOrDefault() : UserTopLevelDir);
                            break;

                        case FileCommand.Delete:
                            // Delete, Move and Rename all receive the one-entry list built by
                            // ToggleDomain.
                            FileSystemFuncs.UserDeleteFiles(file_command.FirstArgument, ToggleDomain());
                            break;

                        case FileCommand.Copy:
                            FileSystemFuncs.UserCopyFiles(file_command.FirstArgument, file_command.SecondArgument, file_command.ThirdArgument);
                            break;

                        case FileCommand.Move:
                            FileSystemFuncs.UserMoveFiles(file_command.FirstArgument, file_command.SecondArgument, ToggleDomain(), file_command.ThirdArgument);
                            break;

                        case FileCommand.CreateFolder:
                            // The new folder's full path becomes the highlight target, so the
                            // refresh that follows highlights it.
                            keywordsTokenAndsyncObjectCache = FileSystemFuncs.UserCreateNewFolder(file_command.FirstArgument.First()).FullName;
                            break;

                        case FileCommand.Rename:
                            FileSystemFuncs.UserRenamePath(file_command.FirstArgument.First(), file_command.SecondArgument, ToggleDomain());
                            break;

                        case FileCommand.SetAttributes:
                            FileSystemFuncs.UserSetAttributes(file_command.FirstArgument, file_command.Attributes);
                            break;

                        default:
                            // Unknown commands are only traced. The user sees no status message.
                            firstName.TraceEvent(TraceEventType.Error, 0,
                                "Error, Unhandled FileCommand '{0}'", file_command.FileCmd);
                            break;

                    }
                }
            }
            catch (FileOpException ex)
            {
                firstName.TraceEvent(TraceEventType.Error, 0,
                    "FileOpException during file op {0}", ex);
                // A FileOpException shows its own message to the user. Any other exception shows a
                // generic one.
                ReplaceStub(ex.Message);
            }
            catch (Exception ex)
            {
                firstName.TraceEvent(TraceEventType.Error, 0,
                    "Exception during file op {0}", ex);
                ReplaceStub("Error during file command!");
            }
            finally
            {
                CloseBusyDialog();
            }

            // Update display
            ResolveView();

            // Runs after the refresh, so the reported directories are the ones now displayed.
            SaveAssistant(firstHandlerAndsyncObjectCache.CurPos.FullName);
            if (isDualDisplayer)
                SaveAssistant(previousUrlAndsyncObjectCache.CurPos.FullName);
        }

        // Prevent e.g. paste while copying files
        private void ShowBusyDialog(FileCmdAssignerArgs file_command)
        {
            // A dialog is opened only for Copy and Move. If one is already open, no second one is
            // created.
            if (file_command.FileCmd == FileCommand.Copy || file_command.FileCmd == FileCommand.Move)
            {
                if (!busyDialogId.HasValue)
                {
                    string t = string.Format("{0} operation in progress", file_command.FileCmd);
                    DialogStackServerLayout ds = new DialogStackServerLayout(DialogType.BusyWheelCancel, t, "Please wait");
                    busyDialogId = Singleton<AssemblyTokenServerLayout>.Instance.GenerateMenuItem.CheckMenuItem(ds);
                }
            }
        }

        private void CloseBusyDialog()
        {
            if (busyDialogId.HasValue)
            {
                // The dialog is closed by its stored id, and the id is cleared so that the next
                // Copy or Move opens a fresh dialog.
                Singleton<AssemblyTokenServerLayout>.Instance.GenerateMenuItem.CopyEmulator(busyDialogId.Value);
                busyDialogId = null;
            }
        }

        /// <summary>
        /// Builds a single pair from the current server state's SortReference together with the
        /// label "Active showfile".
        /// </summary>
        protected IEnumerable<Tuple<string, string>> ToggleDomain()
        {
            string t = Singleton<StubProviderServerLayout>.Instance.Server.State.SortReference;
            return new List<Tuple<string, string>>
            {
                new Tuple<string, string>(t, "Active showfile"),
            };
        }

        /// <summary>
        /// Hook for derived classes to rewrite a drive or root path. The base version returns it
        /// unchanged.
        /// </summary>
        protected virtual string ProcessSymbol(string path)
        {
            return path;
        }

        /// <summary>
        /// The system directory is checked before the user directory, and the drive root is the
        /// fallback. For example, with SystemTopLevelDir "D:\sys", the item "D:\sys\a" gives
        /// "D:\sys". StartsWith throws on a null argument, so both top-level directories must be
        /// set before a refresh.
        /// </summary>
        protected string SortDeployment(DirItem path)
        {
            if (path.ItemFullPath.StartsWith(SystemTopLevelDir))
                return SystemTopLevelDir;
            if (path.ItemFullPath.StartsWith(UserTopLevelDir))
                return UserTopLevelDir;
            return path.ItemRoot;
        }

        private LimitDirInfo NavigateBrowseDir(LimitDirInfo currentDir, string newDir)
        {
            // A null or empty target means moving up one level, which is what the navigation
            // control's back button sends.
            if (string.IsNullOrEmpty(newDir))
            {
                // Case where user has clicked back button in nav control
                currentDir = FileSystemFuncs.AscendBrowseDir(currentDir);
            }
            else
            {
                // Standard case
                currentDir = FileSystemFuncs.ChangeBrowseDir(currentDir, newDir, false);
            }
            return currentDir;
        }

        /// <summary>
        /// Switches the browse root to the given directory, keeping the current one
        /// if the new one does not exist or cannot be used.
        /// </summary>
        /// <param name="currentDir"></param>
        /// <param name="sysTopDir"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        private LimitDirInfo SwitchBrowseRoot(LimitDirInfo currentDir, string sysTopDir, string dir)
        {
            try
            {
                // This will throw an exception if there is a problem, so will not stamp over the
                // old info. 
                LimitDirInfo hInfo = new LimitDirInfo(dir, sysTopDir);

                // The new position is accepted only if both its current directory and its limit
                // exist. Otherwise the old one is kept.
                if (hInfo.CurPos.Exists && hInfo.Limit.Exists)
                    return hInfo;

                return currentDir;
            }
            catch (Exception ex)
            {
                firstName.TraceEvent(TraceEventType.Error, 0, "SwitchBrowseRoot: Cannot switch {0}", ex);
                return currentDir;
            }
        }

        private void OnDiskAdded(string msg)
        {
            lock (nextUserData)
            {
                // Any added disk triggers a full refresh so that the drive lists change.
                ResolveView();
            }
        }

        private void OnDiskRemoved(string msg)
        {
            lock (nextUserData)
            {
                // Contains is a substring test. A removed disk reported as "E:" matches the root
                // "E:\", and the position then resets to the user data drive's root.
                if (firstHandlerAndsyncObjectCache.CurPos.Root.Name.Contains(msg))
                    firstHandlerAndsyncObjectCache = ShowToolbox(FileSystemFuncs.DiskMgr.UserDataDriveName);
                if (isDualDisplayer && previousUrlAndsyncObjectCache.CurPos.Root.Name.Contains(msg))
                    previousUrlAndsyncObjectCache = ShowToolbox(FileSystemFuncs.DiskMgr.UserDataDriveName);
                ResolveView();
            }
        }

        protected LimitDirInfo ShowToolbox(string rootDir)
        {
            // The current directory and the limit are both the same processed root, so browsing
            // starts at the top.
            return new LimitDirInfo(ProcessSymbol(rootDir), ProcessSymbol(rootDir));
        }

        /// <summary>
        /// Just assume it is the same drive as the rest.
        /// </summary>
        /// <param name="thisDir"></param>
        /// <returns></returns>
        private LimitDirInfo BrowseDirOnRoot(string thisDir)
        {
            // The limit is the drive root of the given directory, so navigation can go up as far
            // as that root.
            DirectoryInfo diCurrent = new DirectoryInfo(thisDir);
            LimitDirInfo hInfo = ShowToolbox(diCurrent.Root.Name);
            hInfo.CurPos = diCurrent;
            return hInfo;
        }

        /// <summary>
        /// Reports a serious error to the status bar.
        /// </summary>
        /// <param name="msg"></param>
        protected virtual void ReplaceStub(string msg)
        {
            // Clear previous search term
            keywordsTokenAndsyncObjectCache = null;

            // Serious error.
            StatusBar.ToolboxScopeServerLayout.QuoteReference(
                new ErrorMsgEventArgs(msg, 15));
        }

        /// <summary>
        /// Same path as ReplaceStub, but it sends a StatusMsgEventArgs instead of an
        /// ErrorMsgEventArgs and leaves the highlight term alone.
        /// </summary>
        protected virtual void FindNetwork(string msg)
        {
            // Mild error
            StatusBar.ToolboxScopeServerLayout.QuoteReference(
                new StatusMsgEventArgs(msg, 15));
        }

        protected void FindOutline(ref LimitDirInfo hInfo)
        {
            // Refresh reloads the cached DirectoryInfo state, so the Exists check below reflects
            // the disk as it is now.
            hInfo.CurPos.Refresh();
            hInfo.Limit.Refresh();

            if (!hInfo.CurPos.Exists)
            {
                // Only the current directory is checked. The limit is used as it is, even if it no
                // longer exists.
                hInfo.CurPos = hInfo.Limit; 
            }
        }

        #endregion

        protected void SaveAssistant(string dir)
        {
            // The delegate is copied to a local so it cannot become null between the check and the
            // call.
            var handler = messageTokenAndsyncObjectCache;
            if (handler != null)
            {
                handler(this, dir);
            }
        }
    }
}
