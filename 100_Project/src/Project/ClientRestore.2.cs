using System;
using System.IO;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;

namespace Project
{
    /// <summary>
    /// Decides whether a client may restore its previous show data and tracks restores in progress.
    /// Local control clients are guarded by a marker file on disk; other clients by a per-name
    /// attempt count held in memory.
    /// </summary>
    internal class ClientRestore
    {
        static readonly SeverityTraceSource Trace = new SeverityTraceSource("ClientRestore", SourceLevels.Information);

        private readonly StreamManagerGroupAttribute restoringMarker = new StreamManagerGroupAttribute();

        // string path of the 'marker' file which tells us the last restore operation is still ongoing
        private readonly string restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");
        private readonly ClientRestoreAttempts attempts = new ClientRestoreAttempts();

        // Determine whether the restore menu item should be enabled for the specified client
        public bool IsRestoreEnabled(ProxyClientDetails client, ClientRestoreParameters view)
        {
            // Fail if indicated restoration not available or restore routines fail
            // Get whether restore is possible - never while a restore is ongoing; never after the maximum number of attempts
            var possible = IsRestorePossible(client);

            // Menu item should be enabled if we have dirty data to restore and we can restore.
            var enable = view.RestoreNeeded && possible;

            // When a restore is not possible the attempts message is shown and the no-data message
            // is skipped, so the user sees only one warning.
            if (!possible)
            {
                ReportAttemptsFailed(client);
                return enable;
            }

            // Reached only when a restore is possible, so the warning here says there is nothing
            // to restore.
            if (!view.RestoreNeeded)
            {
                ReportNoRestore(client, view);
            }

            return enable;
        }
        /// <summary>
        /// Picks the user message: missing USB data overrides the no-data reason, and "Will not"
        /// replaces "Cannot" in that case.
        /// </summary>
        public void ReportNoRestore(ProxyClientDetails client, ClientRestoreParameters view)
        {
            string cannotNot = "Cannot";
            string reason = "the last load was interrupted.";
            if (!view.RestoreNeeded)
            {
                reason = "there is no data to restore.";
            }
            if (view.ZipDataIsMissingDuringBoot)
            {
                cannotNot = "Will not";
                reason = "it was located on a missing USB drive.";
            }
            string message = $"Not restoring data to client '{client.TagName}' as {reason}";
            Trace.TraceEvent(TraceEventType.Warning, 0, message);
            StatusBar.SendMessage(new WarningMsgEventArgs(cannotNot + " restore the previous showfile as " + reason, MsgAssignerArgs.StatusMessageDuration.Long));
        }

        private void ReportAttemptsFailed(ProxyClientDetails client)
        {
            string message;
            string userMessage;

            // Local clients only get a single attempt
            if (IsLocalClient(client))
            {
                message = $"Not restoring data to client '{client.TagName}' as the last attempt failed";
                userMessage = "Cannot restore the last showfile as the previous attempt failed";
            }
            else
            {
                message = $"Not restoring data to client '{client.TagName}' as the last {ClientRestoreAttempts.MaxAttempts} attempts failed or Audio Server failed to restore.";
                userMessage = "Cannot restore the last showfile to this client as all previous attempts failed.";
            }

            Trace.TraceEvent(TraceEventType.Warning, 0, message);
            StatusBar.SendMessage(new WarningMsgEventArgs(userMessage, MsgAssignerArgs.StatusMessageDuration.Long));
        }

        /// <summary>
        ///     Server informs restore component that a restore of audio has been instigated 
        ///     During this period, any restart of remote clients is a problem as it cancels the restore operation.
        ///     This method puts a marker file on disk indicating we are active, and adds the client to list of those
        ///     who have been asked to attempts to restore
        /// </summary>
        public void RestoreStarted(ProxyClientDetails client)
        {
            if (IsLocalClient(client))
            {
                // For a local client the marker file marks a restore as ongoing; while it exists,
                // IsRestorePossible returns false for every client.
                restoringMarker.PublishGroup(restoringFilePath);
            }
            else
            {
                // Remote clients are counted by tag name, so clients sharing a name share one
                // count.
                attempts.AddAttempt(client.TagName);
            }
        }

        public string GetAttemptDescription(ProxyClientDetails client)
        {
            // Example: a remote client after its second RestoreStarted gives "attempt 2 of 3".
            return IsLocalClient(client) ? "single attempt" : $"attempt {attempts.GetAttempts(client.TagName)} of {ClientRestoreAttempts.MaxAttempts}";
        }

        /// <summary>
        ///     Server informs restore component that a restore has completed.
        ///     The 'marker' file is removed and future restarts of audio server will return a 'no restore needed' response
        /// </summary>
        public void RestoreCompleted(ProxyClientDetails client)
        {
            if (IsLocalClient(client))
            {
                restoringMarker.AddSelection(restoringFilePath);
            }
            else
            {
                // A completed restore sets the count back to zero, giving the client all three
                // attempts again.
                attempts.ResetAttempts(client.TagName);
            }
        }

        /// <summary>
        /// Deleting the marker re-enables restores; a delete failure is logged and not rethrown, so
        /// the marker may remain.
        /// </summary>
        public void ClearRestoringFile()
        {
            if (IsRestoring())
            {
                try
                {
                    File.Delete(restoringFilePath);
                }
                catch (Exception e)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", e);
                }
            }
        }

        // Predicate used to tell between local and non-local clients.
        private bool IsLocalClient(ProxyClientDetails client)
        {
            // Local means the control type and an address matching the value from the server's
            // client register; the same type at any other address counts as remote.
            return client.IpAddress.Equals(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.ResolvePartition) && client.Type == ComponentType.RemControl;
        }

        private bool IsRestorePossible(ProxyClientDetails client)
        {
            // The name is inverted: this is true when no marker file exists, that is, no restore
            // is ongoing.
            var dirty = !IsRestoring();

            // never restore while a restore is ongoing, nor for remote clients after the maximum number of attempts
            if (IsLocalClient(client))
            {
                // Local clients have no attempt limit here; the marker alone blocks them.
                return dirty;
            }

            // With MaxAttempts of 3, a remote client is refused once three attempts have started
            // without a completion in between.
            return dirty && attempts.GetAttempts(client.TagName) < ClientRestoreAttempts.MaxAttempts;
        }

        private bool IsRestoring()
        {
            return File.Exists(restoringFilePath);
        }
    }

    /// <summary>
    ///     Holds parameters for restoring.
    ///     Centralises decisions on restoring paths.
    ///     Passed as context to many methods in the restore classes
    ///     Updates from file system as required
    /// </summary>
    internal class ClientRestoreParameters
    {
        /// <summary>
        /// Values are read once, in the constructor; a new instance is needed to see later file
        /// system changes.
        /// </summary>
        private readonly SeverityTraceSource trace;

        // Absolute path to directory holding last saved showfile
        // Null if no last saved directory (empty path)
        private readonly DirectoryInfo lastSavedDir;

        private bool zipDataExists;

        private bool bgndExists;

        private string curZipDataPath;

        private string curBgndPath;

        private bool zipDataIsMissingDuringBoot;

        // True if the showfile is on a (presumed) USB drive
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
            get => curZipDataPath;
            private set => curZipDataPath = value;
        }

        public string CurBgndPath
        {
            get => curBgndPath;
            private set => curBgndPath = value;
        }

        public bool ZipDataIsMissingDuringBoot
        {
            get => zipDataIsMissingDuringBoot;
            private set => zipDataIsMissingDuringBoot = value;
        }

        public bool ZipDataOnUsb
        {
            get => zipDataOnUsb;
            private set => zipDataOnUsb = value;
        }

        public RestoreSource Source
        {
            get => source;
            private set => source = value;
        }

        /// <summary>
        /// True exactly when DetermineSource picked backgrounds or the showfile.
        /// </summary>
        public bool RestoreNeeded => Source != RestoreSource.None;

        private void Init()
        {
            try
            {
                CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;
                // Order matters: the existence flag must be set before the USB and missing checks,
                // which both read it.
                zipDataExists = File.Exists(CurZipDataPath);
                ZipDataOnUsb = IsZipDataOnUsb();
                ZipDataIsMissingDuringBoot = IsZipDataMissing();

                if (lastSavedDir != null && lastSavedDir.Exists)
                {
                    CurBgndPath = lastSavedDir.FullName;
                    // Background flag stays false unless the last saved directory exists, so
                    // AreBackgroundsNewer is never reached with a null directory.
                    bgndExists = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                Source = DetermineSource();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ClientRestoreParameters.Init: encountered exception: {0}", e);
                // Logged and rethrown, so construction fails rather than yielding partly set
                // parameters.
                throw;
            }
        }

        /// <summary>
        ///     Works through logic to work out restore operation.
        ///     No restore if the showfile is on a missing (mapped or local) USB drive;
        ///     otherwise restore from backgrounds on disk if they are newer than the showfile,
        ///     or else from the showfile if it exists.
        /// </summary>
        private RestoreSource DetermineSource()
        {
            // Indicate n/a if the showfile is on a missing device letter or UNC path, 
            // where it was previously on that absent device
            // Don't do this check earlier, as ZipDataIsMissingDuringBoot initialised this way
            if (ZipDataIsMissingDuringBoot)
            {
                // Missing USB data wins over everything else, even if newer backgrounds exist.
                return RestoreSource.None;
            }

            // Backgrounds win only when strictly newer than the showfile; with equal timestamps
            // the showfile is used.
            if (bgndExists && AreBackgroundsNewer())
            {
                return RestoreSource.Backgrounds;
            }
            if (zipDataExists)
            {
                return RestoreSource.Showfile;
            }

            return RestoreSource.None;
        }

        // True if showfile located on a USB (assumed) device
        private bool IsZipDataOnUsb()
        {
            // Get a character representing the drive letter (or 'c' if there is no path)
            // If not C or D, then it is potentially some transient device like USB 
            // it could also be on a mapped network drive - we shouldn't care about those
            string path2 = string.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();
            // Example: "E:\show.zip" gives "e", so it counts as transient; a UNC path gives "\",
            // which also counts as transient.
            bool isOnTransientDrive = path2 != "c" && path2 != "d";

            return isOnTransientDrive;
        }

        // Are the backgrounds on disk newer than the current showfile? 
        private bool AreBackgroundsNewer()
        {
            // Without a showfile, MinValue makes any existing backgrounds count as newer.
            var showfileDate = zipDataExists ? File.GetLastWriteTime(CurZipDataPath) : DateTime.MinValue;

            return bgndExists && lastSavedDir.LastWriteTime > showfileDate;
        }

        // Get that the showfile is located on an ejectable drive
        // which is not currently inserted
        private bool IsZipDataMissing()
        {
            var done = !Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.UpdateBitmap();

            // Data counts as missing only if the path is off C and D, the file is absent, and
            // UpdateBitmap returned false.
            var dataMissing = ZipDataOnUsb && !zipDataExists && done;

            return dataMissing;
        }

        public enum RestoreSource
        {
            // No restoration neeeded
            None = 0,
            // Restore from backgrounds on disk
            Backgrounds = 1,
            // Restore from showfile in last save
            Showfile = 2
        }
    }
}
