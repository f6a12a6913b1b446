using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Depending on how many times we have tried to load data into an audio server, decides whether to fire off a load showfile request to that client
    /// </summary>
    internal class ClientRestoreConnection
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ClientRestore", SourceLevels.Information);     //!< The source of trace events for this instance

        private readonly MemoryStackMemoryResolver bootFile = new MemoryStackMemoryResolver();      //!< Handles the boot file for a restore of the local client
        private readonly string restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");       //!< File to say we are currently loading this client from the restore folder
        private readonly RestoreAttemptCounter restoreAttempts = new RestoreAttemptCounter();     //!< Object to control how many attempts to start audio server with showfile have been made in this session.

        /// <summary>
        /// Set up the class
        /// </summary>
        public ClientRestoreConnection()
        {

        }   // end of ClientRestoreConnection constructor
            
        /// <summary>
        /// Decides if we should send a restore showfile command to this client, based on whether we are bening restored, and how many tiems we have already tried to restore it.
        /// </summary>
        /// <param name="client">Client to check</param>
        /// <param name="bootState">The state of the showfile on boot</param>
        /// <returns>True if restore should be sent</returns>
        public bool ShouldSendToClient(ProxyClientDetails client, ClientRestoreParameters bootState)
        {
            // The "Restoring" marker file blocks every client, so a load interrupted on the
            // previous boot stops all further restores until ClearRestoring deletes it.
            bool isTimeToGo = MayClientTryAgain(client);

            // Both conditions must hold; the warnings below tell the operator which one failed,
            // with the attempt limit checked first.
            bool shouldSend = bootState.SourceKnown && isTimeToGo;

            if (!isTimeToGo)
            {
                SendNothingToRestoreWarning(client);
            }
            else if (!bootState.SourceKnown)
            {
                // Only reached when retries remain but boot found nothing to restore from.
                SendNoRestoreWarning(client, bootState);
            }

            return shouldSend;
        }   // end of ShouldSendToClient

        /// <summary>
        /// Sends warning to user
        /// </summary>
        /// <param name="client">The client in question</param>
        /// <param name="bootState">The state of the showfile upon boot</param>
        public void SendNoRestoreWarning(ProxyClientDetails client, ClientRestoreParameters bootState)
        {
            string canNot = "Cannot";
            string reason = "the last load was interrupted.";
            // SourceKnown is false whenever this is called from ShouldSendToClient, so the
            // "interrupted" reason only shows when a caller passes a known source.
            if (!bootState.SourceKnown)
            {
                reason = "there is no data to restore.";
            }
            // The USB case overrides both earlier reasons and softens the wording, since the data
            // may return once the drive is plugged back in.
            if (bootState.ZipDataIsMissingDuringBoot)
            {
                canNot = "Will not";
                reason = "it was located on a missing USB drive.";
            }

            string message = string.Format("Not restoring data to client '{0}' as {1}", client.TagName, reason);
            trace.TraceEvent(TraceEventType.Warning, 0, message);
            // The status bar text leaves out the client tag that the trace message carries.
            message = canNot + " restore the previous showfile as " + reason;

            StatusBar.SendMessage(new WarningMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.LONG));

        } // end of SendNoRestoreWarning


        /// <summary>
        /// Send warning - we failed before
        /// </summary>
        /// <param name="client">the client in question</param>
        private void SendNothingToRestoreWarning(ProxyClientDetails client)
        {
            string message;
            string statusMsg;
            // A multi-attempt client only gets here after MaxRestoresPerBoot tries, so the message
            // quotes that limit; the local client never counts attempts.
            if (!IsSingleAttemptClient(client))
            {
                message = string.Format("Not restoring data to client '{0}' as the last {1} attempts failed or Audio Server failed to restore.", client.TagName,
                                              RestoreAttemptCounter.MaxRestoresPerBoot);
                statusMsg = string.Format("Cannot restore the last showfile to this client as all previous attempts failed.");
            }
            else
            {
                message = string.Format("Not restoring data to client '{0}' as the last attempt failed", client.TagName);
                statusMsg = string.Format("Cannot restore the last showfile as the previous attempt failed");
            }

            trace.TraceEvent(TraceEventType.Warning, 0, message);
            StatusBar.SendMessage(new WarningMsgEventArgs(statusMsg, MsgAssignerArgs.StatusMessageDuration.LONG));

        } // end of SendNothingToRestoreWarning

        /// <summary>
        /// Called when we start a restore of a client
        /// </summary>
        /// <param name="client">The client in question</param>
        public void AppRestoreStarted(ProxyClientDetails client)
        {
            // The local audio server gets one try, recorded by writing the marker file; if the
            // load dies before AppRestoreClearRestart runs, the file survives the next boot and
            // blocks retries.
            if (IsSingleAttemptClient(client))
            {
                bootFile.CopyResource(restoringFilePath);
            }
            else
            {
                // Network clients keep an in-memory count instead, so their limit applies per boot
                // and starts again at zero after a restart.
                restoreAttempts.IncrementRestoreAttempts(client.TagName);                // record the atempt for future reference.
            }
        }

        /// <summary>
        /// Used for logging and reporting purposes
        /// </summary>
        /// <param name="client">the client of interest</param>
        /// <returns>Human-readable string</returns>
        public string GetRestoreAttemptReport(ProxyClientDetails client)
        {
            if (IsSingleAttemptClient(client))
            {
                return "single attempt";
            }

            // The count is read after AppRestoreStarted has incremented it, so the first try
            // reports "attempt 1 of 3".
            return string.Format("attempt {0} of {1}", restoreAttempts.GetNumberOfRestoreAttempts(client.TagName), RestoreAttemptCounter.MaxRestoresPerBoot);

        }   // end of GetRestoreAttemptReport

        /// <summary>
        /// After a restore is complete, we clear  the relevant boot file
        /// </summary>
        /// <param name="client">the client of interest</param>
        public void AppRestoreClearRestart(ProxyClientDetails client)
        {
            if (IsSingleAttemptClient(client))
            {
                bootFile.CheckPath(restoringFilePath);
            }
            else
            {
                // Success resets the counter, so a client that later reconnects gets the full
                // three attempts again.
                restoreAttempts.ResetNumberOfRestoreAttempts(client.TagName);                // reset the counter - much better than no restore at all!
            }

        }   // end of AppRestoreClearRestart

        /// <summary>
        /// Clear the folder after a full restore
        /// </summary>
        public void ClearRestoring()
        {
            // Checking first avoids an exception when no restore was in progress; a failed delete
            // is only traced, which leaves restores blocked.
            if (ClientsBeingRestored())
            {
                try
                {
                    File.Delete(restoringFilePath);
                }
                catch (Exception killedIt)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", killedIt);
                }
            }

        }   // end of ClearRestoring


        /// <summary>
        /// Gets true or false to the presence of "Restoring" file
        /// </summary>
        private bool ClientsBeingRestored()
        {
            return File.Exists(restoringFilePath);

        }   // end of ClientsBeingRestored


        /// <summary>
        /// Decides between local client (single attempt allowed) and all other clients (several attempts allowed)
        /// </summary>
        /// <param name="client">The client details to check</param>
        /// <returns>True if a restore should just be attempted once</returns>
        private bool IsSingleAttemptClient(ProxyClientDetails client)
        {
            // Both the IP and the audio-server type must match, so other component types on the
            // same machine use the counter path.
            return client.IpAddress.Equals(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RebuildControl) && client.Type == ComponentType.AUDIOSERVER;

        }   // end of IsSingleAttemptClient


        /// <summary>
        /// Gets whether the incourage client is allowed to have another shot at continuing to be restored, provided all other conditions are met
        /// </summary>
        /// <param name="client">the client of interest</param>
        /// <returns>True if restore should be attempted again</returns>
        private bool MayClientTryAgain(ProxyClientDetails client)
        {
            // True means no marker file exists, that is, no restore is currently marked as in
            // progress.
            bool isRestoring = !ClientsBeingRestored();
            if (IsSingleAttemptClient(client))
            {
                return isRestoring;
            }

            // The limit is exclusive: with a maximum of 3, counts 0, 1 and 2 allow another try.
            return isRestoring && restoreAttempts.GetNumberOfRestoreAttempts(client.TagName) < RestoreAttemptCounter.MaxRestoresPerBoot;

        }   // end of MayClientTryAgain


    }   // end of class ClientRestoreConnection
}   // end of namespace Project
