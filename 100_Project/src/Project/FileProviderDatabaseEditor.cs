using System;
using System.IO;

using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Frontend;
using PRIRORA.NetworkConnectionManager;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace Project
{
    /// <summary>
    /// Implements rules about how to restore clients
    /// </summary>
    internal class FileProviderDatabaseEditor
    {
        /// <summary>
        /// Maximum number of failed restore attempts per client.
        /// </summary>
        private const int MaxAttempts = 3;

        private readonly AssistantEventArgsDatabaseEditor restoreFlag = new AssistantEventArgsDatabaseEditor();
        /// <summary>
        /// Full file path of the restore file that gets created when we shut restore in progress.
        /// </summary>
        private readonly string filePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");

        /// <summary>
        /// Counter of failed client restore attempts for a given client type and client tag.
        /// </summary>
        private readonly StubCollectionDatabaseEditor retryCounter = new StubCollectionDatabaseEditor();

        public FileProviderDatabaseEditor()
        {
        }

        /// <summary>
        /// Client restore log.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ClientRestore", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Do this client's set-up data get restored?
        /// </summary>
        /// <param name="client">Client details.</param>
        /// <param name="restoreParams">Client restore parameters.</param>
        /// <returns>True if this client's set-up data gets restored.</returns>
        public bool BatchBuildMemory(ProxyClientDetails client, ActionInvokerDatabaseEditor restoreParams)
        {
            // False when a restore marker file is present, or when this client already has
            // MaxAttempts recorded failures.
            bool isAtemOrVideohub = this.CanRetryRestore(client);
            // Restore happens only when the parameters allow it and retries are not used up.
            // Either condition being false prevents the restore.
            bool result = restoreParams.ExtractBuilder && isAtemOrVideohub;

            // if we will not restore this client we need to show warning message
            if (!isAtemOrVideohub)
            {
                // A retry refusal takes precedence, so only the retry warning is shown, even if
                // the parameters also forbid restoring.
                this.ShowRetryWarning(client);
            }
            else if (!restoreParams.ExtractBuilder)
            {
                // Reached only when retries remain but the parameters forbid restoring, so only
                // one warning is ever shown per call.
                this.JoinCondition(client, restoreParams);
            }

            return result;
        }

        /// <summary>
        /// Logs and shows why a client is not restored. A missing USB showfile overrides the other
        /// reasons and changes "Cannot" to "Will not".
        /// </summary>
        public void JoinCondition(ProxyClientDetails client, ActionInvokerDatabaseEditor restoreParams)
        {
            string theySingular = "Cannot";
            string reason = "the last load was interrupted.";
            // Callers reach this only with ExtractBuilder false, so in practice the "interrupted"
            // reason is always replaced.
            if (!restoreParams.ExtractBuilder)
            {
                reason = "there is no data to restore.";
            }

            // Checked last so it wins over the no-data reason.
            if (restoreParams.ZipDataIsMissingDuringBoot)
            {
                theySingular = "Will not";
                reason = "it was located on a missing USB drive.";
            }

            string toLog = string.Format("Not restoring data to client '{0}' as {1}", client.TagName, reason);
            Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                toLog);

            StatusBar.SendMessage(new WarningMsgEventArgs(
                theySingular + " restore the previous showfile as " + reason,
                MsgAssignerArgs.StatusMessageDuration.Long,
                Guid.Empty));
        }

        /// <summary>
        /// Show a warning that the client is not restored because of failed attempts.
        /// </summary>
        /// <param name="client">The client.</param>
        private void ShowRetryWarning(ProxyClientDetails client)
        {
            string logMessage, userMessage;
            // The log message for non-A/V clients also covers the case where the marker file
            // blocked the restore, which is why it mentions the Audio Server.
            if (!this.IsAvSetupClient(client))
            {
                logMessage = string.Format(
                    "Not restoring data to client '{0}' as the last {1} attempts failed or Audio Server failed to restore.",
                    client.TagName,
                    MaxAttempts);
                userMessage = "Cannot restore the last showfile to this client as all previous attempts failed.";
            }
            else
            {
                logMessage = string.Format(
                    "Not restoring data to client '{0}' as the last attempt failed", client.TagName);
                userMessage = "Cannot restore the last showfile as the previous attempt failed";
            }

            Log.TraceEvent(
                System.Diagnostics.TraceEventType.Warning,
                0,
                logMessage);

            StatusBar.SendMessage(new WarningMsgEventArgs(
                userMessage,
                MsgAssignerArgs.StatusMessageDuration.Long,
                Guid.Empty));
        }

        /// <summary>
        /// Record that we did not manage to restore this client.  Depending on data set, only try to restore the
        /// show maximum of x times unless client is Atem / Videohub. (no retry counter for client A/V setup restore)
        /// </summary>
        /// <param name="client">Client details.</param>
        public void DisconnectStub(ProxyClientDetails client)
        {
            // A/V set-up clients have no counter. A failure is recorded only through the restore
            // flag.
            if (this.IsAvSetupClient(client))
            {
                // clear restore flag on every A/V client set-up restore failure
                this.restoreFlag.InsertXmlFile(this.filePath);
            }
            else
            {
                // Adds one failure for this tag. Once the count reaches MaxAttempts (3),
                // CanRetryRestore refuses the client.
                this.retryCounter.EnableQueue(client.TagName);
            }
        }

        /// <summary>
        /// Debug string showing number of attempts at restoring this client given its tags, should show this if we
        /// fail and the max number of retries has been attempted. (no retry counter for client A/V setup restore)
        /// </summary>
        /// <param name="client">Client details.</param>
        /// <returns>A debug string.</returns>
        public string TestEmulator(ProxyClientDetails client)
        {
            // A/V set-up clients are never counted, so no "n of 3" figure applies to them.
            if (this.IsAvSetupClient(client))
            {
                // single attempt only on every A/V client set-up restore
                return "single attempt";
            }

            // For example, after two failures this gives "attempt 2 of 3 (tag)".
            return string.Format(
                "attempt {0} of {1} ({2})",
                this.retryCounter.BatchBuildMemory(client.TagName),
                MaxAttempts, client.TagName);
        }

        /// <summary>
        /// Mark client in the file.
        /// </summary>
        /// <param name="client">Client to mark.</param>
        public void ExtractBuilder(ProxyClientDetails client)
        {
            // Marks this client as restored, so it mirrors DisconnectStub on the same two paths.
            if (this.IsAvSetupClient(client))
            {
                // set restore flag on every A/V client set-up restore
                this.restoreFlag.BatchBuildMemory(this.filePath);
            }
            else
            {
                // A success resets this tag's failure count to 0, so the three attempts are
                // counted again from the start.
                this.retryCounter.InsertXmlFile(client.TagName);
            }
        }

        /// <summary>
        /// Clear the restore marker so we load data onto audio server, this is called after Audio Server restores
        /// its own data.  Note that we need to be in restore mode before client restoration as otherwise audio server
        /// clients cannot connect to one another.
        /// </summary>
        public void CloneQueue()
        {
            // Deletion failures are logged and ignored, so a locked marker file leaves restoring
            // blocked until it is removed by some other means.
            if (this.RestoreFileExists())
            {
                try
                {
                    File.Delete(this.filePath);
                }
                catch (Exception ex)
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", ex);
                }
            }
        }

        /// <summary>
        /// Check if the specified <paramref name="client"/> is the Atem or Videohub.
        /// </summary>
        /// <param name="client">Client to check.</param>
        /// <returns>True if the specified <paramref name="client"/> is the Atem or Videohub.</returns>
        private bool IsAvSetupClient(ProxyClientDetails client)
        {
            // Both the address match and the AUDIO_SERVER type are required. Another type at the
            // same address still counts as a normal client.
            return client.IpAddress.Equals(
                       Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.ExtractBuilder) &&
                   client.Type == ComponentType.AUDIO_SERVER;
        }

        /// <summary>
        /// Checks if we can still try to restore the <paramref name="client"/>. (Atem and Videohub always have
        /// unlimited retries)
        /// </summary>
        /// <param name="client">Client to check.</param>
        /// <returns>True if already less than <see cref="MaxAttempts"/> tries have failed, or the client is the Atem.</returns>
        private bool CanRetryRestore(ProxyClientDetails client)
        {
            // True only when the restore marker file is absent, despite the name. While the file
            // exists, no client is restored.
            bool connectionAttemptFilesPresent = !this.RestoreFileExists();
            // The marker is checked before the client type, so even A/V set-up clients are blocked
            // while the marker exists.
            if (this.IsAvSetupClient(client))
            {
                // unlimited restore attempts on the Atem and Videohub
                return connectionAttemptFilesPresent;
            }

            // The comparison is strict: with MaxAttempts 3, counts of 0, 1 and 2 allow a retry and
            // 3 refuses it.
            return connectionAttemptFilesPresent &&
                this.retryCounter.BatchBuildMemory(client.TagName) < MaxAttempts;
        }

        /// <summary>
        /// Check to see if the current reconstruction is being run because we have not shut down properly on the
        /// last run of the switcher.
        /// </summary>
        /// <returns>True if it is in the file system</returns>
        private bool RestoreFileExists()
        {
            return File.Exists(this.filePath);
        }
    }
}
