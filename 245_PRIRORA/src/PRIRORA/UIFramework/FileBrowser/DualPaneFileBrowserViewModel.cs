/*
 * Coordinates a two-pane file browser in which the items checked in the left pane are the sources
 * of edit operations and the right pane supplies the target folder. Update pushes navigator state
 * into both panes and their disk lists. Pane events and FileOperationHandler turn user actions
 * into requests on the IFileSystemCommandHandler. Edit commands are enabled only while edit mode
 * is on, and edit mode stays available only while no inhibitor token is registered. Initialize
 * must build the panes and the operation view models before the handlers are wired and
 * availability is set, because those steps read them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

using PRIRORA.NetworkTypes;

using AttachedCommandBehavior;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class DualPaneFileBrowserViewModel : BrowserOperationsViewModel
    {
        /// <summary>
        /// All file system requests made by this class go through this handler, each tagged with
        /// the pane it concerns.
        /// </summary>
        private readonly IFileSystemCommandHandler cmdHandler;
        private readonly string extraInvalidPathNameChars;
        /// <summary>
        /// Turns navigator data into node view models; the left pane gets the selectable variants
        /// so its items can be checked, the right pane gets plain ones.
        /// </summary>
        private readonly FsNodeViewModelCreator nodeCreator;

        public DualPaneFileBrowserViewModel(IFileSystemCommandHandler cmdHandler, FsNodeViewModelCreator nodeCreator,
                                            string extraInvalidPathNameChars, IFileSystemTreeNodeFilter filter = null,
                                            bool leftPanelSortingPersisted = false, string leftPanelCfgKey = "",
                                            bool rightPanelSortingPersisted = false, string rightPanelCfgKey = "")
        {
            this.cmdHandler = cmdHandler;
            this.nodeCreator = nodeCreator;
            this.extraInvalidPathNameChars = extraInvalidPathNameChars;
            // Runs after the fields are assigned because Initialize reads
            // extraInvalidPathNameChars.
            Initialize(filter, leftPanelSortingPersisted, leftPanelCfgKey, rightPanelSortingPersisted, rightPanelCfgKey);
        }

        #region Public API
        #region Properties

        public FileBrowserViewModel LeftFileBrowser { get; private set; }
        public FileBrowserViewModel RightFileBrowser { get; private set; }

        public FileOperationViewModel Rename { get; private set; }
        public FileOperationViewModel Copy { get; private set; }
        public FileOperationViewModel Move { get; private set; }
        public FileOperationViewModel Delete { get; private set; }
        public FileOperationViewModel ToggleReadOnly { get; private set; }

        /// <summary>
        /// Acts only on a real change, so assigning the current value raises nothing. The order is:
        /// toggle check-all on the left pane, recompute the command states, notify the delegate,
        /// then raise PropertyChanged.
        /// </summary>
        public bool EditModeEnabled
        {
            get { return editModeEnabled; }
            set
            {
                if (editModeEnabled != value)
                {
                    editModeEnabled = value;
                    LeftFileBrowser.IsAllCheckedAvailable = editModeEnabled;
                    UpdateEditCommandsAvailability();
                    // Copying the delegate to a local keeps it from turning null between the check
                    // and the call if it is unsubscribed meanwhile.
                    var h = EditModeEnabledChangeHandler;
                    if (h != null)
                    {
                        h(editModeEnabled);
                    }
                    OnPropertyChanged("EditModeEnabled");
                }
            }
        }


        /// <summary>
        /// Turning availability off also forces edit mode off, which disables every edit command;
        /// turning it back on leaves edit mode off until the user toggles it.
        /// </summary>
        public bool EditModeAvailable
        {
            get { return editModeAvailable; }
            private set
            {
                if (editModeAvailable != value)
                {
                    editModeAvailable = value;
                    OnPropertyChanged("EditModeAvailable");
                    if (!editModeAvailable)
                    {
                        EditModeEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the proposed new name. UpdateEditCommandsAvailability fills it, the user edits it,
        /// and CreateRenameOp trims it and appends the item's extension.
        /// </summary>
        public string RenameStr
        {
            get { return renameStr; }
            set
            {
                if (renameStr == value)
                {
                    return;
                }
                renameStr = value;
                OnPropertyChanged("RenameStr");
            }
        }

        /// <summary>
        /// Public delegate field, invoked with the new edit mode value after the command states
        /// have been recomputed.
        /// </summary>
        public EditModeEnabledChangeDelegate EditModeEnabledChangeHandler;

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// When the arguments disable the browser, the panes keep their previous contents and only
        /// Enabled changes. Each disk list gets its pane's drives together with that pane's browse
        /// folder.
        /// </summary>
        public void Update(FileNavigatorAssignerArgs e)
        {
            Enabled = e.BrowserIsEnabled;
            if (Enabled)
            {
                LeftFileBrowser.Update(
                    nodeCreator.MakeSelectableFsNodeViewModel(e.LhsBrowseDir),
                    nodeCreator.MakeSelectableFsNodeVms(e.LhsDirItems));
                RightFileBrowser.Update(
                    nodeCreator.MakeFsNodeViewModel(e.RhsBrowseDir),
                    nodeCreator.MakeFsNodeVms(e.RhsDirItems));
                LeftFileBrowser.DiskBrowser.Update(
                    DisplayConversion.GetSelectableDisks(e.AvailableLhsDrives, e.LhsBrowseDir));
                RightFileBrowser.DiskBrowser.Update(
                    DisplayConversion.GetSelectableDisks(e.AvailableRhsDrives, e.RhsBrowseDir));
            }
        }

        /// <summary>
        /// Rebuilds every edit command's state from the left pane's checked items, which are listed
        /// once so the checks agree with each other. Example, with edit mode on, two checked files,
        /// one of them read-only: Copy and ToggleReadOnly are enabled, while Move, Delete and
        /// Rename are disabled. With nothing checked, or with edit mode off, all five are disabled.
        /// </summary>
        public void UpdateEditCommandsAvailability()
        {
            var checkedSelections = LeftFileBrowser.CurrentCheckedItems.ToList();
            var anyChecked = checkedSelections.Any();
            var checkedAreFiles = anyChecked && checkedSelections.All(node => node.IsFile);
            var checkedAreNotReadOnly = anyChecked && checkedSelections.All(node => !node.IsReadOnly);
            var canEditOneItem = checkedSelections.Count == 1 && !checkedSelections.First().IsReadOnly;

            Move.Enabled = editModeEnabled && checkedAreNotReadOnly;
            Copy.Enabled = editModeEnabled && anyChecked;
            Delete.Enabled = editModeEnabled && checkedAreNotReadOnly;
            Rename.Enabled = editModeEnabled && canEditOneItem;
            ToggleReadOnly.Enabled = editModeEnabled && checkedAreFiles;


            // Rename.Enabled already includes edit mode, so the text is cleared whenever edit mode
            // is off. Otherwise it is prefilled with the metadata file display name when that is
            // non-blank, else with the node's DisplayName.
            if (Rename.Enabled)
            {
                var isFileRename = !string.IsNullOrWhiteSpace(checkedSelections.First().Metadata.FileDisplayName);
                RenameStr = isFileRename
                    ? checkedSelections.First().Metadata.FileDisplayName
                    : checkedSelections.First().DisplayName;
            }
            else
            {
                RenameStr = "";
            }
        }

        /// <summary>
        /// The tokens form a set, so inhibiting with the same token twice counts once and a single
        /// release clears it; releasing an unknown token changes nothing. Example: if tokens "a"
        /// and "b" both inhibit, releasing "a" still leaves edit mode unavailable.
        /// </summary>
        public void SetEditInhibitorToken(string token, bool inhibit)
        {
            if (inhibit)
            {
                editModeInhibiters.Add(token);
            }
            else
            {
                editModeInhibiters.Remove(token);
            }
            EditModeAvailable = (editModeInhibiters.Count == 0);
        }

        protected override void OnFileBrowserSubDirChange(BrowserPaneType browserPane, string newNodePath)
        {
            cmdHandler.DescendDirectory(browserPane, newNodePath);
        }

        /// <summary>
        /// Ignores both arguments and recomputes from the left pane; only the left pane's
        /// checked-nodes event is wired to it.
        /// </summary>
        protected void OnBrowserSelectionChange(BrowserPaneType browserPane,
            IEnumerable<FileSystemNodeViewModel> nodes)
        {
            UpdateEditCommandsAvailability();
        }

        protected override void OnSelectedDiskChange(BrowserPaneType browserPane, SelectableDiskInfoViewModel dvm)
        {
            cmdHandler.SelectDisk(browserPane, dvm.SystemPath);
        }

        /// <summary>
        /// Ignored while the browser is disabled. Copy, Move, Delete, Rename and ToggleReadOnly
        /// always act on the left pane's checked items, whatever browserPane says. Only MakeNewDir
        /// and GoToParentDir use the requesting pane. Any other value does nothing.
        /// </summary>
        protected override void FileOperationHandler(BrowserPaneType browserPane, FileOperation fileOp)
        {
            if (Enabled)
            {
                switch (fileOp)
                {
                    case FileOperation.Copy:
                        CreateCpOrMvFileOp(false);
                        break;
                    case FileOperation.Move:
                        CreateCpOrMvFileOp(true);
                        break;
                    case FileOperation.Delete:
                        CreateDeleteFilesOp();
                        break;
                    case FileOperation.Rename:
                        CreateRenameOp();
                        break;
                    case FileOperation.ToggleReadOnly:
                        CreateToggleReadOnlyOp();
                        break;
                    case FileOperation.MakeNewDir:
                        CreateNewDirOp(browserPane);
                        break;
                    case FileOperation.GoToParentDir:
                        cmdHandler.AscendDirectory(browserPane);
                        break;
                }
            }
        }

        #endregion Public Methods
        #endregion Public API

        #region Private Methods

        /// <summary>
        /// An empty selection logs a warning instead of sending an empty delete request.
        /// </summary>
        private void CreateDeleteFilesOp()
        {
            var deleteItemPaths = LeftFileBrowser.CurrentCheckedItems.Select(si => si.Path).ToList();
            if (deleteItemPaths.Any())
            {
                cmdHandler.Delete(BrowserPaneType.LeftPane, deleteItemPaths);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "DeleteFiles: bad path selections.");
            }
        }

        private void CreateCpOrMvFileOp(bool deleteSrcFiles)
        {
            // Copy or Move items from the left browser, to the current folder selected in the right browser
            var fileSources = LeftFileBrowser.CurrentCheckedItems.Select(node => node.Path).ToList();
            // The destination comes from the right pane; a null here also sends the call to the
            // warning branch.
            var dir = GetFileOpTargetDirFromRightBrowserPane();
            if (fileSources.Any() && dir != null)
            {
                cmdHandler.CopyOrMove(
                    BrowserPaneType.LeftPane,
                    BrowserPaneType.RightPane,
                    fileSources,
                    dir,
                    deleteSrcFiles);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "CopyOrMoveFiles: bad path selections.");
            }
        }

        /// <summary>
        /// Example: if the right pane shows folder D with subfolder S highlighted, the result is S.
        /// With a file or nothing highlighted it is D. With no current folder it is null.
        /// </summary>
        private string GetFileOpTargetDirFromRightBrowserPane()
        {
            if (RightFileBrowser.CurrentDirectoryNode == null)
            {
                return null;
            }
            if (RightFileBrowser.CurrentHighlightedNode != null && RightFileBrowser.CurrentHighlightedNode.IsDir)
            {
                return RightFileBrowser.CurrentHighlightedNode.Path;
            }
            return RightFileBrowser.CurrentDirectoryNode.Path;
        }

        /// <summary>
        /// Acts only when exactly one item is checked and keeps that item's parent folder. Example:
        /// a RenameStr of " report " on an item whose FileExtension is ".txt" requests the name
        /// "report.txt".
        /// </summary>
        private void CreateRenameOp()
        {
            var renameFileMembers = LeftFileBrowser.CurrentCheckedItems.Count();
            if (renameFileMembers == 1)
            {
                var renameFile = LeftFileBrowser.CurrentCheckedItems.First();
                cmdHandler.Rename(BrowserPaneType.LeftPane, renameFile.ParentPath,renameFile.Name,
                    RenameStr.Trim() + renameFile.FileExtension);
            }
        }

        /// <summary>
        /// Does nothing when no item is checked. The request covers every checked path but carries
        /// one attribute value, derived from the first checked item.
        /// </summary>
        private void CreateToggleReadOnlyOp()
        {
            var selectedItem = LeftFileBrowser.CurrentCheckedItems.FirstOrDefault();
            if (selectedItem != null)
            {
                var attrs = selectedItem.Attributes + (selectedItem.IsReadOnly ? -1 : 1);
                cmdHandler.SetAttributes(BrowserPaneType.LeftPane,
                    LeftFileBrowser.CurrentCheckedItems.Select(si => si.Path).ToList(), attrs);
            }
        }

        /// <summary>
        /// The new folder goes into the requesting pane's current folder, using the name typed in
        /// that same pane.
        /// </summary>
        private void CreateNewDirOp(BrowserPaneType paneType)
        {
            if (paneType == BrowserPaneType.LeftPane)
            {
                cmdHandler.MakeDirectory(paneType, LeftFileBrowser.CurrentDirectoryNode.Path, LeftFileBrowser.NewDirectoryName);
            }
            else
            {
                cmdHandler.MakeDirectory(paneType, RightFileBrowser.CurrentDirectoryNode.Path, RightFileBrowser.NewDirectoryName);
            }
        }

        // EditMode command and helpers
        public ICommand EditModeCommand { get; private set; }

        private void ToggleEditMode(object p)
        {
            // Goes through the property setter, so the pane, the command states and the listeners
            // all follow the change.
            EditModeEnabled = !EditModeEnabled;
        }

        private void InitializeCommands()
        {
            EditModeCommand = new SimpleCommand
            {
                ExecuteDelegate = ToggleEditMode
            };
        }

        /// <summary>
        /// Folder and disk changes from both panes are forwarded. New-directory and
        /// parent-directory operations are registered for each pane, while the five edit operations
        /// are registered once because they belong to the left pane.
        /// </summary>
        private void RegisterHandlers()
        {
            LeftFileBrowser.ChangeToSubDirHandler += OnFileBrowserSubDirChange;
            RightFileBrowser.ChangeToSubDirHandler += OnFileBrowserSubDirChange;

            LeftFileBrowser.DiskBrowser.SelectedDiskHandler += OnSelectedDiskChange;
            RightFileBrowser.DiskBrowser.SelectedDiskHandler += OnSelectedDiskChange;

            LeftFileBrowser.BrowserCheckedNodesChanged += OnBrowserSelectionChange;

            RegisterFileOperation(LeftFileBrowser.NewDirectory);
            RegisterFileOperation(RightFileBrowser.NewDirectory);
            RegisterFileOperation(LeftFileBrowser.GoToParentDir);
            RegisterFileOperation(RightFileBrowser.GoToParentDir);
            RegisterFileOperation(Rename);
            RegisterFileOperation(Copy);
            RegisterFileOperation(Move);
            RegisterFileOperation(Delete);
            RegisterFileOperation(ToggleReadOnly);
        }

        private void Initialize(IFileSystemTreeNodeFilter filter, bool leftPanelSortingPersisted,
            string leftPanelCfgKey, bool rightPanelSortingPersisted, string rightPanelCfgKey)
        {
            // The panes are created here because the checks that follow and RegisterHandlers read
            // them; the node filter applies to the left pane only.
            AddChildren(
                LeftFileBrowser = new FileBrowserViewModel(BrowserPaneType.LeftPane,
                                                           leftPanelSortingPersisted, leftPanelCfgKey),
                RightFileBrowser = new FileBrowserViewModel(BrowserPaneType.RightPane,
                                                            rightPanelSortingPersisted, rightPanelCfgKey));
            if (filter != null)
            {
                LeftFileBrowser.SetNodeFilter(filter);
            }
            // Every edit operation is bound to the left pane, which matches how
            // FileOperationHandler dispatches them.
            AddChildren(
                Rename = new FileOperationViewModel(FileOperation.Rename, BrowserPaneType.LeftPane, "Rename"),
                Copy = new FileOperationViewModel(FileOperation.Copy, BrowserPaneType.LeftPane, "Copy"),
                Move = new FileOperationViewModel(FileOperation.Move, BrowserPaneType.LeftPane, "Move"),
                Delete = new FileOperationViewModel(FileOperation.Delete, BrowserPaneType.LeftPane, "Delete"),
                ToggleReadOnly = new FileOperationViewModel(FileOperation.ToggleReadOnly, BrowserPaneType.LeftPane,
                                                            "Read Only"));
            RegisterHandlers();
            InitializeCommands();
            // Runs after the commands exist. Only availability is set here; edit mode itself
            // starts off.
            EditModeAvailable = true;
            LeftFileBrowser.SetExtraInvalidChars(extraInvalidPathNameChars);
            RightFileBrowser.SetExtraInvalidChars(extraInvalidPathNameChars);
        }
        #endregion Private Methods

        #region Private Data

        private bool editModeEnabled;
        private bool editModeAvailable;
        private string renameStr;

        /// <summary>
        /// Tokens of callers currently blocking edit mode; edit mode is available only while this
        /// set is empty.
        /// </summary>
        private readonly HashSet<string> editModeInhibiters = new HashSet<string>();

        #endregion Private Data
    }
}
