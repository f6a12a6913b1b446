/*
 * Takes a snapshot, at construction, of where the last showfile could be restored from and picks
 * one source. Init reads the project path and its saved time from the server state. It then checks
 * the zip file and the server's last saved background directory on disk, and ChooseSource prefers
 * the newer of the two. The result is fixed after construction. Any exception during Init is
 * traced and rethrown, so construction fails.
 */
namespace Project
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal class ClientRestoreParameters
    {
        public enum RestoreSource
        {
            None,
            BackgroundData,
            ZipData
        }

        private readonly SeverityTraceSource trace;
        private readonly DirectoryInfo lastSavedDir;
        private bool zipDataExists;
        private bool bgndDataExists;
        private DateTime zipDataSavedTime;
        private string curZipDataPath;
        private string curBgndPath;
        private bool zipDataIsMissingDuringBoot;
        private bool zipDataOnUsb;
        private RestoreSource source;

        public ClientRestoreParameters(SeverityTraceSource trace)
        {
            this.trace = trace;
            lastSavedDir = Singleton<Project>.Instance.Server.Background.GetLastSavedDir();
            Init();
        }

        public string CurZipDataPath
        {
            get { return curZipDataPath; }
            private set { curZipDataPath = value; }
        }


        public string CurBgndPath
        {
            get { return curBgndPath; }
            private set { curBgndPath = value; }
        }


        public bool ZipDataIsMissingDuringBoot
        {
            get { return zipDataIsMissingDuringBoot; }
            private set { zipDataIsMissingDuringBoot = value; }
        }


        public bool ZipDataOnUsb
        {
            get { return zipDataOnUsb; }
            private set { zipDataOnUsb = value; }
        }


        public RestoreSource Source
        {
            get { return source; }
            private set { source = value; }
        }


        public bool HasDataToRestore
        {
            get { return Source != RestoreSource.None; }
        }

        private void Init()
        {
            try
            {
                CurZipDataPath = Singleton<Project>.Instance.Server.State.ProjectPath;
                // An invalid project path gives DateTime.MinValue, so any existing background
                // directory counts as newer.
                zipDataSavedTime = Singleton<Project>.Instance.Server.State.ProjectPathValid
                    ? Singleton<Project>.Instance.Server.State.Metadata.LastSavedTime
                    : DateTime.MinValue;
                zipDataExists = File.Exists(CurZipDataPath);
                ZipDataOnUsb = IsZipDataOnUsb();
                ZipDataIsMissingDuringBoot = IsZipDataMissingDuringBoot();

                if ((lastSavedDir != null) && lastSavedDir.Exists)
                {
                    CurBgndPath = lastSavedDir.FullName;
                    // Only set when the directory exists, so bgndDataExists stays false when
                    // GetLastSavedDir returns null or a directory that is gone.
                    bgndDataExists = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                Source = ChooseSource();
            }
            catch (Exception e)
            {
                trace.TraceEvent(
                    TraceEventType.Error, 0, "ClientRestoreParameters.Init: encountered exception: {0}", e);
                throw;
            }
        }

        private RestoreSource ChooseSource()
        {
            //Nothing to load?
            if (ZipDataIsMissingDuringBoot)
            {
                // A zip missing from USB takes precedence over background data, so no source is
                // chosen even when background data exists.
                return RestoreSource.None;
            }

            //Always choose to load the latest data
            //(unless there is no data to load, see above)
            if (IsBgndDataNewer())
            {
                return RestoreSource.BackgroundData;
            }

            if (zipDataExists)
            {
                return RestoreSource.ZipData;
            }

            return RestoreSource.None;
        }

        private bool IsZipDataOnUsb()
        {
            // Takes the first character of the path root, lowercased; an empty or whitespace path
            // defaults to 'c'. For example E:\Shows\a.zip gives 'e', which counts as USB, while
            // D:\a.zip does not.
            string driveAsString = (string.IsNullOrWhiteSpace(CurZipDataPath)
                                           ? "c"
                                           : Path.GetPathRoot(CurZipDataPath))[0].ToString().ToLower();

            return ((driveAsString != "c") && (driveAsString != "d"));
        }

        private bool IsBgndDataNewer()
        {
            return bgndDataExists && (lastSavedDir.LastWriteTime > zipDataSavedTime);
        }

        private bool IsZipDataMissingDuringBoot()
        {
            // All three must hold: the zip path is on a drive other than c or d, the file is
            // absent, and Server.Clients.RegisterAssistant() returns false.
            bool localAudioServerHasFailedRestore = !Singleton<Project>.Instance.Server.Clients.RegisterAssistant();
            return (ZipDataOnUsb && !zipDataExists) && localAudioServerHasFailedRestore;
        }
    }
}
