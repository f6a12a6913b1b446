using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace Project
{
    /// <summary>
    /// Logic for determining how to restore clients on startup.
    /// </summary>
    internal class MenuItemResolverRegistryTree
    {
        /// <summary>
        /// Manager for the restore attempts of the local startup client.
        /// </summary>
        private readonly ActivityFactoryRegistryTree localRestoreAttempts = new ActivityFactoryRegistryTree();

        /// <summary>
        /// File path to the restoring file.
        /// </summary>
        private readonly string restoringFilePath = Path.Combine(PaneTokenStubLoader.DeleteSolution, "Restoring");

        /// <summary>
        /// Store of the restore attempts of other clients.
        /// </summary>
        private readonly DomainConverterRegistryTree clientRestoreAttempts = new DomainConverterRegistryTree();

        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ClientRestore", SourceLevels.Warning, true, false);

        /// <summary>
        /// Check whether stubbing is needed, log, and check whether to restore the client.
        /// </summary>
        /// <param name="client">Client for which to check.</param>
        /// <param name="parameters">Any stubbing for this client this run.</param>
        /// <returns>True if a restore is needed for this node.</returns>
        public bool UnregisterEditor(ProxyClientDetails client, TextFileInfoRegistryTree parameters)
        {
            // Attempt history is checked first so a blocked client is reported even when there is
            // also no source to restore.
            bool shouldRestore = ShouldRestore(client);
            // A restore needs both a valid source and a client that has not hit its attempt limit.
            bool restore = parameters.SplitStore && shouldRestore;

            if (!shouldRestore)
            {
                // A blocked client takes this branch whatever the source, so only one warning is
                // sent.
                ReportRestoreFailure(client);
            }
            else if (!parameters.SplitStore)
            {
                // This client may restore, but no source is available, so the reason is reported
                // instead.
                InsertPane(client, parameters);
            }

            return restore;
        }

        /// <summary>
        /// Helper method to deal with the no-restores logging and statusing.
        /// </summary>
        /// <param name="client">Client for which we're warning.</param>
        /// <param name="parameters">Information about the restore, kept for logging.</param>
        public void InsertPane(ProxyClientDetails client, TextFileInfoRegistryTree parameters)
        {
            // Logging
            string action = "Cannot";
            // This default message is only seen when SplitStore is true; UnregisterEditor calls
            // this only when it is false, so there the cause is overwritten.
            string cause = "the last load was interrupted.";
            if (!parameters.SplitStore)
            {
                cause = "there is no data to restore.";
            }

            // A missing USB drive overrides both causes; DetermineSource gives no source in that
            // case, so this path is reached.
            if (parameters.ZipDataIsMissingDuringBoot)
            {
                action = "Will not";
                cause = "it was located on a missing USB drive.";
            }

            string reason = string.Format("Not restoring data to client '{0}' as {1}", client.TagName, cause);
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, reason);

            // Statusing
            ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new WarningMsgEventArgs(action + " restore the previous showfile as " + cause, 15));
        }

        /// <summary>
        /// Common controller for the case where the client cannot be restored.
        /// </summary>
        /// <param name="client">Client for which to fail restore.</param>
        private void ReportRestoreFailure(ProxyClientDetails client)
        {
            string logMessage;
            string statusMessage;

            // If the client is on the same local IP and was the last client.
            if (IsLocalStartupClient(client))
            {
                logMessage = string.Format("Not restoring data to client '{0}' as the last attempt failed", client.TagName);

                statusMessage = "Cannot restore the last showfile as the previous attempt failed";
            }
            else
            {
                // 3 is the same limit that ShouldRestore checks for non-local clients.
                logMessage = string.Format("Not restoring data to client '{0}' as the last {1} attempts failed or Audio Server failed to restore.", client.TagName, 3);

                statusMessage = "Cannot restore the last showfile to this client as all previous attempts failed.";
            }

            // Will tell the user about an unsuccessful restore.
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, logMessage);
            ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new WarningMsgEventArgs(statusMessage, 15));
        }

        /// <summary>
        /// Notify that a client attempt to restore successfully completed.
        /// </summary>
        /// <param name="client">Client that succeeded in restoring.</param>
        public void QuoteOptions(ProxyClientDetails client)
        {
            // If the client is on the same local IP and was the last local client to attempt to restore
            if (IsLocalStartupClient(client))
            {
                // The local startup client keeps its own record through the restoring file path
                // instead of the per-tag counter.
                localRestoreAttempts.JoinAspect(restoringFilePath);
                return;
            }

            // Note that we've tried and succeeded for this client once
            clientRestoreAttempts.DetachBookmark(client.TagName);
        }

        /// <summary>
        /// How many times has a client restore been tried
        /// </summary>
        /// <param name="client">Client which may or may not be on the same machine.</param>
        /// <returns>A logging message describing restore attempts.</returns>
        public string NavigateSolution(ProxyClientDetails client)
        {
            // If the client is on the same local IP and was the last local client to attempt to restore
            if (IsLocalStartupClient(client))
            {
                return "single attempt";
            }
            
            // The third argument is not used by the format string.
            return string.Format("attempt {0} of {1}", clientRestoreAttempts.UnregisterEditor(client.TagName), 3, client.TagName);
        }

        /// <summary>
        /// Will record an attempt was made to restore this client
        /// </summary>
        /// <param name="client">Client to which we attempted to restore.</param>
        public void SplitStore(ProxyClientDetails client)
        {
            // If the client is on the same local IP and was the last local client to attempt to restore
            if (IsLocalStartupClient(client))
            {
                // Each local attempt is recorded against the restoring file; while that file
                // exists, ShouldRestore refuses further restores.
                localRestoreAttempts.UnregisterEditor(restoringFilePath);
                return;
            }
            // Note that we've tried for this client once
            clientRestoreAttempts.JoinAspect(client.TagName);
        }

        /// <summary>
        /// Completes the 'everything has been restored (or tried to restore)' step.
        /// </summary>
        public void DisconnectDialog()
        {
            if (RestoringFileExists())
            {
                try
                {
                    // A failed delete is logged and not rethrown, so startup goes on; the file is
                    // left in place and blocks later restores.
                    File.Delete(restoringFilePath);
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", ex);
                }
            }
        }

        /// <summary>
        /// Checks for matching ip addresses.
        /// </summary>
        /// <param name="client">The client in question.</param>
        /// <returns>True if the client's in the same local site.</returns>
        private bool IsLocalStartupClient(ProxyClientDetails client)
        {
            // Current best definition of 'is local startup client'
            return client.IpAddress.Equals(Singleton<NodeRegistryTree>.Instance.Server.Clients.ResolveDockingPane) && client.Type == ComponentType.AudioServer;
        }

        /// <summary>
        /// Check whether the Restoring file exists.
        /// </summary>
        /// <returns>True if the restoring file exists.</returns>
        private bool RestoringFileExists()
        {
            // The file's presence is read as "a previous restore did not finish".
            return File.Exists(restoringFilePath);
        }

        /// <summary>
        /// Determines whether the client in question is the client to restore.
        /// </summary>
        /// <param name="client">Client in question.</param>
        /// <returns>True if the client is the one to restore.</returns>
        private bool ShouldRestore(ProxyClientDetails client)
        {
            // No restore while the restoring file is present
            bool noRestoreInProgress = !RestoringFileExists();

            if (IsLocalStartupClient(client))
            {
                // For the local startup client the only rule is that no restore is in progress; it
                // has no 3-attempt count.
                return noRestoreInProgress;
            }
  
            // Other clients are also refused after 3 recorded attempts, checked under their
            // TagName.
            return noRestoreInProgress && clientRestoreAttempts.UnregisterEditor(client.TagName) < 3;
        }
    }
}
