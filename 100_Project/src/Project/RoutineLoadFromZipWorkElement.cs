/*
 * Restores client state from a given zip archive. UpdatePath unpacks PathToZip into the fixed
 * UncheckEmulator directory, makes that the data directory and then runs DisconnectPath and
 * ReplaceDevice, the same steps as the zip branch of LoadClientFromLatestWorkElement.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Unzips an existing showfile to restore state.
    /// </summary>
    internal class RoutineLoadFromZipWorkElement : PathFactory
    {
        #region Private fields
        private string pathToZip;
        #endregion // Private fields

        #region Constructor

        /// <summary>
        /// Constructs a new RoutineLoadFromZipWorkElement.
        /// </summary>
        public RoutineLoadFromZipWorkElement(int jobId, string description, List<ControlManager> proxyClients)
            : base(jobId, description, proxyClients)
        { }
        #endregion // Constructor

        #region Public properties

        /// <summary>
        /// Gets or sets the file system path of the zip archive.
        /// </summary>
        public string PathToZip
        {
            get { return pathToZip; }
            set { pathToZip = value; }
        }
        #endregion // Public properties

        #region Overridden base member functions

        protected override void UpdatePath()
        {
            DataDirectoryPath = BitmapEventArgsAspectToken.UncheckEmulator;

            // PathToZip must be set before UpdatePath runs; it is passed to the unzip element as
            // it is, with no existence check here.
            var unzip = new ControlStackAspectToken(this, "UnZip data archive", PathToZip, DataDirectoryPath, ConnectionInfo.activeFont);
            unzip.IncreaseStore();
            DisconnectPath();
            ReplaceDevice();
        }
        #endregion // Overridden base member functions
    }
}
