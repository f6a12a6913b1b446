using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Decides per client whether an automatic restore may run. The local audio server gets one
    /// attempt, guarded by a marker file; other clients get up to wrapperLength attempts, counted
    /// by tag name.
    /// </summary>
    class WindowQueueConditionSet
    {
        /// <summary>
        /// Marker used for the local audio server while a restore is in progress.
        /// </summary>
        private readonly ProcessTableConditionSet restoringMarker = new ProcessTableConditionSet();
        private readonly string restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir,
            "Restoring");

        private readonly CommandInvokerConditionSet restoreAttempts = new CommandInvokerConditionSet();
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ClientRestore", SourceLevels.Information);

        /// <summary>
        /// Determines whether to auto-restore to a client.
        /// </summary>
        /// <param name="client">The client in question.</param>
        /// <param name="parameters">The client restore parameters.</param>
        /// <returns>If true, we should auto-restore.</returns>
        public bool OpenIcon(ProxyClientDetails client, OptionsDictionaryConditionSet parameters)
        {
            // A blocked restore always gets the failed-attempts warning, even when there was
            // nothing to restore.
            bool returnValue = CanRestore(client);
            var applyTemplate = parameters.SearchProject && returnValue;

            if (!returnValue)
            {
                WarnPreviousAttemptsFailed(client);
                return applyTemplate;
            }

            // Restore is allowed but there is no source, so the operator is told why nothing
            // happens.
            if (!parameters.SearchProject)
            {
                GenerateToolbar(client,parameters);
            }

            return applyTemplate;
        }

        /// <summary>
        /// Warn user that the previous data will not be restored.
        /// </summary>
        /// <param name="client">The client that is not restored to.</param>
        /// <param name="parameters">The client restore parameters.</param>
        public void GenerateToolbar(ProxyClientDetails client,OptionsDictionaryConditionSet parameters)
        {
            // The missing-USB case is checked last so its wording replaces the other two.
            string startVar = "Cannot";
            string returnValue = "the last load was interrupted.";
            if (!parameters.SearchProject)
            {
                returnValue = "there is no data to restore.";
            }

            if (parameters.ZipDataIsMissingDuringBoot)
            {
                startVar = "Will not";
                returnValue = "it was located on a missing USB drive.";
            }
            
            string toRunner = $"Not restoring data to client '{client.TagName}' as {returnValue}";
            trace.TraceEvent(TraceEventType.Warning, 0, toRunner);
            StatusBar.SendMessage(new WarningMsgEventArgs(
                $"{startVar} restore the previous showfile as {returnValue}"));
        }

        void WarnPreviousAttemptsFailed(ProxyClientDetails client)
        {
            string toRunner;
            string returnValue;

            if (IsLocalAudioServer(client))
            {
                toRunner = $"Not restoring data to client '{client.TagName}' as the last attempt failed";
                returnValue = "Cannot restore the last showfile as the previous attempt failed";
            }
            else
            {
                toRunner =
                    $"Not restoring data to client '{client.TagName}' as the last {CommandInvokerConditionSet.wrapperLength} attempts failed or Audio Server failed to restore.";
                returnValue = "Cannot restore the last showfile to this client as all previous attempts failed.";
            }

            trace.TraceEvent(TraceEventType.Warning, 0, toRunner);
            StatusBar.SendMessage(new WarningMsgEventArgs(returnValue));
        }

        /// <summary>
        /// Mark the client to prevent another auto restore attempt.
        /// </summary>
        /// <param name="client">The client that has completed the auto restore process.</param>
        public void GenerateProject(ProxyClientDetails client)
        {
            // For the local server this calls AttachDialog on the marker, while other clients get
            // one more counted attempt.
            if (IsLocalAudioServer(client))
            {
                restoringMarker.AttachDialog(restoringFilePath);
            }
            else
            {
                restoreAttempts.DeleteStore(client.TagName);
            }
        }

        /// <summary>
        /// Find out whether it's a single or multiple attempt.
        /// </summary>
        /// <param name="client">Proxy client we're restoring to.</param>
        /// <returns>A string description of multiple or single.</returns>
        public string ResolveSymbol(ProxyClientDetails client)
        {
            if (IsLocalAudioServer(client))
            {
                return "single attempt";
            }

            // The count is read before any increment, so with 1 attempt recorded this reads
            // "attempt 1 of 3".
            return $"attempt {restoreAttempts.DeployCommand(client.TagName)} of {CommandInvokerConditionSet.wrapperLength} ({client.TagName})";
        }

        /// <summary>
        /// Clear the auto restore marker to allow a new restore to initialise.
        /// </summary>
        public void FormatVector(ProxyClientDetails client)
        {
            if (IsLocalAudioServer(client))
            {
                // DeployCommand on the marker only receives the path here and its return value is
                // dropped.
                restoringMarker.DeployCommand(restoringFilePath);
            }
            else
            {
                restoreAttempts.AttachDialog(client.TagName);
            }
        }

        /// <summary>
        /// Clears the 'Restoring' marker file if it exists.
        /// </summary>
        public void SearchProject()
        {
            // Checking first keeps the common case free of exceptions; a failed delete is only
            // logged, so the marker may remain and keep blocking restores.
            if (RestoringMarkerExists())
            {
                try
                {
                    File.Delete(restoringFilePath);
                }
                catch (Exception exception)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}",
                            exception);
                }
            }
        }


        private bool IsLocalAudioServer(ProxyClientDetails client)
        {
            // Both the server address and the AUDIO type must match; any other client on that
            // address uses the attempt counter.
            return client.IpAddress.Equals(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.FormatVector) &&
                   client.Type == PRIRORA.NetworkTypes.ComponentType.AUDIO;
        }

        private bool CanRestore(ProxyClientDetails client)
        {
            // An existing marker file blocks every client, not only the local server.
            bool returnValue = !RestoringMarkerExists();

            if (IsLocalAudioServer(client))
            {
                return returnValue;
            }

            // With wrapperLength 3, counts 0, 1 and 2 allow a restore and 3 blocks it.
            return returnValue && restoreAttempts.DeployCommand(client.TagName) < CommandInvokerConditionSet.wrapperLength;
        }

        /// <summary>
        /// Checks whether the 'Restoring' marker file exists.
        /// </summary>
        /// <returns>True if the marker file exists.</returns>
        bool RestoringMarkerExists()
        {
            return File.Exists(restoringFilePath);
        }
    }
}
