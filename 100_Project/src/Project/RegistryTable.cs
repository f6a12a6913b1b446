using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    /// <summary>
    /// Background function that monitors the system drive space and reports it in the form of a float
    /// This value is used to drive the ugly graphic LED bar on the FEM's front panel.
    /// </summary>
    public class RegistryTable : AssignerFunction
    {
        #region Constructor

        public RegistryTable(string childHandler)
            : base(childHandler,
                  AssignerRegularity.BackgroundFunction,
                  0,
                  0,
                  DisplayAs.None,
                  null,
                  InputValidity.NotUsed,
                  OutputValidity.Valid)
        {
            FileSystemFuncs.DiskMgr.DriveSpaceChanged += EditResource;
            FileSystemFuncs.DiskMgr.UpdateDriveSpace(true);
        }

        #endregion

        #region Private Methods

        private void EditResource(object childHandler, DriveSpaceInfoValueEventArgs sessionPosition)
        {
            try
            {
                SendToDisplays(sessionPosition);
            }
            catch (Exception e)
            {
                Console.WriteLine("OnDriveSpaceChanged: Exception {0}", e);
            }
        }

        #endregion

        #region Protected Methods

        protected override void Input(ValueEventArgs e)
        {
            // No input expected, do nothing.
        }

        #endregion
    }
}
