using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    ///     Class to carry data about save status updates.
    /// </summary>
    public class SaveStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Says whether memory, the background copy or the file holds the newest project data.
        /// </summary>
        private SaveStatus _mySaveStatus;

        /// <summary>
        ///     Constructor for the class.
        /// </summary>
        public SaveStatusEventArgs()
        {
        }

        /// <summary>
        ///     Property to hold and access the status of the data in [memory|bg copy|in file].
        /// </summary>
        public SaveStatus CurrentSaveStatus
        {
            get { return _mySaveStatus; }
            set { _mySaveStatus = value; }
        }
    }
}
