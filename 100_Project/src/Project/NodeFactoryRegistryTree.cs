/*
 * Sends drive-space changes from the disk manager to the displays. The constructor subscribes to
 * the change event before asking the disk manager to update, and any exception from sending is
 * printed to the console rather than passed back to the event source. Display input is ignored.
 */
namespace Project {
    using System;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TalbeVik.FileSystem;

    /// <summary>
    /// Assigner function that sends drive space changes to the displays.
    /// </summary>
    public class NodeFactoryRegistryTree : AssignerFunction {
        public NodeFactoryRegistryTree(string name)
        : base(name, AssignerRegularity.Infrequent, 0, 0, DisplayAs.Default, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.Bytes, LedColourType.None, true) {
            // The handler is attached before UpdateDriveSpace(true) is called, so any change event
            // that call raises is caught.
            FileSystemFuncs.DiskMgr.DriveSpaceChanged += OnDriveSpaceChanged;
            FileSystemFuncs.DiskMgr.UpdateDriveSpace(true);
        }

        private void OnDriveSpaceChanged(object sender, DriveSpaceInfoValueEventArgs args) {
            try {
                SendToDisplays(args);
            }
            catch (Exception e) {
                Console.WriteLine("OnDriveSpaceChanged: Exception {0}", e);
            }
        }

        /// <summary>
        /// Input is deliberately empty: values from the displays have no effect.
        /// </summary>
        protected override void Input(ValueEventArgs e) {
        }
    }
}
