using System;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Works out where the Audio Server should restore its data from at start-up.
    /// </summary>
    internal class ClientRestoreParameters
    {
        /// <summary>
        /// Where do we want to restore from at boot up.
        /// </summary>
        public enum RestoreSource
        {
            /// <summary>
            /// Do not auto-restore.
            /// </summary>
            None,


            /// <summary>
            /// Restore the last saved background playlists.
            /// </summary>
            LastBackground,


            /// <summary>
            /// Restore data from the project's zip data file.
            /// </summary>
            ZipData
        }


        /// <summary>
        /// Trace source supplied by the caller.
        /// </summary>
        private readonly SeverityTraceSource trace;


        /// <summary>
        /// The last saved background directory.
        /// </summary>
        private readonly DirectoryInfo lastSavedDir;


        /// <summary>
        /// Does the zip data file exist.
        /// </summary>
        private bool zipDataExists;


        /// <summary>
        /// Has a background path been fully set.
        /// </summary>
        private bool backgroundPathSet;


        /// <summary>
        /// When does the application think this was last saved to.
        /// </summary>
        private DateTime lastSavedTime;


        /// <summary>
        /// The project path of the server state.
        /// </summary>
        private string curZipDataPath;


        /// <summary>
        /// The current background configured to last load.
        /// </summary>
        private string curBgndPath;


        /// <summary>
        /// Whether the zip data is missing from a USB drive at boot.
        /// </summary>
        private bool zipDataIsMissingDuringBoot;


        /// <summary>
        /// Whether the project path lies on a drive other than 'C' or 'D'.
        /// </summary>
        private bool zipDataOnUsb;


        /// <summary>
        /// The type of restore target we actually want to use.
        /// </summary>
        private RestoreSource source;


        public ClientRestoreParameters(SeverityTraceSource trace)
        {
            this.trace = trace;

            // The last saved directory is read once, before Init, which depends on it.
            lastSavedDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();

            Init();
        }


        /// <summary>
        /// The project path where the zip data reside.
        /// </summary>
        public string CurZipDataPath
        {
            get => curZipDataPath;
            private set => curZipDataPath = value;
        }


        /// <summary>
        /// The defined background location that the background playlists would be restored from.
        /// </summary>
        public string CurBgndPath
        {
            get => curBgndPath;
            private set => curBgndPath = value;
        }


        /// <summary>
        /// If the project path points to a USB drive, has that drive been removed while no user data are loaded.
        /// </summary>
        public bool ZipDataIsMissingDuringBoot
        {
            get => zipDataIsMissingDuringBoot;
            private set => zipDataIsMissingDuringBoot = value;
        }


        /// <summary>
        /// Whether the project path lies on a drive other than 'C' or 'D', taken to be a USB drive.
        /// </summary>
        public bool ZipDataOnUsb
        {
            get => zipDataOnUsb;
            private set => zipDataOnUsb = value;
        }


        /// <summary>
        /// The type of restore we need to use.
        /// </summary>
        public RestoreSource Source
        {
            get => source;
            private set => source = value;
        }


        /// <summary>
        /// Tell us whether the source designates a restore type.
        /// </summary>
        public bool HasRestoreSource => Source != RestoreSource.None;


        /// <summary>
        /// Read the project and background state and decide which source to restore from.
        /// </summary>
        private void Init()
        {
            try
            {
                CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;

                // An invalid project path uses DateTime.MinValue, so any existing background
                // directory counts as newer.
                lastSavedTime = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.Metadata.LastSavedTime : DateTime.MinValue;

                // The order matters: zipDataExists and ZipDataOnUsb must be set before
                // IsZipDataMissing reads them.
                zipDataExists = File.Exists(CurZipDataPath);
                ZipDataOnUsb = IsZipDataOnUsb();
                ZipDataIsMissingDuringBoot = IsZipDataMissing();

                // When the directory is missing, CurBgndPath stays null and backgroundPathSet
                // stays false.
                if ((lastSavedDir != null) && lastSavedDir.Exists)
                {
                    CurBgndPath = lastSavedDir.FullName;
                    backgroundPathSet = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                Source = DetermineSource();
            }
            catch (Exception e)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                 "ClientRestoreParameters.Init: encountered exception: {0}",
                                 e);
                // The exception is rethrown after logging, so the constructor fails.
                throw;
            }
        }


        /// <summary>
        /// Pick no restore if the zip data are missing from a USB drive, else the last background if it is newer than
        /// the last save, else the zip data if they exist.
        /// </summary>
        private RestoreSource DetermineSource()
        {
            // Zip data missing from a USB drive wins, even over a newer background.
            if (ZipDataIsMissingDuringBoot)
            {
                return RestoreSource.None;
            }

            if (BackgroundIsNewer())
            {
                return RestoreSource.LastBackground;
            }

            if (zipDataExists)
            {
                return RestoreSource.ZipData;
            }

            return RestoreSource.None;
        }


        /// <summary>
        /// Whether the project path lies on a drive other than 'C' or 'D'.
        /// </summary>
        private bool IsZipDataOnUsb()
        {
            // An empty path is treated as drive C, so it is not USB. For example, "E:\show.zip"
            // gives "e", which counts as USB.
            var str = string.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();
            return (str != "c") && (str != "d");
        }


        /// <summary>
        /// Background playlists exist and are newer than the last save.
        /// </summary>
        private bool BackgroundIsNewer()
        {
            // The background must be strictly newer. With equal times the zip data is chosen
            // instead.
            return backgroundPathSet && (lastSavedDir.LastWriteTime > lastSavedTime);
        }


        /// <summary>
        /// The zip data lie on a USB drive but the file does not exist,
        /// and no user data are loaded.
        /// </summary>
        private bool IsZipDataMissing()
        {
            var zeroUserDataInLibrary = !Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.HasUserData();

            // This is true only when no user data is loaded. With data loaded, the zip data falls
            // through to the other sources.
            return (ZipDataOnUsb && !zipDataExists) && zeroUserDataInLibrary;
        }
    }
}
