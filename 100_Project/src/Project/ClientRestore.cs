using System;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Encapsulates the 'Restoring' marker file and the per-client restore attempts, and implements logic around them.
    /// </summary>
    internal class ClientRestore
    {
        /// <summary>
        /// Trace source that hooks to the main severity logger at information level.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("ClientRestore", System.Diagnostics.SourceLevels.Information);


        private readonly RestoringMarkerFile restoringMarker = new RestoringMarkerFile();


        /// <summary>
        /// The full path of the local client restore marker.
        /// </summary>
        private readonly string restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");


        /// <summary>
        /// The current restore attempt status.
        /// </summary>
        private readonly ClientRestoreState restoreState = new ClientRestoreState();


        public ClientRestore()
        {
            restoreState.RestoreStateChanged += OnRestoreStateChanged;
        }


        /// <summary>
        /// Whether a client restore is currently in progress.
        /// </summary>
        public bool RestoreInProgress => restoreState.ActiveRestoreInProgress;


        /// <summary>
        /// Is a restore to this client currently in progress.
        /// </summary>
        public bool IsRestoreInProgress(ProxyClientDetails details)
        {
            // The local Audio Server never gets an attempt count, because it is tracked by the
            // marker file instead. So this is always false for it.
            return restoreState.GetAttempts(details.TagName) > 0;
        }


        /// <summary>
        /// Tell us whether we should try to send data to the client environment this instance was last loaded to.
        /// Reports the reason when no restore is made.
        /// </summary>
        public bool ShouldRestore(ProxyClientDetails details, ClientRestoreParameters parameters)
        {
            // This is false while the 'Restoring' marker exists, or for a client other than the
            // local server once it reaches the attempt cap.
            var restoreNewDataIfFailed = CanRestore(details);
            var eventSchedulerClientOrAppRendererAndCanRestore = parameters.HasRestoreSource && restoreNewDataIfFailed;

            // When a restore is blocked the result is always false. Only the not-attempting
            // warning is shown; the no-source warning is skipped.
            if (!restoreNewDataIfFailed)
            {
                ReportNotAttempting(details);
                return eventSchedulerClientOrAppRendererAndCanRestore;
            }

            // A restore is allowed but there is nothing to restore. The operator is warned and the
            // result is still false.
            if (!parameters.HasRestoreSource)
            {
                ReportNotRestoring(details, parameters);
            }

            return eventSchedulerClientOrAppRendererAndCanRestore;
        }


        /// <summary>
        /// Message about not loading this showfile from parameters.
        /// </summary>
        public void ReportNotRestoring(ProxyClientDetails details, ClientRestoreParameters parameters)
        {
            var cannot = "Cannot";
            var reason = "the last load was interrupted.";

            if (!parameters.HasRestoreSource)
            {
                reason = "there is no data to restore.";
            }

            // This is checked last, so the missing USB drive replaces both the wording and any
            // earlier reason.
            if (parameters.ZipDataIsMissingDuringBoot)
            {
                cannot = "Will not";
                reason = "it was located on a missing USB drive.";
            }

            var msg = "Not restoring data to client '" + details.TagName + "' as " + reason;
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, msg);
            StatusBar.SendMessage(new WarningMsgEventArgs(cannot + " restore the previous showfile as " + reason));
        }


        /// <summary>
        /// Message about not attempting a recovery restore of this showfile.
        /// </summary>
        private void ReportNotAttempting(ProxyClientDetails details)
        {
            string msg, msg2;
            // The local server is checked first. For other clients the cap is tested next. If
            // neither applies, the only remaining cause is the marker left by the local server.
            if (IsLocalAudioServer(details))
            {
                msg = "Not restoring data to client '" + details.TagName + "' as the last attempt failed.";
                msg2 = "Cannot restore the last showfile as the previous attempt failed.";
            }
            else if (restoreState.GetAttempts(details.TagName) >= ClientRestoreState.NumberOfRestoreAttemptsPerClient)
            {
                msg = string.Format("Not restoring data to client '{0}' as the last {1} attempts failed.",
                                    details.TagName,
                                    ClientRestoreState.NumberOfRestoreAttemptsPerClient);
                msg2 = string.Format("Cannot restore the last showfile to this client as {0} previous attempts failed.",
                                     ClientRestoreState.NumberOfRestoreAttemptsPerClient);
            }
            else
            {
                msg = "Not restoring data to client '" + details.TagName + "' as the local Audio Server failed to restore.";
                msg2 = "Cannot restore the last showfile to a client app as the main Audio Server has failed to restore its showfile.";
            }

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, msg);
            StatusBar.SendMessage(new WarningMsgEventArgs(msg2));
        }


        /// <summary>
        /// Mark this client as about to have its data restored.
        /// </summary>
        public void MarkRestoreStarted(ProxyClientDetails details)
        {
            // The local Audio Server records its attempt as a file, so it persists on disk. Other
            // clients are counted only in memory.
            if (IsLocalAudioServer(details))
            {
                restoringMarker.Create(restoringFilePath);
                return;
            }

            // This guard matters because AddClient on a known tag would reset its count. Counts
            // build up across starts until a success, e.g. the third start gives 3, which reaches
            // the cap.
            if (!restoreState.ContainsClient(details.TagName))
            {
                restoreState.AddClient(details.TagName);
            }

            restoreState.IncrementAttempts(details.TagName);
        }


        /// <summary>
        /// Some loggy information on the last restore to this client.
        /// </summary>
        public string DescribeAttempt(ProxyClientDetails details)
        {
            if (IsLocalAudioServer(details))
            {
                return "single attempt";
            }

            // Produces text such as "attempt 2 of 3 (tag)".
            return string.Format("attempt {0} of {1} ({2})",
                                 restoreState.GetAttempts(details.TagName),
                                 ClientRestoreState.NumberOfRestoreAttemptsPerClient,
                                 details.TagName);
        }


        /// <summary>
        /// Mark this as a successful restore.
        /// </summary>
        public void MarkRestoreSucceeded(ProxyClientDetails details)
        {
            if (IsLocalAudioServer(details))
            {
                restoringMarker.Delete(restoringFilePath);
                return;
            }

            // Setting the count back to zero allows this client to restore again. Its entry stays
            // in the dictionary.
            restoreState.ResetAttempts(details.TagName);
        }


        /// <summary>
        /// Clear the auto-restore client.
        /// </summary>
        public void ClearRestoringMarker()
        {
            // A failed delete is logged, not thrown. While the marker remains, restores to every
            // client stay blocked.
            if (RestoringMarkerExists())
            {
                try
                {
                    File.Delete(restoringFilePath);
                }
                catch (Exception ex)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                     "Exception when clearing the 'Restoring' file! {0}",
                                     ex);
                }
            }
        }


        private bool IsLocalAudioServer(ProxyClientDetails details)
        {
            // Both machine name and type must match, so an Audio Server on another machine is
            // treated like any other client.
            return details.MachineName.Equals(ProcessUtil.MachineName) && details.Type == ComponentType.AudioServer;
        }


        /// <summary>
        /// The local Audio Server may be restored if its last restore did not leave the 'Restoring' marker behind; any
        /// other client additionally needs fewer than NumberOfRestoreAttemptsPerClient failed attempts.
        /// </summary>
        private bool CanRestore(ProxyClientDetails details)
        {
            // The marker left by the local server blocks every client, not just the local server
            // itself.
            var otherClientAndServerRestoredData = !RestoringMarkerExists();
            if (IsLocalAudioServer(details))
            {
                return otherClientAndServerRestoredData;
            }

            return otherClientAndServerRestoredData && restoreState.GetAttempts(details.TagName) < ClientRestoreState.NumberOfRestoreAttemptsPerClient;
        }


        /// <summary>
        /// Tell us whether the 'Restoring' marker file exists.
        /// </summary>
        private bool RestoringMarkerExists()
        {
            return File.Exists(restoringFilePath);
        }


        private void OnRestoreStateChanged(object sender, EventArgs e)
        {
            // The event is re-raised with this object as sender rather than the inner state
            // object.
            RestoreStateChanged?.Invoke(this, EventArgs.Empty);
        }


        public event EventHandler RestoreStateChanged;
    }
}
