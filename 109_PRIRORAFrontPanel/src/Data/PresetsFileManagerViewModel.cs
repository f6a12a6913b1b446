using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.FileBrowser;

namespace PRIRORA.FrontPanel.Data
{
    /// <summary>
    /// The set-up menu's presets file manager: the data root builds its control
    /// ("PresetsSetupControl", given the "Setup Menu Presets Navigator" function), whose navigator
    /// values fill the two browser panes and to which the browsers' file commands go; the console's
    /// drive space reaches both panes' disk lists through OnDriveSpaceChanged.
    /// </summary>
    public class PresetsFileManagerViewModel : FileBrowserAssignerViewModel
    {
        public PresetsFileManagerViewModel()
        {
            AddChildren(new UIFramework.ViewModel[]
            {
                FileBrowser = new DualPaneFileBrowserViewModel(this, new FsNodeViewModelCreator(), string.Empty)
            });
        }

        public DualPaneFileBrowserViewModel FileBrowser { get; private set; }

        public void OnDriveSpaceChanged(object sender, DriveSpaceInfoValueEventArgs e)
        {
            UpdateUI(() =>
            {
                FileBrowser.LeftFileBrowser.DiskBrowser.UpdateDiskSpace(e);
                FileBrowser.RightFileBrowser.DiskBrowser.UpdateDiskSpace(e);
            }, false);
        }

        protected override void SendAssignerCommand(ValueEventArgs arg)
        {
            EventAssignerControl.Send(arg);
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            var navigatorArgs = valueEventArgs as FileNavigatorAssignerArgs;
            if (navigatorArgs != null)
                FileBrowser.Update(navigatorArgs);
        }
    }
}
