using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data
{
    /// <summary>
    /// The console's drive space, one for the front panel: the data root builds its control
    /// ("DrivespaceControl", given the "System Drive Space" function) and hands each drive space
    /// value it shows on to the file managers through DriveSpacedChanged.
    /// </summary>
    public class SystemDriveSpaceViewModel : AssignerControlViewModel
    {
        public static SystemDriveSpaceViewModel Instance { get; } = new SystemDriveSpaceViewModel();

        public event EventHandler<DriveSpaceInfoValueEventArgs> DriveSpacedChanged;

        private SystemDriveSpaceViewModel()
        {
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            var driveSpace = valueEventArgs as DriveSpaceInfoValueEventArgs;
            if (driveSpace != null)
                DriveSpacedChanged?.Invoke(this, driveSpace);
        }
    }
}
