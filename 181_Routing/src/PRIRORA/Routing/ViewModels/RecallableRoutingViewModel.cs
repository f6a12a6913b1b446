/*
 * Keeps a two-pane file browser and its load, save and save-as buttons for patch files in step
 * with the assigner, and sends the user's file commands back through it. The constructor wires
 * everything up: it builds the child view models, subscribes to drive-space, edit-mode, highlight
 * and directory-content events, and registers an auto-event control that reports the current
 * showfile path. That path sets showName, which becomes the default save-as name. Display updates
 * arrive through HandleDisplay, which refreshes the browser and resyncs CurrentPatch and the save
 * target node. Each button command becomes a PatchRoutingValueEventArgs sent through
 * EventAssignerControl, the control that LoadInScope assigns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;
using BrowserPaneType = PRIRORA.UIFramework.FileBrowser.BrowserPaneType;

namespace PRIRORA.Routing.ViewModels
{
    /// <summary>
    /// view model to load and save recallable routing patch files
    /// </summary>
    public class RecallableRoutingViewModel : FileBrowserAssignerViewModel, ILoadsInAssignerScope
    {
        #region c'tor

        /// <summary>
        /// parameterless default c'tor
        /// </summary>
        public RecallableRoutingViewModel()
        {
            validationRule = new SaveFileValidationRule();

            // The commands must exist before the buttons view model below is built, because
            // LoadCommand, SaveCommand and SaveAsCommand are passed into its constructor.
            InitializeCommands();

            AddChildren(
                new ViewModel[]    // final list of used viewmodels
                {
                    fileBrowserViewModel = new DualPaneFileBrowserViewModel(this, new FsNodeViewModelCreator(), SystemFilePaths.ProjectFileNameIllegalChars),
                    myLoadSaveButtons = new RecallableRoutingLoadSaveButtonsViewModel(LoadCommand, SaveCommand, SaveAsCommand)
                    {
                    }
                });

            // The ".csv" suffix matches the extension that GetDefaultSaveAsFileName uses for the
            // proposed default name.
            ValidationRule.SaveFileSuffix = ".csv";

            LoadSaveButtons.SaveAsValidationRules = new List<System.Windows.Controls.ValidationRule>{ValidationRule};

            FileSystemFuncs.DiskMgr.DriveSpaceChanged += DriveSpaceChanged;

            // These handlers, and the cast assigning GetDefaultName below, need FileBrowser and
            // LoadSaveButtons, so they come after AddChildren. The cast works because
            // myLoadSaveButtons was created as a RecallableRoutingLoadSaveButtonsViewModel.
            FileBrowser.EditModeEnabledChangeHandler += OnEditModeEnabledChange;
            FileBrowser.LeftFileBrowser.BrowserHighlightNodesChanged += OnHighlightedNodesChanged;
            FileBrowser.LeftFileBrowser.CurrentDirContentsChanged += LeftBrowserDirContentChanged;
            ((RecallableRoutingLoadSaveButtonsViewModel) LoadSaveButtons).GetDefaultName = GetDefaultSaveAsFileName;


            // build assigner add-in

            #region auto-event connect

            var autoAssigner = new AutoEventAssignerControl("RecallableRoutingCurrentShowfilePathListener", AssignerRegularity.PerConsole)
            {
            };

            // Each displayed showfile path flows through OnCurrentShowfilePathChanged into
            // showName, which seeds the default save-as name.
            autoAssigner.DisplayChanged += OnCurrentShowfilePathChanged;

            Assigner.TheAssigner.AssignById(
                autoAssigner,
                new FunctionId("CurrentShowfilePath", AssignerRegularity.PerConsole),
                AssignerFunctionLocation.AudioServer);

            #endregion //auto-event connect
        }

        #endregion // c'tor

        #region public properties

        public ICommand LoadCommand
        {
            get;
            private set;
        }

        public ICommand SaveAsCommand
        {
            get;
            private set;
        }

        public ICommand SaveCommand
        {
            get;
            private set;
        }
        public DualPaneFileBrowserViewModel FileBrowser
        {
            get
            {
                return fileBrowserViewModel;
            }
        }
        public SaveFileValidationRule ValidationRule
        {
            get
            {
                return validationRule;
            }
        }
        public LoadSaveButtonsViewModel LoadSaveButtons
        {
            get
            {
                return myLoadSaveButtons;
            }
        }
        /// <summary>
        /// Holds the display path of the loaded patch. HandleDisplay compares it with node
        /// DisplayPath values to find the save target.
        /// </summary>
        public string CurrentPatch
        {
            get
            {
                return currentShowfileName;
            }
            set
            {
                currentShowfileName = value;
                OnPropertyChanged("CurrentPatch");
            }
        }

        #endregion // public properties

        #region private methods

        private void InitializeCommands()
        {
            LoadCommand = new SimpleCommand(){ExecuteDelegate = LoadExecuted};
            SaveAsCommand = new SimpleCommand(){ExecuteDelegate = SaveAsExecuted};
            SaveCommand = new SimpleCommand(){ExecuteDelegate = SaveExecuted};
        }

        private void OnCurrentShowfilePathChanged(object sender, EventArgs e)
        {
            // Any other argument type is ignored, so showName keeps its previous value.
            var args = e as TextValueEventArgs;
            if (args == null)
            {
                return;
            }

            ExtractShowfileName(args.TxtValue);
        }

        private void ExtractShowfileName(string fullPath)
        {
            // For "D:\Shows\Gala.show" the last backslash is at 8, so the name starts at 9 and
            // becomes "Gala". A path ending in a backslash, or an empty path, gives "No Show". A
            // path with no backslash gives index 0, so the whole string is used.
            var parentPathEndIndexPlusOne = fullPath.LastIndexOf("\\", StringComparison.Ordinal) + 1;
            if (fullPath.Length <= parentPathEndIndexPlusOne)
            {
                // no file name for old projects
                showName = "No Show";
                return;
            }

            showName = fullPath.Substring(parentPathEndIndexPlusOne).Replace(".show", string.Empty);

        }

        /// <summary>
        /// This is used to determine the default file name when the user does an save file-as dialog,
        /// a complete new save, or a load, but does not have a file selected.
        /// </summary>
        /// <returns>The default file name</returns>
        private string GetDefaultSaveAsFileName()
        {
            // The base name is showName plus " Input Patch", made unique against the left pane's
            // current directory contents. If no path event has arrived yet, showName is null and
            // the base name is just " Input Patch".
            return new StringBuilder(
                    DisplayConversion.GetUniqueFileName(
                        FileBrowser.LeftFileBrowser.CurrentDirContents, 
                        showName + " Input Patch", ".csv", true)).ToString();
        }

        protected override void SendAssignerCommand(ValueEventArgs arg)
        {
            // Every load, save and save-as command goes through this single send path.
            EventAssignerControl.Send(arg);
        }
        
        #endregion // private methods


        #region ILoadsInAssignerScope Members

        // ReSharper disable UnusedParameter.Local

        /// <summary>
        /// Load in the host viewmodel.
        /// </summary>
        /// 
        /// <param name="scope">the host scope</param>
        /// 
        public void LoadInScope(AssignerScope scope)
        {

            #region auto-event connect

            scope.BuildAssignerControl(this, "RecallableRoutingAssignerControl");

            // Hooks EventAssignerControl to the file browser function, so commands sent by
            // SendAssignerCommand and displays handled by HandleDisplay travel through it.
            Assigner.TheAssigner.AssignByName(
                EventAssignerControl,
                "PatchRoutingFileBrowserFunction",
                AssignerRegularity.PerConsole, 0, 0);


            #endregion //auto-event connect

        }

        // ReSharper restore UnusedParameter.Local

        #endregion ILoadsInAssignerScope Members


        #region DriveSpaceChanged

        public void DriveSpaceChanged(object sender, DriveSpaceInfoValueEventArgs e)
        {
            // Both panes get the same drive-space data, so their disk displays agree.
            UpdateUI(() =>
            {
                FileBrowser.LeftFileBrowser.DiskBrowser.UpdateDiskSpace(e);
                FileBrowser.RightFileBrowser.DiskBrowser.UpdateDiskSpace(e);
            }, false);
        }
        #endregion // DriveSpaceChanged

        #region HandleDisplay

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            // The base handling runs first. Only file-navigator arguments refresh the browser, and
            // only the patch-routing subtype carries CurrentPatch.
            base.HandleDisplay(valueEventArgs);

            var fileNavigatorValueEventArgs = valueEventArgs as FileNavigatorAssignerArgs;
            if (fileNavigatorValueEventArgs == null)
                return;

            FileBrowser.Update(fileNavigatorValueEventArgs);

            var recallableRoutingFileNavigatorAssignerArgs =
                valueEventArgs as NetworkTypes.PatchRoutingArgs.PatchRoutingFileNavigatorAssignerArgs;
            if (recallableRoutingFileNavigatorAssignerArgs != null)
            {
                CurrentPatch = recallableRoutingFileNavigatorAssignerArgs.CurrentPatch;

                // The save target is replaced only when there is none or it no longer matches
                // CurrentPatch. A matching node is then kept as it is.
                if (LoadSaveButtons.CurrentSaveTargetNode == null
                    ||
                    !LoadSaveButtons.CurrentSaveTargetNode.DisplayPath.Equals(CurrentPatch))
                {
                    // Searches the unfiltered contents, so a node hidden by a filter can still be
                    // found. The result is null if the pane, its contents or a matching node is
                    // missing.
                    LoadSaveButtons.CurrentSaveTargetNode = FileBrowser.LeftFileBrowser?.CurrentUnfilteredDirContents?.FirstOrDefault(IsCurrentPatchNode);                    
                }
            }

        }

        #endregion // HandleDisplay

        #region LoadExecuted

        private void LoadExecuted(object arg)
        {
            SendLoadCommand();
        }

        #endregion // LoadExecuted

        #region SaveAsExecuted

        private void SaveAsExecuted(object arg)
        {
            SendSaveAsCommand();
        }

        #endregion // SaveAsExecuted

        #region SaveExecuted

        private void SaveExecuted(object arg)
        {
            SendSaveCommand();
        }

		#endregion // SaveExecuted

		#region HighlightedNodesChanged

		private void OnHighlightedNodesChanged(
			BrowserPaneType browserType,
			IEnumerable<FileSystemNodeViewModel> highlightedNodes
			)
		{
            // Only the first highlighted node is used as the load target; with none highlighted it
            // becomes null. The pane type is not consulted.
            LoadSaveButtons.CurrentLoadTargetNode = highlightedNodes.FirstOrDefault();
		}

        #endregion // HighlightedNodesChanged


		#region LeftBrowserDirContentChanged

		private void LeftBrowserDirContentChanged(object sender, EventArgs e)
		{
			var pathValidation = ValidationRule;
			// Keeps the save-as rule's view of the directory in step with the left pane: its
			// unfiltered contents and its current directory node.
			pathValidation.ParentDirContents = FileBrowser.LeftFileBrowser.CurrentUnfilteredDirContents;
			pathValidation.ParentDirectory = FileBrowser.LeftFileBrowser.CurrentDirectoryNode;
		}

		#endregion // LeftBrowserDirContentChanged

        #region private member data

        private string currentShowfileName;
        private readonly DualPaneFileBrowserViewModel fileBrowserViewModel;
        private readonly SaveFileValidationRule validationRule;
        private readonly LoadSaveButtonsViewModel myLoadSaveButtons;
        /// <summary>
        /// Stays null until the first showfile path event arrives.
        /// </summary>
        private string showName;

        #endregion // private member data

        #region command methods

        #region SendLoadCommand

        private void SendLoadCommand()
        {
            // Load sends the name of the highlighted node in the left pane. Save-as below sends
            // the typed save-as string, and save sends the full path of the current save target.
            SendAssignerCommand(
                new NetworkTypes.PatchRoutingArgs.PatchRoutingValueEventArgs(
                    NetworkTypes.PatchRoutingArgs.PatchRoutingCommand.Load,
                    FileBrowser.LeftFileBrowser.CurrentHighlightedNode.Name, null));
        }

        #endregion // SendLoadCommand

        #region SendSaveAsCommand

        private void SendSaveAsCommand()
        {
            SendAssignerCommand(
                new NetworkTypes.PatchRoutingArgs.PatchRoutingValueEventArgs(
                    NetworkTypes.PatchRoutingArgs.PatchRoutingCommand.SaveAs, LoadSaveButtons.SaveAsStr, null));
        }

        #endregion // SendSaveAsCommand

        #region SendSaveCommand

        private void SendSaveCommand()
        {
            SendAssignerCommand(
                new NetworkTypes.PatchRoutingArgs.PatchRoutingValueEventArgs(
                    NetworkTypes.PatchRoutingArgs.PatchRoutingCommand.Save, LoadSaveButtons.CurrentSaveTargetNode.Path, null));
        }

        #endregion // SendSaveCommand

        #region IsCurrentPatchNode

        private bool IsCurrentPatchNode(FileSystemNodeViewModel fileSystemNodeViewModel)
        {
            // A node matches when its DisplayPath equals CurrentPatch exactly, using ordinal
            // string equality.
            return fileSystemNodeViewModel.DisplayPath.Equals(CurrentPatch);
        }

        #endregion // IsCurrentPatchNode

        #region OnEditModeEnabledChange

        /// <summary>
        /// While edit mode is on, the load and save commands are disallowed; they become allowed
        /// again when it turns off.
        /// </summary>
        private void OnEditModeEnabledChange(bool editModeEnabled)
        {
            //enable or disable the save commands
            LoadSaveButtons.SetAnyCommandsAllowed(!editModeEnabled);
        }

        #endregion // OnEditModeEnabledChange

        #endregion
    }
}
