/*
 * Captures once, at construction, where a client's previous showfile could be restored from: the
 * zip data at the server's project path, or the last-saved background directory. Init fills every
 * property, and all setters are private, so the values stay fixed for the object's lifetime.
 * Source prefers the background directory when it was written after the zip file, and otherwise
 * falls back to the zip. It is None when the zip is off drives C and D, does not exist, and the
 * server has no tag.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ClientRestoreParameters
    {
        public enum RestoreSource
        {
            None, Background, ZipData
        }

        private readonly SeverityTraceSource trace;
        private readonly DirectoryInfo lastSavedDir;
        private bool zipDataExists;
        private bool backgroundExists;
        private string curZipDataPath;
        private string curBgndPath;
        private bool zipDataIsMissingDuringBoot;
        private bool zipDataOnUsb;
        private RestoreSource source;

        public ClientRestoreParameters(SeverityTraceSource trace)
        {
            this.trace = trace;
            lastSavedDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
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

        /// <summary>
        /// Order matters: CurZipDataPath and zipDataExists must be set before the USB and missing
        /// checks read them, and DetermineSource reads all of them. Any exception is traced and
        /// rethrown, so the constructor fails.
        /// </summary>
        private void Init()
        {
            try
            {
                CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;
                zipDataExists = File.Exists(CurZipDataPath);

                ZipDataOnUsb = IsZipDataOnUsb();
                ZipDataIsMissingDuringBoot = IsZipDataMissing();

                // With no usable directory, CurBgndPath stays null and backgroundExists stays
                // false, which rules out the Background source.
                if (lastSavedDir != null && lastSavedDir.Exists)
                {
                    CurBgndPath = lastSavedDir.FullName;
                    backgroundExists = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                Source = DetermineSource();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ClientRestoreParameters.Init: encountered exception: {0}", ex);
                throw;
            }
        }

        private RestoreSource DetermineSource()
        {
            // A missing USB zip wins over an existing background, so nothing is restored in that
            // case even when a background directory exists.
            if (ZipDataIsMissingDuringBoot)
            {
                return RestoreSource.None;
            }

            if (backgroundExists && IsBackgroundNewer())
            {
                return RestoreSource.Background;
            }

            if (zipDataExists)
            {
                return RestoreSource.ZipData;
            }

            return RestoreSource.None;
        }

        private bool IsZipDataOnUsb()
        {
            // Only the drive letter counts: "E:\shows\a.zip" gives "e", so the result is true. An
            // empty path is treated as "c", so the result is false.
            var driveLetter = string.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();
            return driveLetter != "c" && driveLetter != "d";
        }

        private bool IsBackgroundNewer()
        {
            // An absent zip compares as DateTime.MinValue, so any existing background directory
            // counts as newer.
            var zipLastWriteTime = zipDataExists ? File.GetLastWriteTime(CurZipDataPath) : DateTime.MinValue;
            return backgroundExists && lastSavedDir.LastWriteTime > zipLastWriteTime;
        }

        private bool IsZipDataMissing()
        {
            var noServerTag = !Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.NavigateCondition();
            return ZipDataOnUsb && !zipDataExists && noServerTag;
        }
    }
}
