/*
 * Decides whether the last showfile may be restored to a connecting client, and reports on the
 * status bar and trace why not when it is blocked. Two policies apply. A client running as the
 * local Audio Server on this machine gets one attempt, guarded by a 'Restoring' file in the
 * project background directory. Other clients are counted in a RestoreAttemptCounter and blocked
 * after MaxRestoreFailures attempts. Callers check ShouldRestore, call RestoreStarted before
 * loading and RestoreSucceeded after, because a counted attempt stays counted until success resets
 * it. Counter transitions are re-raised as ActiveRestoreChanged with this manager as sender.
 */
namespace Project
{
    using System;
    using System.IO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;

    using PRIRORA.StatusBarLib;

    internal class ClientRestoreManager
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ClientRestore", System.Diagnostics.SourceLevels.Information);
        private readonly ComponentTokenSymbolSite clientNotifier = new ComponentTokenSymbolSite();
        /// <summary>
        /// While this file exists every restore, local or remote, is refused, until
        /// ClearRestoringFile deletes it.
        /// </summary>
        private readonly string restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");

        private readonly RestoreAttemptCounter attemptCounter = new RestoreAttemptCounter();

        public ClientRestoreManager()
        {
            attemptCounter.ActiveRestoreChanged += OnActiveRestoreChanged;
        }

        public event EventHandler ActiveRestoreChanged;

        public bool ActiveRestoreInProgress
        {
            get { return attemptCounter.ActiveRestoreInProgress; }
        }

        public bool HasPreviousAttempts(ProxyClientDetails details)
        {
            return attemptCounter.GetAttemptCount(details.TagName) > 0;
        }

        /// <summary>
        /// Returns true only when there is data and the client may attempt; when both fail, only
        /// the blocked reason is reported, not the missing data.
        /// </summary>
        public bool ShouldRestore(ProxyClientDetails details, ClientRestoreParameters parameters)
        {
            bool remoteClientHasNotRestoredTooManyTimes = CanAttemptRestore(details);

            bool okToLoadData = parameters.HasDataToRestore && remoteClientHasNotRestoredTooManyTimes;

            if (!remoteClientHasNotRestoredTooManyTimes)
            {
                ReportRestoreBlocked(details);
                return okToLoadData;
            }

            if (!parameters.HasDataToRestore)
            {
                ReportNotRestoring(details, parameters);
            }

            return okToLoadData;
        }

        public void ReportNotRestoring(ProxyClientDetails details, ClientRestoreParameters parameters)
        {
            string message1 = "Cannot";
            string message2 = "the last load was interrupted.";
            if (!parameters.HasDataToRestore)
            {
                message2 = "there is no data to restore.";
            }

            // A missing USB source overrides both parts; the status bar then reads 'Will not
            // restore the previous showfile as it was located on a missing USB drive.'
            if (parameters.ZipDataIsMissingDuringBoot)
            {
                message1 = "Will not";
                message2 = "it was located on a missing USB drive.";
            }
            
            var message3 = "Not restoring data to client '" + details.TagName + "' as " + message2;

            trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, message3);
            StatusBar.SendMessage(new WarningMsgEventArgs(message1 + " restore the previous showfile as " + message2 , MsgEventArgs.StatusMessageDuration.Second));
        }

        private void ReportRestoreBlocked(ProxyClientDetails details)
        {
            //3 Attempts to restore remote audio server
            string message1;
            string message2;

            if (IsLocalServerClient(details))
            {
                message1 = "Not restoring data to client '" + details.TagName + "' as the last attempt failed.";
                message2 = "Cannot restore the last showfile as the previous attempt failed.";
            }
            else if (attemptCounter.GetAttemptCount(details.TagName) >= RestoreAttemptCounter.MaxRestoreFailures)
            {
                // Reached when this tag's count is 3 or more; below that, CanAttemptRestore can
                // only have refused because the 'Restoring' file exists, which is the reason given
                // in the next branch.
                message1 = string.Format("Not restoring data to client '{0}' as the last {1} attempts failed.", details.TagName, RestoreAttemptCounter.MaxRestoreFailures);
                message2 = string.Format("Cannot restore the last showfile to this client as {0} previous attempts failed.", RestoreAttemptCounter.MaxRestoreFailures);
            }
            else
            {
                message1 = "Not restoring data to client '" + details.TagName + "' as the local Audio Server failed to restore.";
                message2 = "Cannot restore the last showfile to a client app as the main Audio Server has failed to restore its showfile.";
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, message1);

            StatusBar.SendMessage(new WarningMsgEventArgs(message2, MsgEventArgs.StatusMessageDuration.Second));
        }

        public void RestoreStarted(ProxyClientDetails details)
        {
            if (IsLocalServerClient(details))
            {
                // The local server's attempt is marked by passing the 'Restoring' file path to
                // clientNotifier.RebuildPath, not through the counter.
                clientNotifier.RebuildPath(restoringFilePath);
            }
            else
            {
                //hasn't restored to this client yet, so make sure it
                //is in the list restore
                if (!attemptCounter.ContainsClient(details.TagName))
                {
                    // Added only when unknown, because AddClient on a known tag resets its count
                    // to zero and would erase earlier failed attempts.
                    attemptCounter.AddClient(details.TagName);
                }

                //Increase count -> more failed restores
                attemptCounter.IncrementAttempts(details.TagName);
            }
        }

        public string GetAttemptDescription(ProxyClientDetails details)
        {
            string restoreText;

            if (IsLocalServerClient(details))
            {
                restoreText = "single attempt";
            }
            else
            {
                // For example, after the first RestoreStarted for tag 'X' this gives 'attempt 1 of
                // 3 (X)'.
                restoreText = string.Format(
                    "attempt {0} of {1} ({2})",
                    attemptCounter.GetAttemptCount(details.TagName),
                    RestoreAttemptCounter.MaxRestoreFailures,
                    details.TagName);
            }

            return restoreText;
        }

        public void RestoreSucceeded(ProxyClientDetails details)
        {
            if (IsLocalServerClient(details))
            {
                // Success for the local server passes the 'Restoring' path to
                // clientNotifier.DisconnectBitmap; for other clients the count returns to zero,
                // which may clear ActiveRestoreInProgress.
                clientNotifier.DisconnectBitmap(restoringFilePath);
            }
            else
            {
                attemptCounter.ResetAttempts(details.TagName);
            }
        }

        public void ClearRestoringFile()
        {
            try
            {
                if (RestoringFileExists())
                {
                    File.Delete(restoringFilePath);
                }
            }
            catch (Exception e)
            {
                // Delete failures are logged and swallowed, so the file can remain and keep
                // blocking restores.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", e);
            }
        }

        private bool IsLocalServerClient(ProxyClientDetails details)
        {
            // Both must hold: a RemoteTransferClient on another machine, or any other type on this
            // one, is treated as a counted remote client.
            return details.MachineName.Equals(ProcessUtil.MachineName) && details.Type == ComponentType.RemoteTransferClient;
        }

        private bool CanAttemptRestore(ProxyClientDetails details)
        {
            bool restoringFileDoesNotExist = !RestoringFileExists();

            if (IsLocalServerClient(details))
            {
                return restoringFileDoesNotExist;
            }

            bool remoteClientHasNotRestoredTooMany
                = attemptCounter.GetAttemptCount(details.TagName) < RestoreAttemptCounter.MaxRestoreFailures;

            return restoringFileDoesNotExist && remoteClientHasNotRestoredTooMany;
        }

        private bool RestoringFileExists()
        {
            return File.Exists(restoringFilePath);
        }

        private void OnActiveRestoreChanged(object sender, EventArgs e)
        {
            ActiveRestoreChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
