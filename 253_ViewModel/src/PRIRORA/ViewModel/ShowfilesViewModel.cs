using System.IO;
using System.Linq;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.FileBrowser;

namespace PRIRORA.ViewModel
{
    /// <summary>
    /// The showfile manager: a dual-pane showfile browser with its templates, the load/save
    /// buttons and the show's notes. Its control's function (the project browser) takes the
    /// browser's file commands and the project's load and save commands, and displays the
    /// browser's contents and the current show.
    /// </summary>
    public class ShowfilesViewModel : FileBrowserAssignerViewModel
    {
        private string currentShowPath;

        public ShowfilesViewModel()
        {
            LoadCommand = new SimpleCommand { ExecuteDelegate = arg => SendLoadCommand() };
            SaveCommand = new SimpleCommand { ExecuteDelegate = arg => SaveCurrentShow() };
            SaveAsCommand = new SimpleCommand { ExecuteDelegate = arg => SendSaveAsCommand() };

            AddChildren(new UIFramework.ViewModel[]
            {
                FileBrowser = new ShowfilesFileBrowserViewModel(this, new TemplatesViewModel(this, true), new ShowfileFsNodeViewModelCreator(), string.Empty),
                LoadSaveButtons = new LoadSaveButtonsViewModel(LoadCommand, SaveCommand, SaveAsCommand),
                Notes = new ShowfileNotesViewModel()
            });

            // The first highlighted showfile of the left pane is the one Load loads.
            FileBrowser.LeftFileBrowser.BrowserHighlightNodesChanged +=
                (pane, nodes) => LoadSaveButtons.CurrentLoadTargetNode = nodes.FirstOrDefault();
        }

        public ICommand LoadCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand SaveAsCommand { get; private set; }

        public ShowfilesFileBrowserViewModel FileBrowser { get; private set; }

        public LoadSaveButtonsViewModel LoadSaveButtons { get; private set; }

        public ShowfileNotesViewModel Notes { get; private set; }

        /// <summary>
        /// Saves the show under the path it was loaded from or last saved to; with no current
        /// show nothing is sent.
        /// </summary>
        public void SaveCurrentShow()
        {
            if (!string.IsNullOrEmpty(currentShowPath))
                SendAssignerCommand(new ProjectCmdAssignerArgs(ProjectCommand.SaveAs, currentShowPath));
        }

        public void OnDriveSpaceChanged(object sender, DriveSpaceInfoValueEventArgs e)
        {
            UpdateUI(() =>
            {
                FileBrowser.LeftFileBrowser.DiskBrowser.UpdateDiskSpace(e);
                FileBrowser.RightFileBrowser.DiskBrowser.UpdateDiskSpace(e);
            }, false);
        }

        private void SendLoadCommand()
        {
            var target = LoadSaveButtons.CurrentLoadTargetNode;
            if (target != null)
                SendAssignerCommand(new ProjectCmdAssignerArgs(ProjectCommand.Load, target.Path));
        }

        /// <summary>
        /// Saves the show under the typed name in the folder the left pane shows.
        /// </summary>
        private void SendSaveAsCommand()
        {
            var directory = FileBrowser.LeftFileBrowser.CurrentDirectoryNode;
            var name = LoadSaveButtons.SaveAsStr;
            SendAssignerCommand(new ProjectCmdAssignerArgs(ProjectCommand.SaveAs,
                directory?.Path == null ? name : Path.Combine(directory.Path, name)));
        }

        protected override void SendAssignerCommand(ValueEventArgs arg)
        {
            EventAssignerControl?.Send(arg);
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            var navigatorArgs = valueEventArgs as FileNavigatorAssignerArgs;
            if (navigatorArgs == null)
                return;
            var projectArgs = navigatorArgs as ProjectNavigatorAssignerArgs;
            if (projectArgs != null)
                currentShowPath = projectArgs.CurrentProjectValid ? projectArgs.CurrentProject?.ItemFullPath : null;
            FileBrowser.Update(navigatorArgs);
        }
    }
}
