using System;
using System.IO;

using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Snapshot of the showfile and background state taken once at construction. Its values do not
    /// follow later changes on disk.
    /// </summary>
    internal class ActionInvokerDatabaseEditor
    {
        /// <summary>
        /// Shared restore log.
        /// </summary>
        private readonly SeverityTraceSource restoreLog;

        /// <summary>
        /// Last saved background file info.
        /// </summary>
        private readonly DirectoryInfo lastSavedBgndDir;

        /// <summary>
        /// Whether the showfile exists.
        /// </summary>
        private bool zipDataExists;

        /// <summary>
        /// Whether a background path is available.
        /// </summary>
        private bool bgndPathValid;

        /// <summary>
        /// Time the showfile was last saved.
        /// </summary>
        private DateTime zipDataSavedTime;

        /// <summary>
        /// Backing field for <see cref="CurZipDataPath"/>.
        /// </summary>
        private string curZipDataPath;

        /// <summary>
        /// Backing field for <see cref="CurBgndPath"/>.
        /// </summary>
        private string curBgndPath;

        /// <summary>
        /// Backing field for <see cref="ZipDataIsMissingDuringBoot"/>.
        /// </summary>
        private bool zipDataIsMissingDuringBoot;

        /// <summary>
        /// Backing field for <see cref="ZipDataOnUsb"/>.
        /// </summary>
        private bool zipDataOnUsb;

        /// <summary>
        /// Backing field for <see cref="Source"/>.
        /// </summary>
        private DockingPaneTableDatabaseEditor source;

        /// <summary>
        /// Reason for restore being or not being allowed for BG background file.
        /// </summary>
        public enum DockingPaneTableDatabaseEditor
        {
            /// <summary>
            /// Restore refused: the showfile is on a missing USB drive, or it does not exist.
            /// </summary>
            outputID,
            /// <summary>
            /// The background was written after the showfile's last save.
            /// </summary>
            firstLog,
            /// <summary>
            /// The showfile exists and the background is not newer.
            /// </summary>
            timerHandle
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionInvokerDatabaseEditor" /> class.
        /// </summary>
        /// <param name="restoreLog">Shared restore log.</param>
        public ActionInvokerDatabaseEditor(SeverityTraceSource restoreLog)
        {
            this.restoreLog = restoreLog;

            // May be null. Init checks for null before reading it.
            this.lastSavedBgndDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();

            this.Init();
        }

        /// <summary>
        /// Gets the current path name to synchronisation object (showfile).
        /// </summary>
        public string CurZipDataPath
        {
            get { return this.curZipDataPath; }
            private set { this.curZipDataPath = value; }
        }

        /// <summary>
        /// Gets the path to the currently loaded background.
        /// </summary>
        public string CurBgndPath
        {
            get { return this.curBgndPath; }
            private set { this.curBgndPath = value; }
        }

        /// <summary>
        /// Gets a value indicating whether user asked to restore on missing USB drive - so we know if it's a valid
        /// case.
        /// </summary>
        public bool ZipDataIsMissingDuringBoot
        {
            get { return this.zipDataIsMissingDuringBoot; }
            private set { this.zipDataIsMissingDuringBoot = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the loaded session is on USB disk.
        /// </summary>
        public bool ZipDataOnUsb
        {
            get { return this.zipDataOnUsb; }
            private set { this.zipDataOnUsb = value; }
        }

        /// <summary>
        /// Gets the reason restore being or not being allowed for BG background file.
        /// </summary>
        public DockingPaneTableDatabaseEditor Source
        {
            get { return this.source; }
            private set { this.source = value; }
        }

        /// <summary>
        /// Gets a value indicating whether we should proceed with session and BG background restoration (as this is a user request).
        /// </summary>
        public bool ExtractBuilder => this.Source != DockingPaneTableDatabaseEditor.outputID;

        /// <summary>
        /// Initialise restore parameters for use later.
        /// </summary>
        private void Init()
        {
            try
            {
                this.CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;

                // Without a valid project path the saved time is MinValue, so any existing
                // background directory counts as newer than the showfile.
                this.zipDataSavedTime = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid
                                         ? Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.Metadata.LastSavedTime
                                         : DateTime.MinValue;
                this.zipDataExists = File.Exists(this.CurZipDataPath);
                // Order matters: ZipDataOnUsb and zipDataExists must be set before
                // IsZipDataMissingDuringBoot reads them.
                this.ZipDataOnUsb = this.IsZipDataOnUsb();
                this.ZipDataIsMissingDuringBoot = this.IsZipDataMissingDuringBoot();

                // When the directory is missing, bgndPathValid stays false and IsBgndAdjusted
                // cannot return true.
                if (this.lastSavedBgndDir != null && this.lastSavedBgndDir.Exists)
                {
                    this.CurBgndPath = this.lastSavedBgndDir.FullName;
                    this.bgndPathValid = string.IsNullOrWhiteSpace(this.CurBgndPath) == false;
                }
                
                // Must run last, because it reads every field set above.
                this.Source = this.DetermineSource();
            }
            catch (Exception ex)
            {
                this.restoreLog.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ClientRestoreParameters.Init: encountered exception: {0}", ex);
                // Rethrown after logging, so a failed snapshot leaves no half-built instance for
                // the caller to use.
                throw;
            }
        }

        /// <summary>
        /// What's the status of the restore.
        /// </summary>
        /// <returns>The reason restore being or not being allowed as a DockingPaneTableDatabaseEditor.</returns>
        private DockingPaneTableDatabaseEditor DetermineSource()
        {
            // A missing USB drive takes precedence over a newer background, so the outcome stays
            // "no restore".
            if (this.ZipDataIsMissingDuringBoot)
            {
                return DockingPaneTableDatabaseEditor.outputID;
            }

            // A newer background allows restoring even when the showfile is missing, because it is
            // tested before the existence check.
            if (this.IsBgndAdjusted())
            {
                return DockingPaneTableDatabaseEditor.firstLog;
            }

            if (this.zipDataExists == false)
            {
                return DockingPaneTableDatabaseEditor.outputID;
            }

            return DockingPaneTableDatabaseEditor.timerHandle;
        }

        /// <summary>
        /// Check if the path is on USB rather than local to this running instance.
        /// </summary>
        /// <returns>True if on USB.</returns>
        private bool IsZipDataOnUsb()
        {
            // An empty path counts as drive "c", which makes it local. The test looks only at the
            // first character of the root, in lower case.
            string onVolume = string.IsNullOrWhiteSpace(this.CurZipDataPath) ? "c" : Path.GetPathRoot(this.CurZipDataPath)[0].ToString().ToLower();
            // Any drive other than C or D is treated as USB, for example "E:\show.zip" gives "e",
            // which is USB.
            return onVolume != "c" && onVolume != "d";
        }

        /// <summary>
        /// If background has been adjusted we do not want to restore it.
        /// </summary>
        /// <returns>True if BG has been adjusted.</returns>
        private bool IsBgndAdjusted()
        {
            // Only reached with a non-null directory, because bgndPathValid is true only when the
            // directory existed.
            return this.bgndPathValid && this.lastSavedBgndDir.LastWriteTime > this.zipDataSavedTime;
        }

        /// <summary>
        /// Checks we should restore even if Atem / video hub is missing.
        /// </summary>
        /// <returns>True if the user wants to restore even if Atem / video hub is missing.</returns>
        private bool IsZipDataMissingDuringBoot()
        {
            // Reads true when PublishEditor reports false.
            bool missingOrSkippedProducers = !Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.PublishEditor();
            // All three must hold: the path is on USB, the file is absent, and producers are
            // missing or skipped.
            return this.ZipDataOnUsb && !this.zipDataExists && missingOrSkippedProducers;
        }
    }
}
