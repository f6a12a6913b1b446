using System;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Class containing information about which client we are going to "restore" to.
    /// </summary>
    class OptionsDictionaryConditionSet
    {
        readonly SeverityTraceSource trace;
        readonly DirectoryInfo lastSavedDir;
        bool projectFileExists;
        bool hasSavedData;
        DateTime lastSavedTime;

        string curZipDataPath;
        string curBgndPath;
        bool zipDataIsMissingDuringBoot;
        bool zipDataOnUsb;

        ReferenceLayoutConditionSet source;

        /// <summary>
        /// Enum containing whether this client should be restored to.
        /// </summary>
        public enum ReferenceLayoutConditionSet
        {
            /// <summary>
            /// Do nothing.
            /// </summary>
            wrapperLength,
            /// <summary>
            /// Restore from the last saved data.
            /// </summary>
            wrapperAvailable,
            /// <summary>
            /// Restore from the last loaded showfile.
            /// </summary>
            nextHandler,
        }

        /// <summary>
        /// Constructor initialising members.
        /// </summary>
        /// <param name="trace">Logging object to use when tracing issues.</param>
        public OptionsDictionaryConditionSet(SeverityTraceSource trace)
        {
            this.trace = trace;
            // Read once at construction, so the object is a snapshot of server state and must be
            // rebuilt to see later changes.
            lastSavedDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            Init();
        }

        /// <summary>
        /// Initialise this object. Get information from the server and save the information.
        /// </summary>
        private void Init()
        {
            try
            {
                // If the project path is not valid, lastSavedTime is MinValue, so any existing
                // saved directory counts as newer.
                CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;
                lastSavedTime = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid
                    ? Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.Metadata.LastSavedTime
                    : DateTime.MinValue;

                projectFileExists = File.Exists(CurZipDataPath);
                // The order matters: IsProjectMissingDuringBoot reads ZipDataOnUsb and
                // projectFileExists, so both must be set before it runs.
                ZipDataOnUsb = IsProjectOnUsb();
                ZipDataIsMissingDuringBoot = IsProjectMissingDuringBoot();
                
                if (lastSavedDir != null && lastSavedDir.Exists)
                {
                    CurBgndPath = lastSavedDir.FullName;

                    // hasSavedData stays false when the directory is null or missing, which keeps
                    // WasSavedSinceLoad from touching a null lastSavedDir.
                    hasSavedData = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                Source = DetermineSource();
            }
            catch (Exception exception)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "ClientRestoreParameters.Init: encountered exception: {0}", exception);

                // Rethrown after logging, so a failed read never leaves a half-filled object
                // behind.
                throw;
            }
        }


        /// <summary>
        /// The path of the most recently loaded configuration file.
        /// </summary>
        public string CurZipDataPath
        {
            get { return curZipDataPath; }
            private set { curZipDataPath = value; }
        }

        /// <summary>
        /// The path of the most recently saved configuration.
        /// </summary>
        public string CurBgndPath
        {
            get { return curBgndPath; }
            private set { curBgndPath = value; }
        }

        /// <summary>
        /// Whether the last loaded configuration file is missing.
        /// </summary>
        public bool ZipDataIsMissingDuringBoot
        {
            get { return zipDataIsMissingDuringBoot; }
            private set { zipDataIsMissingDuringBoot = value; }
        }

        /// <summary>
        /// Whether the showfile is saved on usb.
        /// </summary>
        public bool ZipDataOnUsb
        {
            get { return zipDataOnUsb; }
            private set { zipDataOnUsb = value; }
        }

        /// <summary>
        /// Whether to restore from last saved or last loaded showfile.
        /// </summary>
        public ReferenceLayoutConditionSet Source
        {
            get { return source; }
            private set { source = value; }
        }

        /// <summary>
        /// True for both the saved-data and the loaded-showfile sources.
        /// </summary>
        public bool SearchProject => Source != ReferenceLayoutConditionSet.wrapperLength;

        private ReferenceLayoutConditionSet DetermineSource()
        {
            // A missing USB showfile wins over newer saved data, so nothing is restored in that
            // case.
            if (ZipDataIsMissingDuringBoot)
            {
                return ReferenceLayoutConditionSet.wrapperLength;
            }


            // Saved data newer than the last load takes priority over reloading the showfile.
            if (WasSavedSinceLoad())
            {
                return ReferenceLayoutConditionSet.wrapperAvailable;
            }
            if (projectFileExists)
            {
                return ReferenceLayoutConditionSet.nextHandler;
            }

            return ReferenceLayoutConditionSet.wrapperLength;
        }

        /// <summary>
        /// Check whether the last loaded configuration file is on a USB device.
        /// </summary>
        /// <returns>True if the file is not on the C or D drive.</returns>
        private bool IsProjectOnUsb()
        {
            // An empty path counts as drive c, so it is not treated as USB; a relative path may
            // have an empty root, in which case indexing [0] throws.
            string driveLetter = string.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();

            // Only drives c and d count as local; every other letter, including network mappings,
            // counts as USB.
            return driveLetter != "c" && // should never receive this, unless set directly from the shext. e.g. sset -b "C:/showfiles/blah.lsq"
                   driveLetter != "d"; // first check if we are mapped to the D drive, we might not actually have a physical D drive!
        }

        /// <summary>
        /// Check if the configuration was saved after it was last loaded and that it has been saved at least once.
        /// </summary>
        /// <returns>True if saved data is newer than the last load.</returns>
        private bool WasSavedSinceLoad()
        {
            // Compares the saved directory's write time with the metadata save time; a directory
            // touched for any other reason also counts as newer.
            return hasSavedData && lastSavedDir.LastWriteTime > lastSavedTime;
        }

        /// <summary>
        /// Check whether the last loaded configuration file was on a USB device that is now missing.
        /// </summary>
        /// <returns>True if the configuration file is missing.</returns>
        private bool IsProjectMissingDuringBoot()
        {
            // The result of AddXmlFile on the server's client list is negated and used as a third
            // condition.
            bool missingResults = !Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.AddXmlFile();

            return ZipDataOnUsb &&   // ignore showfile
                   !projectFileExists  && // ignore background
                   missingResults;  // clients already exist, no need to restore or setup instead
        }
    }
}
