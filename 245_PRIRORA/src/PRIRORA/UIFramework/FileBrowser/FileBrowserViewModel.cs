/*
 * Holds the state of one browser pane: the current directory node, its raw contents, and a
 * filtered and sorted copy in CurrentDirContents that the view binds to. Update is the entry
 * point. It sets the directory and stores the raw contents, which also hands them to the rename
 * and new-folder validation rules. It then wires every node's double-click to navigation and
 * rebuilds the displayed list through SetCurrentDirectoryContents, which a filter or sorter change
 * also triggers through their events. Navigation requests, check changes and highlight changes go
 * outward through delegate fields that always pass PaneType, and CreateCommands maps UI gestures
 * onto the private Do… handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.GUIUtils;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UIFramework.Sorter.FileBrowser;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class FileBrowserViewModel : ViewModel
    {
        /// <summary>
        /// Built with SourceLevels.Warning; FireHighlightedNodeListChanged checks the switch before
        /// building its Information messages, so those strings are only formatted when that level
        /// is enabled.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new GuiSeverityTraceSource("FileBrowserViewModel",
            SourceLevels.Warning);

        /// <summary>
        /// These are public delegate fields, not events, so assigning one with = replaces any
        /// handler already set; each is invoked with PaneType so one handler can serve several
        /// panes.
        /// </summary>
        public BrowserViewChangeDelegate ChangeToSubDirHandler;
        public BrowserNodeListChangeDelegate BrowserCheckedNodesChanged;
        public BrowserNodeListChangeDelegate BrowserHighlightNodesChanged;

        private FileSystemNodeViewModel currentDirectoryNode;
        private FileSystemNodeViewModel currentScrollViewNode;

        public event EventHandler CurrentDirContentsChanged;

        /// <summary>
        /// Readonly: SetCurrentDirectoryContents refills this same instance in place, so bindings
        /// to CurrentDirContents never need re-pointing.
        /// </summary>
        private readonly RangeEnabledObservableCollection<FileSystemNodeViewModel> currentDirContents =
            new RangeEnabledObservableCollection<FileSystemNodeViewModel>();

        /// <summary>
        /// Contents before filtering and sorting, kept so a filter or sorter change can rebuild the
        /// displayed list without new data from the caller.
        /// </summary>
        private IEnumerable<FileSystemNodeViewModel> currentUnfilteredDirContents;
        private IList<object> currentHighlightedNodeList;
        /// <summary>
        /// The first highlighted node as of the last CurrentHighlightedNodeList assignment;
        /// SetCurrentDirectoryContents uses it to restore the highlight after a rebuild.
        /// </summary>
        private FileSystemNodeViewModel currentHighlightedNode;
        private string newDirectoryName;
        private bool allChecked;
        private bool isSystemTemplateActive;
        private bool isSystemTemplateEditable;
        private bool isAllCheckedAvailable;

        public FileBrowserViewModel(BrowserPaneType paneType, bool isSortingPersisted = false,
            string persistedCfgKey = "")
        {
            PaneType = paneType;
            DiskBrowser = new DiskBrowserViewModel(PaneType) {InputEnabled = true};
            NewDirectory = new FileOperationViewModel(FileOperation.MakeNewDir, PaneType, "New Folder")
                           {Enabled = true};
            GoToParentDir = new FileOperationViewModel(FileOperation.GoToParentDir, PaneType, "\u2BA4");
            // Must run before CurrentDirectoryNode is assigned, because that setter writes
            // ParentDirectory on both rules and they would still be null.
            SetPathNameValidationRules(null, null);
            // An empty placeholder, so currentDirectoryNode and the rules' ParentDirectory are
            // non-null before the first Update.
            CurrentDirectoryNode = new FileSystemNodeViewModel();
            CreateCommands();
            // set initial sort 
            SetNodeSorter(new FileSorter(isSortingPersisted, persistedCfgKey));
        }

        public BrowserPaneType PaneType { get; }
        public SelectionMode UiSelectionMode { get; set; }
        public DiskBrowserViewModel DiskBrowser { get; }
        public FileOperationViewModel NewDirectory { get; }
        public FileOperationViewModel GoToParentDir { get; }
        public IFileSystemTreeNodeFilter NodeFilter { get; private set; }
        public IFileSystemTreeNodeSorter NodeSorter { get; set; }

        public FileSystemNodeViewModel CurrentDirectoryNode
        {
            get => currentDirectoryNode;
            private set
            {
                currentDirectoryNode = value;
                NewFolderValidation.ParentDirectory = RenameValidation.ParentDirectory = currentDirectoryNode;
                OnPropertyChanged("CurrentDirectoryNode");
            }
        }

        public RangeEnabledObservableCollection<FileSystemNodeViewModel> CurrentDirContents => currentDirContents;

        public IEnumerable<FileSystemNodeViewModel> CurrentUnfilteredDirContents
        {
            get => currentUnfilteredDirContents;
            set
            {
                // Null is ignored, and so is a sequence that is element-wise equal to the stored
                // one; passing the same list twice therefore neither touches the validation rules
                // nor raises CurrentDirContentsChanged.
                if ((value != null)
                    && ((currentUnfilteredDirContents == null) || !currentUnfilteredDirContents.SequenceEqual(value)))
                {
                    currentUnfilteredDirContents = value;
                    RenameValidation.ParentDirContents = NewFolderValidation.ParentDirContents =
                        currentUnfilteredDirContents;
                    CurrentDirContentsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public string NewDirectoryName
        {
            get => newDirectoryName;
            set
            {
                newDirectoryName = value;
                OnPropertyChanged("NewDirectoryName");
            }
        }

        public bool AllChecked
        {
            get => allChecked;
            private set
            {
                // Raises PropertyChanged only on a real change; the three boolean properties below
                // use the same guard.
                if (value != allChecked)
                {
                    allChecked = value;
                    OnPropertyChanged("AllChecked");
                }
            }
        }

        public bool IsSystemTemplateActive
        {
            get => isSystemTemplateActive;
            private set
            {
                if (value != isSystemTemplateActive)
                {
                    isSystemTemplateActive = value;
                    OnPropertyChanged("IsSystemTemplateActive");
                }
            }
        }

        public bool IsSystemTemplateEditable
        {
            get => isSystemTemplateEditable;
            private set
            {
                if (value != isSystemTemplateEditable)
                {
                    isSystemTemplateEditable = value;
                    OnPropertyChanged("IsSystemTemplateEditable");
                }
            }
        }

        public bool IsAllCheckedAvailable
        {
            get => isAllCheckedAvailable;
            // Pushes the new value to every checkable node now shown; turning it off also unchecks
            // them. Nodes that arrive later get the value through
            // ControlCreationArgs.SetupCheckNode.
            set
            {
                if (value != isAllCheckedAvailable)
                {
                    isAllCheckedAvailable = value;
                    OnPropertyChanged("IsAllCheckedAvailable");
                    SetNodeCheckMode(isAllCheckedAvailable);
                }
            }
        }

        /// <summary>
        /// Recomputed from currentHighlightedNodeList on each read: entries that are not
        /// FileSystemNodeViewModel are skipped, and a null or empty list gives null.
        /// </summary>
        public FileSystemNodeViewModel CurrentHighlightedNode =>
            GetHighlightedNodeList().FirstOrDefault();

        public IList<object> CurrentHighlightedNodeList
        {
            get => currentHighlightedNodeList;
            set
            {
                // The view writes the selected items as plain objects; the listener delegate is
                // called before the two PropertyChanged notifications.
                currentHighlightedNodeList = value;
                var newList = GetHighlightedNodeList();
                currentHighlightedNode = newList.FirstOrDefault();

                FireHighlightedNodeListChanged(newList);
                OnPropertyChanged("CurrentHighlightedNodeList");
                OnPropertyChanged("CurrentHighlightedNode");
            }
        }

        public FileSystemNodeViewModel CurrentScrollViewNode
        {
            get => currentScrollViewNode;
            set
            {
                currentScrollViewNode = value;
                OnPropertyChanged("CurrentScrollViewNode");
            }
        }

        /// <summary>
        /// Both are lazy queries over CurrentDirContents, so each enumeration reflects the check
        /// state at that moment rather than a snapshot.
        /// </summary>
        public IEnumerable<CheckableFileSystemNodeViewModel> CurrentCheckedItems => CurrentCheckableItems.Where(
            node => node.IsChecked);

        public IEnumerable<CheckableFileSystemNodeViewModel> CurrentCheckableItems => CurrentDirContents
            .OfType<CheckableFileSystemNodeViewModel>();

        public RenameValidationRule RenameValidation { get; private set; }
        public NewFolderValidationRule NewFolderValidation { get; private set; }
        public List<ValidationRule> RenameValidationRulesList { get; private set; }
        public List<ValidationRule> NewFoldeValidationRulesList { get; private set; }

        /// <summary>
        /// A null argument falls back to a default rule. Values set earlier on the old rules
        /// (parent directory, contents, extra characters) are not copied to the new ones, and both
        /// rule lists are new instances.
        /// </summary>
        public void SetPathNameValidationRules(RenameValidationRule renameRule,
            NewFolderValidationRule newDirRule)
        {
            RenameValidation = renameRule ?? new RenameValidationRule();
            RenameValidationRulesList = new List<ValidationRule> {RenameValidation};

            NewFolderValidation = newDirRule ?? new NewFolderValidationRule();
            NewFoldeValidationRulesList = new List<ValidationRule> {NewFolderValidation};
        }


        public void SetExtraInvalidChars(string myExtraChars)
        {
            // One string is shared by both rules, so renaming and new-folder naming reject the
            // same extra characters.
            RenameValidation.ExtraInvalidChars = NewFolderValidation.ExtraInvalidChars = myExtraChars;
        }


        public void SetNodeFilter(IFileSystemTreeNodeFilter filter)
        {
            // Unsubscribes the old filter so it can no longer trigger rebuilds. Passing null just
            // removes filtering. The displayed list is not refreshed here; it changes on the next
            // rebuild.
            if (NodeFilter != null)
            {
                NodeFilter.FilterParametersChanged -= OnFilterParametersChanged;
                NodeFilter = null;
            }

            if (filter != null)
            {
                NodeFilter = filter;
                NodeFilter.FilterParametersChanged += OnFilterParametersChanged;
            }
        }

        public void SetNodeSorter(IFileSystemTreeNodeSorter sorter)
        {
            // Same pattern as SetNodeFilter; assigning the public NodeSorter property directly
            // skips this event wiring.
            if (NodeSorter != null)
            {
                NodeSorter.SorterParametersChanged -= OnSortParametersChanged;
                NodeSorter = null;
            }

            if (sorter != null)
            {
                NodeSorter = sorter;
                NodeSorter.SorterParametersChanged += OnSortParametersChanged;
            }
        }


        /// <summary>
        /// Enables/Disables diskBrowser control
        /// </summary>
        /// <param name="enabled">true to enable diskBrowser control</param>
        public void SetDiskBrowserEnabled(bool enabled)
        {
            DiskBrowser.InputEnabled = enabled;
        }

        public void Update(FileSystemNodeViewModel newDirNode, List<FileSystemNodeViewModel> dirNodeContents)
        {
            // The directory is set first so the validation rules know the parent before the
            // contents arrive.
            CurrentDirectoryNode = newDirNode;
            CurrentUnfilteredDirContents = dirNodeContents;
            // Every entry gets the command, files too; DoDoubleClickOnDirectory ignores anything
            // that is not a directory.
            CurrentUnfilteredDirContents.ToList().ForEach(PopulateDoubleClickForDir);
            // An ordinal string comparison: at the browse limit (Path equal to BrowseLimitPath)
            // the parent button is disabled, while "C:\Data" against "C:\data" counts as different
            // and leaves it enabled.
            GoToParentDir.Enabled = newDirNode.Path != newDirNode.BrowseLimitPath;
            SetCurrentDirectoryContents(CurrentUnfilteredDirContents);
            // reset next new folder name for refreshed folder content list
            NewDirectoryName =
                DisplayConversion.GetNextUniqueFolderName(CurrentUnfilteredDirContents);
        }

        public void Update(CheckableFileSystemNodeViewModel newDirNode,
            List<CheckableFileSystemNodeViewModel> dirNodeContents)
        {
            // After the shared update, AllChecked and the checked-node listeners are refreshed,
            // because the new nodes may arrive already checked.
            Update(newDirNode, dirNodeContents.Cast<FileSystemNodeViewModel>().ToList());
            UpdateAllCheckedAndCommandButtonStatus();
        }

        private void SetCurrentDirectoryContents(IEnumerable<FileSystemNodeViewModel> contents)
            // refreshes the contents in the current directory
        {
            var args = new ControlCreationArgs
                       {
                           viewModel = this,
                       };

            // Both flags are computed from the contents passed in, before filtering and before the
            // early return below, so they update even when the displayed list stays the same.
            IsSystemTemplateActive = contents.Any(node => node.Metadata.IsSystemTemplate);
            IsSystemTemplateEditable = contents.Any(node =>
                node is CheckableFileSystemNodeViewModel checkableNode && checkableNode.ToggleCheckEnabled);

            var newList = FilterAndSortNodes(contents);
            // Check setup runs before the equality test, so nodes in an unchanged list still
            // receive the current IsAllCheckedAvailable value.
            newList.OfType<CheckableFileSystemNodeViewModel>().ForEach(args.SetupCheckNode);

            args.oldHighlightedNode = currentHighlightedNode;
            // When the filtered and sorted result matches the bound list element for element, the
            // collection is not cleared and refilled, and CurrentScrollViewNode is left as it was.
            if (currentDirContents.SequenceEqual(newList))
            {
                // content list unchanged
                return;
            }

            currentDirContents.ClearAndAddRange(newList);

            // A node already flagged IsHighlighted wins; otherwise the previous highlight is
            // matched by Path, because a refreshed list can hold new instances for the same entry.
            // With no match, CurrentScrollViewNode becomes null.
            var newHighlightedNode = currentDirContents.FirstOrDefault(node => node.IsHighlighted);
            if ((newHighlightedNode == null) && (args.oldHighlightedNode != null))
            {
                // previously we had a highlighted node, but content list has been reset
                // try to restore highlighted node in new list
                newHighlightedNode =
                    currentDirContents.FirstOrDefault(node =>
                        node.Path.Equals(args.oldHighlightedNode.Path));
            }

            CurrentScrollViewNode = newHighlightedNode;
        }

        private void OnFilterParametersChanged(object sender, EventArgs e)
        {
            // Does nothing before the first Update has supplied contents; OnSortParametersChanged
            // below follows the same rule.
            if (CurrentUnfilteredDirContents != null)
            {
                SetCurrentDirectoryContents(CurrentUnfilteredDirContents);
            }
        }

        private void OnSortParametersChanged(object sender, EventArgs e)
        {
            if (CurrentUnfilteredDirContents != null)
            {
                SetCurrentDirectoryContents(CurrentUnfilteredDirContents);
            }
        }

        private void SetNodeCheckMode(bool enabled)
        {
            // Only nodes in the displayed list are affected; entries hidden by the filter keep
            // their ToggleCheckEnabled and IsChecked values.
            foreach (var node in CurrentCheckableItems)
            {
                node.ToggleCheckEnabled = enabled;
                if (!enabled)
                {
                    node.IsChecked = false;
                }
            }
            UpdateAllCheckedAndCommandButtonStatus();
        }

        private void FireHighlightedNodeListChanged(List<FileSystemNodeViewModel> nodes)
        {
            // Highlight change from an outside this view source (i.e diskbrowser, other file browser contents) 
            // will cause a trace verbose.
            try
            {
                if (Trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Trace.TraceEvent(TraceEventType.Information,
                        0,
                        $"CallHighlightedNodesChanged: node count={nodes?.Count.ToString() ?? "null"}");
                    Trace.TraceEvent(TraceEventType.Information,
                        0,
                        $"CallHighlightedNodesChanged: nodes=[{nodes?.AsString() ?? "null"}]");
                }

                BrowserHighlightNodesChanged?.Invoke(PaneType, nodes);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    $"CallHighlightedNodesChanged threw {exception}");
            }
        }

        private List<FileSystemNodeViewModel> GetHighlightedNodeList()
        {
            // Returns a new list on every call, so callers may keep or change it freely.
            return currentHighlightedNodeList != null
                     ? currentHighlightedNodeList.OfType<FileSystemNodeViewModel>().ToList()
                     : new List<FileSystemNodeViewModel>();
        }

        public ICommand ToggleItemCheckStatusCommand { get; private set; }
        public ICommand GoToSubDirDirCommand { get; private set; }
        public ICommand GoToRootDirCommand { get; private set; }
        public ICommand ToggleCheckAllNodesCommand { get; private set; }
        public ICommand SortNodesCommand { get; private set; }

        private void DoDoubleClickOnDirectory(object parameter)
        {
            // This only sends a request through ChangeToSubDirHandler; CurrentDirectoryNode
            // changes only when the owner calls Update with the new directory.
            if (parameter is FileSystemNodeViewModel node && node.IsDir)
            {
                SendFolderChangeByPath(node.Path);
            }
        }

        private void DoDoubleClickGoRoot(object parameter)
        {
            if (currentDirectoryNode != null)
            {
                SendFolderChangeByPath(currentDirectoryNode.RootPath);
            }
        }

        private void DoDoubleClickOnStatusBox(object parameter)
        {
            // Throws InvalidCastException for a parameter that is not a checkable node; a
            // checkable node no longer in the displayed list gives null and nothing is toggled.
            var statusBox = FindCorrespondingStatusBox(parameter);
            if (statusBox != null)
            {
                var curStatus = statusBox.IsChecked;
                statusBox.IsChecked = !curStatus;
                UpdateAllCheckedAndCommandButtonStatus();
            }
        }

        private void DoDoubleClickCheckAll(object parameter)
        {
            // AllChecked is flipped and then recomputed from the nodes. With no checkable items it
            // goes true, then UpdateAllCheckedAndCommandButtonStatus sets it back to false because
            // Any() is false.
            AllChecked = !AllChecked;
            SetCheckStatusForAllBoxes(AllChecked);
        }

        private void SetCheckStatusForAllBoxes(bool isChecked)
        {
            foreach (var node in CurrentCheckableItems)
            {
                node.IsChecked = isChecked;
            }

            UpdateAllCheckedAndCommandButtonStatus();
        }

        private void DoDoubleSortClick(object parameter)
        {
            // A null parameter throws here. Sorting is applied only if the text parses as a
            // FileBrowserSortParameters value, a sorter is set, and the sorter lists that exact
            // name in ValidValueNames.
            string sortOption = parameter.ToString();
            if (sortOption.TryGetEnumValue(out FileBrowserSortParameters sortParameter)
                && (NodeSorter != null)
                && NodeSorter.ValidValueNames.Contains(sortOption))
            {
                NodeSorter.ApplySorting(sortParameter);
            }
        }

        private void CreateCommands()
        {
            // Each command sets only ExecuteDelegate; the handlers check their own parameters.
            ToggleItemCheckStatusCommand = new AttachedCommandBehavior.SimpleCommand
                                           {
                                               ExecuteDelegate = DoDoubleClickOnStatusBox
                                           };
            GoToRootDirCommand = new AttachedCommandBehavior.SimpleCommand
                                 {
                                     ExecuteDelegate = DoDoubleClickGoRoot
                                 };
            GoToSubDirDirCommand = new AttachedCommandBehavior.SimpleCommand
                                   {
                                       ExecuteDelegate = DoDoubleClickOnDirectory
                                   };
            ToggleCheckAllNodesCommand = new AttachedCommandBehavior.SimpleCommand
                                         {
                                             ExecuteDelegate = DoDoubleClickCheckAll
                                         };
            SortNodesCommand = new AttachedCommandBehavior.SimpleCommand
                               {
                                   ExecuteDelegate = DoDoubleSortClick
                               };
        }

        private List<FileSystemNodeViewModel> FilterAndSortNodes(
            IEnumerable<FileSystemNodeViewModel> nodes)
        {
            // The filter runs before the sorter, so only kept nodes are sorted.
            if (NodeFilter != null)
            {
                nodes = NodeFilter.GetFilteredNodes(nodes);
            }

            if (NodeSorter != null)
            {
                nodes = NodeSorter.GetSortedNodes(nodes);
            }

            // Copied into a new list so the later SequenceEqual and ClearAndAddRange both work on
            // one fixed sequence.
            return new List<FileSystemNodeViewModel>(nodes);
        }

        private CheckableFileSystemNodeViewModel FindCorrespondingStatusBox(object parameter)
        {
            if (parameter is CheckableFileSystemNodeViewModel selectedNode)
            {
                // Matches with == against nodes currently displayed, so a node from an older
                // listing is not found.
                return CurrentDirContents
                    .OfType<CheckableFileSystemNodeViewModel>()
                    .FirstOrDefault(currentNode => currentNode == selectedNode);
            }

            throw new InvalidCastException("Bad node object during ICommand");
        }

        private void SendFolderChangeByPath(string newPath)
        {
            ChangeToSubDirHandler?.Invoke(PaneType, newPath);
        }

        private void UpdateAllCheckedAndCommandButtonStatus()
        {
            // An empty list gives false, so "all checked" is never shown for a directory with
            // nothing to check.
            AllChecked = CurrentCheckableItems.Any() && CurrentCheckableItems.All(node => node.IsChecked);
            // The rename rule receives the first checked node, or null when none is checked.
            RenameValidation.CurrentCheckedNode = CurrentCheckedItems.FirstOrDefault();
            // Listeners receive the lazy CurrentCheckedItems query, not a copy, so what they see
            // depends on when they enumerate it.
            BrowserCheckedNodesChanged?.Invoke(PaneType, CurrentCheckedItems);

            OnPropertyChanged("CurrentCheckedItems");
        }

        private void PopulateDoubleClickForDir(FileSystemNodeViewModel node)
        {
            node.DoubleClickCommand = GoToSubDirDirCommand;
        }

        /// <summary>
        /// Created once per rebuild: it pairs the view model with the node highlighted before the
        /// rebuild, and SetupCheckNode is passed as a method group to ForEach.
        /// </summary>
        private class ControlCreationArgs
        {
            public FileBrowserViewModel viewModel;
            public FileSystemNodeViewModel oldHighlightedNode;

            public void SetupCheckNode(CheckableFileSystemNodeViewModel node)
            {
                node.ToggleCheckCommand = viewModel.ToggleItemCheckStatusCommand;
                node.ToggleCheckEnabled = viewModel.IsAllCheckedAvailable;
            }
        }
    }
}
