using System;
using PRIRORA.ProjectLib;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Information gathered on boot about possible restore showfiles
    /// </summary>
    internal class ClientRestoreParameters
    {
        #region Public Types

        /// <summary>
        /// The source for the restore showfile data
        /// </summary>
        public enum RestoreSource
        {
            None = 0,              //!< No data to restore
            RestoreFolder,         //!< The restore folder
            Showfile               //!< The designated showfile
        }
        #endregion  // end of public types

        #region Private Members

        private readonly SeverityTraceSource trace;	//!< The trace source for this instance
        private readonly DirectoryInfo backupDir;          //!< The back up directory object
		private bool showfileExists;                    //!< True if the showfile has been specified via the command line
		private bool backupExists;                      //!< True if there is a good back up of the data
        private string curZipDataPath;                    //!< The full path to the specified showfile
		private string curBgndPath;                   //!< The full path to where the last back up was saved
		private bool zipDataIsMissingDuringBoot;          //!< True if resource is located on USB and USB is not present on boot
        private bool zipDataOnUsb;                 //!< True if the resource is on a USB drive (and therefore will be missing if not plugged back in)
        private RestoreSource source;              //!< The source for the restore showfile (and therefore which checks to perform)
        #endregion  // end of Private Members

        #region Construction

        /// <summary>
        /// Initialize object 
        /// </summary>
        public ClientRestoreParameters(SeverityTraceSource trace)
		{
            this.trace = trace;
            // Null when nothing has been saved yet; Init allows for that.
            backupDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();

            Init();

		}	// end of default contructor

        #endregion  // end of construction

		#region Public Properties
		/// <summary>
        /// The source for the showfile (for restore on boot)
		/// </summary>
        public string CurZipDataPath
        {
            get { return curZipDataPath; }
            private set { curZipDataPath = value; }
        }

        /// <summary>
        /// The last back up of memory data
        /// </summary>
        public string CurBgndPath
        {
            get { return curBgndPath; }
            private set { curBgndPath = value; }
        }

        /// <summary>
        /// True if data to restore is missing (on a missing USB drive)
        /// </summary>
        public bool ZipDataIsMissingDuringBoot
        {
            get { return zipDataIsMissingDuringBoot; }
            private set { zipDataIsMissingDuringBoot = value; }
        }

        /// <summary>
        /// True if restore data is on a USB drive (most likely only one consideration)
        /// </summary>
        public bool ZipDataOnUsb
        {
            get { return zipDataOnUsb; }
            private set { zipDataOnUsb = value; }
        }

        /// <summary>
        /// The resource (if any) to get the restore showfile from
        /// </summary>
        public RestoreSource Source
        {
            get { return source; }
            private set { source = value; }
        }

        /// <summary>
        /// True if showfile source is known
        /// </summary>
        public bool SourceKnown
        {
            get { return Source != RestoreSource.None; }
        }
        #endregion  // end of Public Properties

        #region Private Methods

        /// <summary>
		/// Check and store boot status
		/// </summary>
        private void Init()
        {
            try
            {
                CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;

                // File.Exists returns false for a null or empty path, so a missing project path
                // leaves showfileExists false.
                showfileExists = File.Exists(CurZipDataPath);
                ZipDataOnUsb = IsDataOnUsb();
                // Depends on ZipDataOnUsb and showfileExists being set first, so these three lines
                // must stay in this order.
                ZipDataIsMissingDuringBoot = AreClientsMissingUsbData();

                if (backupDir != null && backupDir.Exists)
                {
                    CurBgndPath = backupDir.FullName;
                    // Set only when the directory exists, so backupExists stays false otherwise.
                    backupExists = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                // Must run last, because it reads every flag set above.
                Source = CalcSource();
            }

            catch (Exception exception)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ClientRestoreParameters.Init: encountered exception: {0}", exception);
                // Rethrows after logging, so a failure during boot checks reaches the
                // constructor's caller.
                throw;
            }

        }   // end of Init

        /// <summary>
        /// Determines the source for the restore showfile
        /// </summary>
        /// <returns>The source to restore from</returns>
        private RestoreSource CalcSource()
        {
            // A missing USB source overrides everything, and the operator gets the "Will not"
            // warning.
            if (ZipDataIsMissingDuringBoot)
            {
                return RestoreSource.None;
            }

            // The backup wins only when it is newer than the showfile; on equal times the showfile
            // is used.
            if (backupExists && IsBackupBetter())
            {
                return RestoreSource.RestoreFolder;
            }

            if (showfileExists)
            {
                return RestoreSource.Showfile;
            }

            return RestoreSource.None;

        }   // end of CalcSource

        /// <summary>
        /// Determines if restore data is on a USB drive
        /// </summary>
        /// <returns>True if is on USB drive</returns>
        private bool IsDataOnUsb()
        {
            // A null or blank path counts as drive c, so it is never reported as USB. For
            // "E:\\shows\\a.zip" the letter is "e", which counts as USB.
            string driveLetter = string.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();

            // Any drive except c and d counts as removable.
            return driveLetter != "c" && driveLetter != "d";

        }   // end of IsDataOnUsb

        /// <summary>
        /// Compares write times to determine whether last back up is later than restore showfile
        /// </summary>
        /// <returns>True if last back up is later than restore showfile</returns>
        private bool IsBackupBetter()
        {
            // With no showfile, MinValue lets any existing backup win.
            DateTime showfileTime = showfileExists ? File.GetLastWriteTime(CurZipDataPath) : DateTime.MinValue;

            return backupExists && backupDir.LastWriteTime > showfileTime;

        }   // end of IsBackupBetter

        /// <summary>
        /// Determines if there is restore data on a missing USB drive
        /// and no alternative source.
        /// </summary>
        /// <returns>True if need for restore and is on missing drive</returns>
        private bool AreClientsMissingUsbData()
        {
            bool usbPluggedIn = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.JoinMemory();

            // The data only counts as missing when it is on USB, the showfile cannot be found and
            // no USB drive is reported present.
            return ZipDataOnUsb && !showfileExists && !usbPluggedIn;

        }   // end of AreClientsMissingUsbData

        #endregion  // end of Private Methods

    }   // end of class ClientRestoreParameters
}   // end of namespace Project
