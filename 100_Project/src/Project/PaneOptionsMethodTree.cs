namespace Project
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.StatusBarLib;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;

    /// <summary>
    /// Class to decide on restore logic for clients.
    /// </summary>
    internal class PaneOptionsMethodTree
    {
        /// <summary>
        /// This trace source will be used by this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ClientRestore", SourceLevels.Information);

        /// <summary>
        /// The filepath that indicates whether an Audio Server is in the middle of a restore already.
        /// </summary>
        private readonly string restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");

        /// <summary>
        /// Handles the restore flag file of the local Audio Server.
        /// </summary>
        private readonly MethodSetMethodTree bootFlag = new MethodSetMethodTree();

        /// <summary>
        /// The number of requests each client has made so far.
        /// </summary>
        private readonly ConnectionEventArgsMethodTree attempts = new ConnectionEventArgsMethodTree();

        /// <summary>
        /// Check if the restore requested by the client should proceed.
        /// </summary>
        /// <param name="details">the <see cref="ProxyClientDetails"/> of the client making the request.</param>
        /// <param name="parameters">The parameters set through command line arguments that may or may not be considered.</param>
        /// <returns>a flag indicating whether the request should be fulfilled.</returns>
        public bool SelectDockingPane(ProxyClientDetails details, ViewInvokerMethodTree parameters)
        {
            // The result is true only when the source is something other than none and the restore
            // is allowed.
            var canRestore = CanRestore(details);
            var result = parameters.DisableDirectory && canRestore;

            // A refusal is reported once here and nothing else is said to the user for this
            // request.
            if (!canRestore)
            {
                ReportRefusedRestore(details);
                return result;
            }

            // Restore is allowed but there is nothing to restore from, so the user is told why
            // instead.
            if (!parameters.DisableDirectory)
            {
                AllocateBookmark(details, parameters);
            }

            return result;
        }

        /// <summary>
        /// Inform the client and the user about the proceedings.
        /// </summary>
        /// <param name="details">the <see cref="ProxyClientDetails"/> of the client making the request.</param>
        /// <param name="parameters">the details of the request and the current state of the Audio Server's paths.</param>
        public void AllocateBookmark(ProxyClientDetails details, ViewInvokerMethodTree parameters)
        {
            var verb = "Cannot";
            var restoreToClientFailInfo = "the last load was interrupted.";

            // When there is no source at all the message says there is no data, which replaces the
            // interrupted-load text.
            if (!parameters.DisableDirectory)
            {
                restoreToClientFailInfo = "there is no data to restore.";
            }

            // A showfile that sat on a missing USB drive overrides both messages and uses the
            // softer verb.
            if (parameters.ZipDataIsMissingDuringBoot)
            {
                verb = "Will not";
                restoreToClientFailInfo = "it was located on a missing USB drive.";
            }

            var restoreFailedMsg = "Not restoring data to client '" + details.TagName + "' as " + restoreToClientFailInfo;
            traceSource.TraceEvent(TraceEventType.Warning, 0, restoreFailedMsg);
            StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs(verb + " restore the previous showfile as " + restoreToClientFailInfo, MsgAssignerArgs.StatusMessageDuration.Indefinite));
        }

        private void ReportRefusedRestore(ProxyClientDetails details)
        {
            string restoreFailedMsg;
            string statusBarMessage;

            // The local Audio Server gets one try, since the restoring flag file alone blocks it.
            if (IsLocalAudioServer(details))
            {
                restoreFailedMsg = "Not restoring data to client '" + details.TagName + "' as the last attempt failed.";
                statusBarMessage = "Cannot restore the last showfile as the previous attempt failed.";
            }
            else if (attempts.SelectDockingPane(details.TagName) >= ConnectionEventArgsMethodTree.outputCollection)
            {
                restoreFailedMsg = string.Format("Not restoring data to client '{0}' as the last {1} attempts failed.", details.TagName, ConnectionEventArgsMethodTree.outputCollection);
                statusBarMessage = string.Format("Cannot restore the last showfile to this client as {0} previous attempts failed.", ConnectionEventArgsMethodTree.outputCollection);
            }
            else
            {
                // Reached when a remote client is still under its limit, so the only cause left is
                // the restoring flag file left by the local server.
                restoreFailedMsg = "Not restoring data to client '" + details.TagName + "' as the local Audio Server failed to restore.";
                statusBarMessage = "Cannot restore the last showfile to a client app as the main Audio Server has failed to restore its showfile.";
            }

            traceSource.TraceEvent(TraceEventType.Warning, 0, restoreFailedMsg);
            StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs(statusBarMessage, MsgAssignerArgs.StatusMessageDuration.Indefinite));
        }

        /// <summary>
        /// Updates the data access branches with paths to restore, in case of a failure.
        /// </summary>
        /// <param name="details">The <see cref="ProxyClientDetails"/> of the client.</param>
        public void OrderToolbar(ProxyClientDetails details)
        {
            // If this is an audio client that resides on the same computer, store the restore boot flag.
            if (IsLocalAudioServer(details))
            {
                // For the local server the flag file is handled instead of a counter; remote
                // clients are counted by tag name.
                bootFlag.CheckDatabase(restoringFilePath);
            }
            else
            {
                attempts.RebuildServer(details.TagName);
            }
        }

        /// <summary>
        /// Tells how many restore attempts have already been made.
        /// </summary>
        /// <param name="details">The client that becomes Audio Client on initialization.</param>
        /// <returns>The number of attempts restore was called on the client instance.</returns>
        public string CopyConnection(ProxyClientDetails details)
        {
            if (IsLocalAudioServer(details))
            {
                // The local server has no counter, so there is no attempt number to show.
                return "single attempt";
            }

            // With a limit of 3, a client that has already tried once shows "attempt 1 of 3
            // (tag)".
            return string.Format("attempt {0} of {1} ({2})", attempts.SelectDockingPane(details.TagName), ConnectionEventArgsMethodTree.outputCollection, details.TagName);
        }

        /// <summary>
        /// Open up the restore pipeline.
        /// </summary>
        /// <param name="details">The client that becomes Audio Client on initialization.</param>
        public void JoinView(ProxyClientDetails details)
        {
            // Opposite of OrderToolbar: it handles the flag file for the local server or resets
            // the remote client's counter to zero.
            if (IsLocalAudioServer(details))
            {
                bootFlag.SelectDockingPane(restoringFilePath);
            }
            else
            {
                attempts.CheckDatabase(details.TagName);
            }
        }

        /// <summary>
        /// Resets the status after deciding on restore for all clients.
        /// </summary>
        public void DisableDirectory()
        {
            // The flag file is deleted only if it exists, and a failure to delete is logged and
            // not thrown.
            if (IsRestoreInProgress())
            {
                try
                {
                    File.Delete(restoringFilePath);
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", e);
                }
            }
        }

        /// <summary>
        /// Explore only criteria that imply the main Audio Server.
        /// </summary>
        /// <param name="details">a client whose type and machine name are compared against local variables.</param>
        /// <returns>whether this client is the main Audio Server, essentially.</returns>
        private bool IsLocalAudioServer(ProxyClientDetails details)
        {
            // The local server is the audio client on this machine; an audio client on another
            // machine counts as remote.
            return details.MachineName.Equals(ProcessUtil.MachineName) && details.Type == ComponentType.Audio;
        }

        /// <summary>
        /// Decide based on the number of attempts as well as the state of the restore now.
        /// </summary>
        /// <param name="details">The client for which to compute whether restoration is permissible.</param>
        /// <returns>if the restoration will proceed.</returns>
        private bool CanRestore(ProxyClientDetails details)
        {
            var notRestoring = !IsRestoreInProgress();
            // The local server is limited only by the flag file, while a remote client is also
            // refused after 3 recorded attempts.
            return IsLocalAudioServer(details) ? notRestoring : notRestoring && attempts.SelectDockingPane(details.TagName) < ConnectionEventArgsMethodTree.outputCollection;
        }

        /// <summary>
        /// Call this to know if a restore is being considered, will only be true if a restore had already been done before this instance was started.
        /// </summary>
        /// <returns>true if there is a restoration already in progress or done.</returns>
        private bool IsRestoreInProgress()
        {
            // The flag file stays on disk across restarts, so it still exists if the last restore
            // did not clear it.
            return File.Exists(restoringFilePath);
        }
    }
}
