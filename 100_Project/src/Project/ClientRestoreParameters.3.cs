/*
 * Decides, once at construction, where a client's data should be restored from: nothing, the last
 * saved background directory, or the zip data file at the server's project path. The constructor
 * reads the last saved directory, and then Init fills the paths and flags in a fixed order,
 * because each check reads values set by the one before. ClientRestoreManager reads
 * HasDataToRestore and ZipDataIsMissingDuringBoot from the result, and the values stay fixed
 * afterwards because every setter is private.
 */
using System;
using System.IO;
using System.Linq;
using PRIRORA.DisplayUtils;
using NetworkConnectionManager;
using NetworkDatabaseLib;
using NetworkUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;

namespace Project
{
    class ClientRestoreParameters
    {
        public enum RestoreSource
        {
            None, // couldn't spot any data, can't do anything
            Background, // no zipdata, copy the background across
            ZipData  // in the background - restore from zipdata file and then background
        }

        // internal data:
        private readonly SeverityTraceSource trace;
        private readonly DirectoryInfo lastSavedDir;
        private bool zipDataExists;
        private bool backgroundExists;
        private string curZipDataPath;
        private string curBgndPath;
        private bool zipDataIsMissingDuringBoot;
        private bool zipDataOnUsb;
        private RestoreSource source;

        /// <summary>
        /// construction of this triggers the decision where to restore from
        /// </summary>
        public ClientRestoreParameters(SeverityTraceSource trace)
        {
            this.trace = trace;
            lastSavedDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            Init();
        }

        // the externally visible data:
        public string CurZipDataPath
        {
            get
            {
                return curZipDataPath;
            }
            private set
            {
                curZipDataPath = value;
            }
        }

        public string CurBgndPath
        {
            get
            {
                return curBgndPath;
            }
            private set
            {
                curBgndPath = value;
            }
        }

        public bool ZipDataIsMissingDuringBoot
        {
            get
            {
                return zipDataIsMissingDuringBoot;
            }
            private set
            {
                zipDataIsMissingDuringBoot = value;
            }
        }

        public bool ZipDataOnUsb
        {
            get
            {
                return zipDataOnUsb;
            }
            private set
            {
                zipDataOnUsb = value;
            }
        }

        public RestoreSource Source
        {
            get
            {
                return source;
            }
            private set
            {
                source = value;
            }
        }

        /// <summary>
        /// True for the Background and ZipData sources; None, including the missing-during-boot
        /// case, gives false.
        /// </summary>
        public bool HasDataToRestore
        {
            get
            {
                return Source != RestoreSource.None;
            }
        }

        private void Init()
        {
            try
            {
                // Order matters here: IsZipDataOnUsb reads CurZipDataPath, and
                // IsZipDataMissingDuringBoot reads both zipDataExists and ZipDataOnUsb.
                CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;
                zipDataExists = File.Exists(CurZipDataPath);
                ZipDataOnUsb = IsZipDataOnUsb();
                ZipDataIsMissingDuringBoot = IsZipDataMissingDuringBoot();

                // there may be a last saved background:
                if (lastSavedDir != null && lastSavedDir.Exists)
                {
                    // When lastSavedDir is null or absent, CurBgndPath stays null and
                    // backgroundExists stays false, so DetermineSource cannot pick Background.
                    CurBgndPath = lastSavedDir.FullName;
                    backgroundExists = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                Source = DetermineSource();
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so the constructor fails and no
                // half-filled instance is returned.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "ClientRestoreParameters.Init: encountered exception: {0}", ex);
                throw;
            }
        }

        // internal utilities:
        private RestoreSource DetermineSource()
        {
            //particularly if they are removable disks, they are vulnerable to missing by the time we start
            if (ZipDataIsMissingDuringBoot)
            {
                return RestoreSource.None;
            }
            // Background wins only if its directory was written after the zip file. For example, a
            // zip written at 10:00 and a directory written at 10:05 gives Background, while the
            // reverse falls through to ZipData.
            if (backgroundExists && IsBackgroundNewer())
            {
                return RestoreSource.Background;
            }
            return zipDataExists ? RestoreSource.ZipData : RestoreSource.None;
        }

        private bool IsZipDataOnUsb()
        {
            // Only the first character of the path root counts, lower-cased. A path on drive E
            // gives "e" and so counts as USB, while an empty path is treated as drive c and gives
            // false.
            string drive = string.IsNullOrWhiteSpace(CurZipDataPath)
                ? "c"
                : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();
            return drive != "c" && drive != "d";
        }

        private bool IsBackgroundNewer()
        {
            // When there is no zip file, its time is DateTime.MinValue, so any existing background
            // directory counts as newer.
            DateTime zipDataTime = zipDataExists ? File.GetLastWriteTime(CurZipDataPath) : DateTime.MinValue;
            return backgroundExists && lastSavedDir.LastWriteTime > zipDataTime;
        }

        private bool IsZipDataMissingDuringBoot()
        {
            // A true FreeMenu() result makes the whole check false, so zip data is only reported
            // as missing during boot when FreeMenu() is false.
            bool clientsNotPending = !Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.FreeMenu();
            return ZipDataOnUsb && !zipDataExists && clientsNotPending;
        }
    }
}
