/*
 * Decides once, at construction, where a client's showfile should be restored from: the saved zip
 * data file, the last background save directory, or nothing. Init reads the project server state
 * and the filesystem into fields and properties, then DetermineSource ranks them. Zip data that
 * sits on a removable drive, is absent, and is needed while local clients are out of sync blocks
 * any restore. Otherwise a background save written after the zip's save time wins, and failing
 * that the zip is used if the file exists.
 */
using System;
using System.IO;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;
using Singleton = PRIRORA.UtilsLib.Singleton<PRIRORA.ProjectLib.Project>;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Granular showfile loading information.
    /// </summary>
    internal class ClientRestoreParameters
    {
        private readonly SeverityTraceSource trace;
        private readonly DirectoryInfo backgroundDirInfo;
        private bool zipDataExists;
        private bool backgroundExists;
        private DateTime timeSaved;

        public ClientRestoreParameters(SeverityTraceSource trace)
        {
            this.trace = trace;
            // Read once here, before Init; both Init and IsBackgroundNewer use this snapshot
            // rather than asking the server again.
            backgroundDirInfo = Singleton.Instance.Server.Background.GetLastSavedDir();
            Init();
        }

        public string CurZipDataPath { get; private set; }

        public string CurBgndPath { get; private set; }

        public bool ZipDataIsMissingDuringBoot { get; private set; }

        public bool ZipDataOnUsb { get; private set; }

        public RestoreSource Source { get; private set; } 

        /// <summary>
        /// Whether there is data to restore.
        /// </summary>
        public bool HasDataToRestore => Source != RestoreSource.noData;

        private void Init()
        {
            try
            {
                CurZipDataPath = Singleton.Instance.Server.State.ProjectPath;
                // When the project path is not valid, timeSaved is MinValue, so any existing
                // background directory counts as newer.
                timeSaved = Singleton.Instance.Server.State.ProjectPathValid
                    ? Singleton.Instance.Server.State.Metadata.LastSavedTime
                    : DateTime.MinValue;
                zipDataExists = File.Exists(CurZipDataPath);
                // Order matters: IsZipDataMissingDuringBoot reads both zipDataExists and
                // ZipDataOnUsb, so both must be set before it runs.
                ZipDataOnUsb = IsZipDataOnUsb();
                ZipDataIsMissingDuringBoot = IsZipDataMissingDuringBoot();

                if (backgroundDirInfo != null && backgroundDirInfo.Exists)
                {
                    CurBgndPath = backgroundDirInfo.FullName;
                    // backgroundExists stays false unless the directory exists and has a non-blank
                    // path, which keeps IsBackgroundNewer from using a missing directory.
                    backgroundExists = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                Source = DetermineSource();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "ClientRestoreParameters.Init: encountered exception: {0}", ex);
                // Rethrown after logging, so a failure here makes the constructor throw and no
                // half-filled parameters object is returned.
                throw;
            }
        }

        private RestoreSource DetermineSource()
        {   
            // Checked first, so zip data missing from a USB drive during boot yields noData even
            // when a newer background save exists.
            if (ZipDataIsMissingDuringBoot)
            {
                return RestoreSource.noData;
            }

            if (IsBackgroundNewer())
            {
                return RestoreSource.background;
            }

            return zipDataExists ? RestoreSource.zipData : RestoreSource.noData;
        }

        private bool IsZipDataOnUsb()
        {
            // An empty path is treated as drive C, so it is never on USB; for example
            // "E:\show.zip" has root "E:\", giving "e".
            string driveLetter = string.IsNullOrWhiteSpace(CurZipDataPath)
                ? "c"
                : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();

            // Only drives C and D count as local, so "e" makes this true.
            return driveLetter != "c" && driveLetter != "d";
        }

        private bool IsBackgroundNewer() => backgroundExists && backgroundDirInfo.LastWriteTime > timeSaved;


        private bool IsZipDataMissingDuringBoot()
        {
            // Local clients being out of sync is what marks the boot case here.
            bool duringBoot = !Singleton.Instance.Server.Clients.AreLocalClientsInSync();
            return ZipDataOnUsb && !zipDataExists
                   && duringBoot;
        }


        /// <summary>
        /// Source of the data to restore.
        /// </summary>
        public enum RestoreSource
        {
            /// <summary>
            /// No data to restore.
            /// </summary>
            noData,

            /// <summary>
            /// Restore from the background save.
            /// </summary>
            background,

            /// <summary>
            /// Restore from the zip data file.
            /// </summary>
            zipData
        }
    }
}
