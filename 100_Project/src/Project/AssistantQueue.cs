using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    public class AssistantQueue : AssignerFunction
    {
        #region Constructors

        public AssistantQueue(string name)
            : base(name, AssignerRegularity.Periodic, 0, 0, DisplayAs.None, null)
        {
            FileSystemFuncs.DiskMgr.DriveSpaceChanged += OnDriveSpaceChanged;

            // Force DiscHelper to update all drive space.
            // Always called after assigning Entities, so that any 
            // freeze points are inserted after this Function's event handler.
            FileSystemFuncs.DiskMgr.UpdateDriveSpace(true);
        }
        #endregion

        #region Private Event Handlers

        void OnDriveSpaceChanged(object sender, DriveSpaceInfoValueEventArgs args)
        {
            try
            {
                SendToDisplays(args);
            }
            catch (Exception e)
            {
                Console.WriteLine("OnDriveSpaceChanged: Exception {0}", e);
            }
        }
        #endregion

        #region Overrides

        protected override void Input(ValueEventArgs e)
        {
            // This Function has no inputs.
        }
        #endregion
    }
}
