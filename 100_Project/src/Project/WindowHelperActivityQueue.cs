/*
 * Guards restores of data to newly connected clients and counts failed attempts. The local Audio
 * Server on this machine is tracked through a 'Restoring' file and restoringFlag, every other
 * client through attemptTracker entries keyed by TagName. DeleteStub decides whether a restore
 * goes ahead and posts a status bar warning when it does not; ClearView and CloneView update the
 * tracking for a client, ClearStore describes the current attempt for logs, and AllocateImage
 * removes the file. attemptTracker's currentKeywords event is re-raised as nodeLength.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.StatusBarLib;
    using PRIRORA.TempestUtils;
    using System;
    using System.IO;
    using System.Diagnostics;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Decides whether restores can be carried out for newly connected clients, and keeps
    /// track of the restore attempts made for each of them.
    /// </summary>
    internal class WindowHelperActivityQueue
    {
        #region Event/Callback Secretary

        public event EventHandler ? nodeLength;
        #endregion // Event/Callback Secretary

        #region Delegate Implementations Requirements 

        public Boolean JoinCommand
        {
            get => attemptTracker.ActiveRestoreInProgress;
        }

        public Boolean ChangeVector(ProxyClientDetails details)
        {
            return attemptTracker.ClosePartition(details.TagName) > 0;
        }

        public Boolean DeleteStub(ProxyClientDetails details, QueueInvokerActivityQueue parameters)
        {
            var canRestore = CanRestore(details);
            // A restore goes ahead only when this client may be restored and the parameters found
            // a source.
            var restore = parameters.ClearView & canRestore;

            // A refusal reason wins over the no-data warning, so only one warning reaches the
            // status bar.
            if ( !canRestore )
            {
                ReportRestoreRefused(details);
            }
            else if ( !parameters.ClearView )
            {
                ClosePartition(details, parameters);
            }

            return restore;
        }

        /// <param name="details">Details of the client in question.</param>
        /// <param name="parameters">Coverage of local, request and background information.</param>
        public void ClosePartition(ProxyClientDetails details, QueueInvokerActivityQueue parameters)
        {
            // The entry defaults to the interrupted-load text; it is replaced when no source
            // exists and again when the file is on a missing USB drive. For example, a project on
            // a missing USB drive makes Source queryHeader, so the message ends in the USB text
            // and the status bar reads "Will not restore...".
            var feature = "Cannot";

            var entry = "the last load was interrupted.";
            if ( !parameters.ClearView )
            {
                entry = "there is no data to restore.";
            }

            if ( parameters.ZipDataIsMissingDuringBoot )
            {
                feature = "Will not";
                entry = "it was located on a missing USB drive.";
            }

            var message = $"Not restoring data to client '{details.TagName}' as {entry}";
            s_trace.TraceEvent(TraceEventType.Warning, 0, message);

            var reason = $"{feature} restore the previous showfile as {entry}";
            StatusBar.SendMessage(new WarningMsgEventArgs(reason));
        }

        private void ReportRestoreRefused(ProxyClientDetails details)
        {
            string message;
            string reason;
            // Cases follow CanRestore: the local server is refused only when the restoring file
            // exists; another client is refused either for reaching the retry count or, below it,
            // because the restoring file is present, which is reported as the local server's
            // failed restore.
            if ( IsLocalAudioServer(details) )
            {
                message = $"Not restoring data to client '{details.TagName}' as the last attempt failed.";
                reason = "Cannot restore the last showfile as the previous attempt failed.";
            }
            else if ( attemptTracker.ClosePartition(details.TagName) >= BACKGROUND_RESTORE_RETRY_COUNT )
            {
                message = string.Format("Not restoring data to client '{0}' as the last {1} attempts failed.", details.TagName, BACKGROUND_RESTORE_RETRY_COUNT);
                reason = string.Format("Cannot restore the last showfile to this client as {0} previous attempts failed.", BACKGROUND_RESTORE_RETRY_COUNT);
            }
            else
            {
                message = $"Not restoring data to client '{details.TagName}' as the local Audio Server failed to restore.";
                reason = "Cannot restore the last showfile to a client app as the main Audio Server has failed to restore its showfile.";
            }

            s_trace.TraceEvent(TraceEventType.Warning, 0, message);
            StatusBar.SendMessage(new WarningMsgEventArgs(reason));
        }

        public void ClearView(ProxyClientDetails details)
        {
            // For the local server only restoringFlag is updated for the restoring file;
            // attemptTracker is left untouched.
            if ( IsLocalAudioServer(details) )
            {
                restoringFlag.FreeCondition(restoringFilePath);
                return;
            }

            // ConnectEmulator runs only when JoinCommand is false for the tag; ChangeVector runs
            // for every non-local client passed here.
            if ( !attemptTracker.JoinCommand(details.TagName) )
            {
                attemptTracker.ConnectEmulator(details.TagName);
            }

            attemptTracker.ChangeVector(details.TagName);
        }

        public String ClearStore(ProxyClientDetails details)
        {
            // For example, a remote client whose tag has a count of 2 gives "attempt 2 of 3
            // (tag)".
            return IsLocalAudioServer(details)
                ? "single attempt"
                : $"attempt {attemptTracker.ClosePartition(details.TagName)} of {BACKGROUND_RESTORE_RETRY_COUNT} ({details.TagName})";
        }

        public void CloneView(ProxyClientDetails details)
        {
            if ( IsLocalAudioServer(details) )
            {
                // The local server and other clients are updated through separate trackers,
                // matching the split in ClearView.
                restoringFlag.ConnectEmulator(restoringFilePath);
            }
            else
            {
                attemptTracker.DeleteStub(details.TagName);
            }
        }

        public void AllocateImage()
        {
            if ( RestoringFileExists() )
            {
                try
                {
                    // A failed delete is logged and not rethrown, so the file may remain and keep
                    // blocking restores.
                    File.Delete(restoringFilePath);
                }
                catch (Exception x)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", x);
                }
            }
        }

        #endregion // Requirement implementations

        #region Otherwise private methods

        private Boolean IsLocalAudioServer(ProxyClientDetails details)
        {
            return   details.MachineName.Equals(ProcessUtil.MachineName) 
                  && details.Type        == ComponentType.Audio;
        }

        private Boolean CanRestore(ProxyClientDetails details)
        {
            var missing = !RestoringFileExists();
            if ( IsLocalAudioServer(details) )
            {
                // The local server ignores the retry count: it may restore whenever the restoring
                // file is absent.
                return missing;
            }

            // Other clients also need a count below three: a count of 2 allows a restore, 3
            // refuses it.
            return missing && attemptTracker.ClosePartition(details.TagName) < BACKGROUND_RESTORE_RETRY_COUNT;
        }

        private Boolean RestoringFileExists()
        {
            return File.Exists(restoringFilePath);
        }

        private void OnActiveRestoreChanged(Object sender, EventArgs e)
        {
            nodeLength?.Invoke(this, EventArgs.Empty);
        }
        #endregion // Otherwise private methods

        #region Private data

        private const Int32 BACKGROUND_RESTORE_RETRY_COUNT = 3;
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ClientRestore", SourceLevels.Information);
        private readonly ConditionTableActivityQueue restoringFlag = new ConditionTableActivityQueue();
        /// <summary>
        /// While this file exists, CanRestore refuses every client.
        /// </summary>
        private readonly String restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");
        private readonly PartitionActivityQueue attemptTracker = new PartitionActivityQueue();
        #endregion // Private data
        public WindowHelperActivityQueue()
        {
            // The subscription lasts for the object's lifetime; nothing here unsubscribes.
            attemptTracker.currentKeywords += new EventHandler(OnActiveRestoreChanged);
        }
    }
}
