using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.UtilsLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
using NetworkComponentType = PRIRORA.NetworkTypes.ComponentType;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;
using Singleton = PRIRORA.UtilsLib.Singleton<PRIRORA.ProjectLib.Project>;
using WarningMsgEventArgs = PRIRORA.NetworkTypes.WarningMsgEventArgs;

namespace PRIRORA.ProjectLib
{
    internal class GroupStreamDriveConverter
    {
        #region Private Data Members

        // Number of restore attempts allowed for a client
        private const int MaximumRestoreAttempts = 3;

        // Trace object
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ClientRestore", SourceLevels.Information);

        // Handles the record of restores for the local audio server
        private readonly FlagFile localRestoreRecord = new FlagFile();

        // String representing the "Restoring" file which is created when restoring
        private readonly string restoringFilePath = Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ProjectBackgroundDir, "Restoring");

        /// <summary>
        /// Per-client attempt records keyed by tag name; the local audio server instead uses the
        /// "Restoring" file.
        /// </summary>
        private readonly RestoreAttemptCounter clientRestoreRecords = new RestoreAttemptCounter();

        #endregion



        #region External Event

        public event EventHandler activeNames;

        #endregion

        #region Constructor and inline properties

        public GroupStreamDriveConverter()
        {
            // Hook up events
            clientRestoreRecords.ActiveRestoreChanged += OnReturnToPreviousState;
        }

        #endregion


        /// <summary>
        /// Whether a restore is currently in progress.
        /// </summary>
        public bool DisposeGroup => clientRestoreRecords.ActiveRestoreInProgress;

        /// <summary>
        /// True when this client has at least one attempt recorded.
        /// </summary>
        public bool QuoteActivity(ProxyClientDetails details) => clientRestoreRecords.GetAttemptCount(details.TagName) > 0;

        /// <summary>
        /// Returns whether the relevant client should restore its data.
        /// </summary>
        /// <param name="details"> Object containing the details of the client.</param>
        /// <param name="nameToken"> This client's restore command parameters.</param>
        /// <returns>
        /// There is data to restore and the client may restore it.
        /// </returns>
        public bool ShouldRestore(ProxyClientDetails details, ClientRestoreParameters nameToken)
        {
            // Skipping is checked first, so an interrupted or exhausted client logs why it was
            // skipped, not the missing-data warning.
            bool canRestore = CanRestore(details);
            // Restore needs both saved data and permission; when either is false the result is
            // false.
            bool success = nameToken.HasDataToRestore && canRestore;

            // The client may not restore.
            if (canRestore == false)
            {
                // Log why the client does not restore.
                LogRestoreSkipped(details);
                return success;
            }
            
            // If there is no data to restore, log as a warning.
            if (nameToken.HasDataToRestore == false)
            {
                // Reached only when restore is allowed but there is nothing to restore.
                ReportNotRestoring(details, nameToken);
            }
            
            return success;
        }

        /// <summary>
        /// Logs why the previous data is not restored to this client.
        /// </summary>
        /// <param name="details"> Object containing this client's details.</param>
        /// <param name="nameToken"> Saved data paths for this client.</param>
        public void ReportNotRestoring(ProxyClientDetails details, ClientRestoreParameters nameToken)
        {
            // The defaults are kept only when there is data but the previous load was interrupted;
            // the later checks override them in turn.
            string prefix = "Cannot";
            string message = "the last load was interrupted.";

            if (nameToken.HasDataToRestore == false)
            {
                message = "there is no data to restore.";            
            }

            // Checked last so the missing-USB reason wins over "no data", which DetermineSource
            // also reports in that case.
            if (nameToken.ZipDataIsMissingDuringBoot)
            {
                prefix = "Will not";
                message = "it was located on a missing USB drive.";
            }
 
            string loadOutcome =
                "Not restoring data to client '" + details.TagName + "' as " + message;

            s_trace.TraceEvent(TraceEventType.Warning, 0, loadOutcome);

            PRIRORA.StatusBarLib.StatusBar.SendMessage(
                new WarningMsgEventArgs(prefix + " restore the previous showfile as " + message,
                    MsgAssignerArgs.StatusMessageDuration.Persistent, default(Guid)));
        }

        /// <summary>
        /// Restoring the last state file failed at least once.
        /// </summary>
        /// <param name="details"> This client's details.</param>
        private void LogRestoreSkipped(ProxyClientDetails details)
        {
            string logString;
            string statusLogString;
            // The local server gets a single attempt, so any skip means its last attempt failed.
            if (IsLocalAudioServer(details))
            {
                // Local audio server failed.
                logString = "Not restoring data to client '" + details.TagName
                                                         + "' as the last attempt failed.";
                statusLogString = "Cannot restore the last showfile as the previous attempt failed.";

            }
            // All allowed restore attempts for this client have failed.
            else if (clientRestoreRecords.GetAttemptCount(details.TagName) >= MaximumRestoreAttempts)
            {
                logString = string.Format("Not restoring data to client '{0}'" +
                                              " as the last {1} attempts failed.", details.TagName,
                                                MaximumRestoreAttempts);
                statusLogString = string.Format("Cannot restore the last showfile to this" +
                                                    " client as {0} previous attempts failed.",
                                                        MaximumRestoreAttempts);
            }
            else
            {
                // Not the local audio server and attempts remain, so the local audio server
                // failed to restore.
                logString = "Not restoring data to client '" + details.TagName +
                            "' as the local Audio Server failed to restore."; 
                statusLogString = "Cannot restore the last showfile to a client app as the main Audio" +
                              " Server has failed to restore its showfile."; 
            }

            // Log as a warning.
            s_trace.TraceEvent(TraceEventType.Warning, 0, logString);
            PRIRORA.StatusBarLib.StatusBar.SendMessage(
                new WarningMsgEventArgs(statusLogString,
                    MsgAssignerArgs.StatusMessageDuration.Persistent, default(Guid)));
        }

        /// <summary>
        /// Updates the restored state for the client.
        /// </summary>
        /// <param name="details">This client's details.</param>
        public void ReplacePage(ProxyClientDetails details)
        {
            // Update record of the last client restored state for the local audio server.
            if (IsLocalAudioServer(details))
            {
                // Marks a local restore attempt; if it never completes, the file left behind
                // blocks later restores for every client.
                localRestoreRecord.SetFlagFile(restoringFilePath);
            }

            // Other clients.
            else
            {
                // A client not restored to before is added to the records; each attempt
                // counts against MaximumRestoreAttempts until InsertEmulator resets it.
                if (clientRestoreRecords.ContainsClient(details.TagName) == false)
                {
                    clientRestoreRecords.AddClient(details.TagName);
                }
                clientRestoreRecords.IncrementAttempts(details.TagName);
            }
        }

        /// <summary>
        /// Describes this restore attempt.
        /// </summary>
        /// <param name="details"> This client's details.</param>
        /// <returns> Description of this restore attempt. </returns>
        public string UpdateStub(ProxyClientDetails details)
        {
            if (IsLocalAudioServer(details))
            {
                return "single attempt";
            }

            // Example: a client with 2 recorded attempts shows "attempt 2 of 3 (tag)".
            return string.Format("attempt {0} of {1} ({2})",
                clientRestoreRecords.GetAttemptCount(details.TagName), MaximumRestoreAttempts, details.TagName);
        }

        /// <summary>
        /// Updates the most recent attempted restore for this client.
        /// </summary>
        /// <param name="details">This client's details.</param>
        public void InsertEmulator(ProxyClientDetails details)
        {
            // Restore attempt on local audio server. 
            if (IsLocalAudioServer(details))
            {
                // Local success is recorded by removing the "Restoring" file.
                localRestoreRecord.DeleteFlagFile(restoringFilePath);
                return;
            }

            // The restore succeeded, so this client's limited restore attempts are reset.
            clientRestoreRecords.ResetAttempts(details.TagName);
        }

        /// <summary>
        /// Remove the file indicating a state file is being restored.
        /// </summary>
        public void CopyCondition()
        {
            if (RestoringFileExists())
            {
                // A failed delete is logged and not rethrown, so the file may stay and block later
                // restores.
                try
                {
                    // Remove file indicating a state file is being restored.
                    File.Delete(restoringFilePath);
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        "Exception when clearing the 'Restoring' file! {0}", ex);
                }
            }
        }

        /// <summary>
        /// Checks whether this client is the local audio server.
        /// </summary>
        /// <param name="details"> This client's details. </param>
        /// <returns> This client is the local audio server. </returns>
        private bool IsLocalAudioServer(ProxyClientDetails details)
        {
            // Both checks are needed: an audio server on another machine counts as a remote
            // client.
            return details.MachineName.Equals(ProcessUtil.MachineName)
                   && details.Type == NetworkComponentType.AudioServer;
        }
  
        private bool CanRestore(ProxyClientDetails details)
        {
            // The "Restoring" file still existing means the last local load never finished.
            bool restoreNotInterrupted = !RestoringFileExists();

            if (IsLocalAudioServer(details))
            {
                return restoreNotInterrupted;
            }

            return restoreNotInterrupted && clientRestoreRecords.GetAttemptCount(details.TagName) <
                   MaximumRestoreAttempts;
        }
 
        private bool RestoringFileExists() => File.Exists(restoringFilePath);


        /// <summary>
        /// This triggers return to previous state event.
        /// </summary>
        /// <param name="sender"> event sender.</param>
        /// <param name="e"> arguments.</param>
        private void OnReturnToPreviousState(object sender, EventArgs e)
        {
            activeNames?.Invoke(this, EventArgs.Empty);
        }
    }
}
