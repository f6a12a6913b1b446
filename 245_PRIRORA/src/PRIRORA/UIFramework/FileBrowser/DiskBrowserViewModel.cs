using System;
using System.Collections.Generic;
using System.Linq;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// A pane's disk list. Selecting a disk is reported with the pane type through
    /// SelectedDiskHandler while input is enabled; the host changes disk and sends the new list.
    /// </summary>
    public class DiskBrowserViewModel : ViewModel
    {
        private readonly RangeEnabledObservableCollection<SelectableDiskInfoViewModel> disks =
            new RangeEnabledObservableCollection<SelectableDiskInfoViewModel>();

        private readonly Dictionary<string, DriveSpaceInfoValueEventArgs.DriveSpaceInfo> driveSpaces =
            new Dictionary<string, DriveSpaceInfoValueEventArgs.DriveSpaceInfo>(StringComparer.OrdinalIgnoreCase);

        private bool inputEnabled;

        public DiskSelectedDelegate SelectedDiskHandler;

        public DiskBrowserViewModel(BrowserPaneType paneType)
        {
            PaneType = paneType;
        }

        public BrowserPaneType PaneType { get; }

        public RangeEnabledObservableCollection<SelectableDiskInfoViewModel> Disks => disks;

        public bool InputEnabled
        {
            get { return inputEnabled; }
            set
            {
                if (inputEnabled != value)
                {
                    inputEnabled = value;
                    OnPropertyChanged("InputEnabled");
                }
            }
        }

        /// <summary>
        /// Shows the given disks, each with the select command and the space last reported for it.
        /// </summary>
        public void Update(IEnumerable<SelectableDiskInfoViewModel> newDisks)
        {
            var diskList = newDisks.ToList();
            foreach (var disk in diskList)
            {
                disk.SelectDriveCommand = new SimpleCommand {ExecuteDelegate = parameter => SelectDisk(disk)};
                DriveSpaceInfoValueEventArgs.DriveSpaceInfo space;
                if (disk.SystemPath != null && driveSpaces.TryGetValue(disk.SystemPath, out space))
                {
                    disk.UpdateSpace(space.DriveCapacity, space.DriveAvailableSpace);
                }
            }

            disks.ClearAndAddRange(diskList);
        }

        /// <summary>
        /// Takes the disk manager's report of drive space; the disks shown are updated at once and
        /// the ones shown later get it too.
        /// </summary>
        public void UpdateDiskSpace(DriveSpaceInfoValueEventArgs e)
        {
            foreach (var space in e.DriveSpaceInfos.Where(info => info.DriveName != null))
            {
                driveSpaces[space.DriveName] = space;
                foreach (var disk in disks.Where(disk =>
                             string.Equals(disk.SystemPath, space.DriveName, StringComparison.OrdinalIgnoreCase)))
                {
                    disk.UpdateSpace(space.DriveCapacity, space.DriveAvailableSpace);
                }
            }
        }

        private void SelectDisk(SelectableDiskInfoViewModel disk)
        {
            if (InputEnabled)
            {
                SelectedDiskHandler?.Invoke(PaneType, disk);
            }
        }
    }
}
