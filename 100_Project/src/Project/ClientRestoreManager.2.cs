using System;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System.IO;
using NetworkConnectionManager;
using NetworkConnectionManager.Callbacks;
using NetworkConnectionManager.Messages;
using PRIRORA.NetworkConnectedClientManagerLib;

namespace Project
{
    // a class to restore clients:
    class ClientRestoreManager
    {
        private readonly StoreTypeActivityService restoringFileAttempts = new StoreTypeActivityService();
        private readonly string restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");
        private readonly RestoreAttemptCounter attemptCounter = new RestoreAttemptCounter();
        private static readonly PRIRORA.Severity.SeverityTraceSource trace =new PRIRORA.Severity.SeverityTraceSource("ClientRestore", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Looks at the ClientRestoreParameters to see if a client ought to be restored
        /// </summary>
        public bool ShouldRestore(ProxyClientDetails clientDetails, ClientRestoreParameters restoreParameters)
        {
            // this strategy will be used no matter what the result of the next section:
            bool mayRetry = MayRetry(clientDetails);
            // Restoring needs both saved data and a remaining retry; a null restoreParameters
            // throws here.
            bool restore = restoreParameters.HasDataToRestore && mayRetry;

            // if we've already worked out not to restore, send the warning and exit:
            if (!mayRetry)
            {
                ReportAttemptsExhausted(clientDetails);
                return restore;
            }
            // in this circumstance, there was no data to restore:
            if (!restoreParameters.HasDataToRestore)
            {
                ReportNotRestoring(clientDetails, restoreParameters);
            }
            return restore;
        }

        public void ReportNotRestoring(ProxyClientDetails clientDetails, ClientRestoreParameters restoreParameters)
        {
            // The later checks overwrite the reason, so a missing USB drive wins over "no data",
            // which wins over the default.
            var verb = "Cannot";
            var reason = "the last load was interrupted.";
            if (!restoreParameters.HasDataToRestore)
            {
                reason = "there is no data to restore.";
            }
            if (restoreParameters.ZipDataIsMissingDuringBoot)
            {
                verb = "Will not";
                reason = "it was located on a missing USB drive.";
            }

            var message = string.Format("Not restoring data to client '{0}' as {1}", clientDetails.TagName, reason);
            trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, message);

            // this one is slightly tricky:: we want each operator to know the restore attempt is fruitless, but we only want a single
            // point 'restore failure' message in the status bar for the operator that bothered to save the showfile in the first place.
            // That operator maybe didn't get the 'unexpected shutdown' message, but we think its fair that they get the 'sorry, cloud not restore'
            // message even though they didn't get the 'unexpected shutdown' message:
            PRIRORA.StatusBarLib.StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs(verb + " restore the previous showfile as " + reason, MsgAssignerArgs.StatusMessageDuration.Visible, System.Guid.Empty));
        }

        private void ReportAttemptsExhausted(ProxyClientDetails clientDetails)
        {
            string logMessage; string statusMessage;
            // this only relevant for non-audio-server things:
            if (IsLocalAudioServer(clientDetails))
            {
                logMessage = string.Format("Not restoring data to client '{0}' as the last attempt failed", clientDetails.TagName);
                statusMessage = "Cannot restore the last showfile as the previous attempt failed";
            }
            else
            {
                logMessage = string.Format("Not restoring data to client '{0}' as the last {1} attempts failed or Audio Server failed to restore.", clientDetails.TagName, RestoreAttemptCounter.MaxAttempts);
                statusMessage = "Cannot restore the last showfile to this client as all previous attempts failed.";
            }
            trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, logMessage);
            PRIRORA.StatusBarLib.StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs(statusMessage, MsgAssignerArgs.StatusMessageDuration.Visible, System.Guid.Empty));
        }

        /// <summary>
        /// records a restore attempt for this client
        /// </summary>
        public void RecordAttempt(ProxyClientDetails clientDetails)
        {
            // this only relevant for non-audio-server things:
            if (IsLocalAudioServer(clientDetails))
            {
                restoringFileAttempts.LoadActivity(restoringFilePath);
                return;
            }
            attemptCounter.IncrementAttempts(clientDetails.TagName);
        }

        /// <summary>
        /// Report as to the restore attempt
        /// </summary>
        public string GetAttemptReport(ProxyClientDetails clientDetails)
        {
            if (IsLocalAudioServer(clientDetails))
            {
                return "single attempt";
            }
            // The tag name is passed as a third argument but the format uses only two, so it never
            // appears.
            return string.Format("attempt {0} of {1}", attemptCounter.GetAttempts(clientDetails.TagName), RestoreAttemptCounter.MaxAttempts, clientDetails.TagName);
        }

        /// <summary>
        /// after a successful restore attempt for this client
        /// </summary>
        public void RecordSuccess(ProxyClientDetails clientDetails)
        {
            // this only relevant for non-audio-server things:
            if (IsLocalAudioServer(clientDetails))
            {
                restoringFileAttempts.IncreaseAction(restoringFilePath);
                return;
            }
            attemptCounter.ResetAttempts(clientDetails.TagName);
        }

        /// <summary>
        /// Deleting the file allows MayRetry to return true again; a failed delete is only logged,
        /// so retries stay blocked.
        /// </summary>
        public void ClearRestoringFile()
        {
            if (RestoringFileExists())
            {
                try
                {
                    File.Delete(restoringFilePath);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", ex);
                }
            }
        }

        private bool IsLocalAudioServer(ProxyClientDetails clientDetails)
        {
            // Both the address and the audio type must match; another client type at the same
            // address uses the counter.
            return clientDetails.IpAddress.Equals(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.InsertTeltanex) &&
                   clientDetails.Type == ComponentType.Audio;
        }

        private bool MayRetry(ProxyClientDetails clientDetails)
        {
            // i.e. if this server was in the restore-while-booting mode, retry the restore again if we haven't yet exceeded the max retry attempts.
            bool notRestoring = !RestoringFileExists();

            if (IsLocalAudioServer(clientDetails))
            {
                return notRestoring;
            }

            // With MaxAttempts 3, attempts 0, 1 and 2 allow a retry and 3 blocks it until
            // RecordSuccess resets it.
            return notRestoring && attemptCounter.GetAttempts(clientDetails.TagName) < RestoreAttemptCounter.MaxAttempts;
        }

        private bool RestoringFileExists()
        {
            return File.Exists(restoringFilePath);
        }
    }
}
