/*
 * Decides whether a client gets its previous showfile restored, and tracks attempts between calls.
 * Restores are refused while a "Restoring" marker file exists in the project background directory.
 * For clients other than the local audio server, they are also refused once an in-memory per-tag
 * counter reaches ClientSpecificMaxRestoreCount.MaxRestoreCount. Callers use ShouldBeRestored,
 * then RecordRestoreAttempt before restoring and RestoreSucceeded afterwards. Each refusal is
 * reported to the trace and to the status bar.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    internal class ClientRestoreManager
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ClientRestore", SourceLevels.Information);
        private readonly SymbolConverterConditionInfo restoringFile = new SymbolConverterConditionInfo();
        private readonly string restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");
        private readonly ClientSpecificMaxRestoreCount restoreCounts = new ClientSpecificMaxRestoreCount();

        /// <summary>
        /// Returns true only when restore is allowed and the parameters name a source. Each false
        /// result raises exactly one warning: a failure report when restore is not allowed,
        /// otherwise the no-data report.
        /// </summary>
        public bool ShouldBeRestored(ProxyClientDetails details, ClientRestoreParameters parameters)
        {
            var dataAvailable = IsRestoreAllowed(details);
            var restoreData = parameters.HasDataToRestore && dataAvailable;
            if (!dataAvailable)
            {
                ReportRestoreFailed(details);
                return restoreData;
            }

            if (!parameters.HasDataToRestore) ReportNotRestoring(details, parameters);
            return restoreData;
        }

        /// <summary>
        /// The USB case overrides both the reason and the verb, giving "Will not restore the
        /// previous showfile as it was located on a missing USB drive." The "interrupted" text
        /// appears only when the parameters do have data.
        /// </summary>
        public void ReportNotRestoring(ProxyClientDetails details, ClientRestoreParameters parameters)
        {
            var cannot = "Cannot";
            var reason = "the last load was interrupted.";
            if (!parameters.HasDataToRestore) reason = "there is no data to restore.";
            if (parameters.ZipDataIsMissingDuringBoot)
            {
                cannot = "Will not";
                reason = "it was located on a missing USB drive.";
            }

            var message = string.Format("Not restoring data to client '{0}' as {1}", details.TagName, reason);
            trace.TraceEvent(TraceEventType.Warning, 0, message);
            StatusBar.SendMessage(new WarningMsgEventArgs(cannot + " restore the previous showfile as " + reason));
        }

        private void ReportRestoreFailed(ProxyClientDetails details)
        {
            string traceMessage;
            string msgToFs;
            if (IsLocalAudioServer(details))
            {
                traceMessage = string.Format("Not restoring data to client '{0}' as the last attempt failed", details.TagName);
                msgToFs = "Cannot restore the last showfile as the previous attempt failed";
            }
            else
            {
                traceMessage = string.Format("Not restoring data to client '{0}' as the last {1} attempts failed or Audio Server failed to restore.", details.TagName, ClientSpecificMaxRestoreCount.MaxRestoreCount);
                msgToFs = "Cannot restore the last showfile to this client as all previous attempts failed.";
            }

            trace.TraceEvent(TraceEventType.Warning, 0, traceMessage);
            StatusBar.SendMessage(new WarningMsgEventArgs(msgToFs));
        }

        /// <summary>
        /// The local audio server is tracked through the marker path via restoringFile. Other
        /// clients get their tag's counter raised by one, which IsRestoreAllowed checks against the
        /// cap.
        /// </summary>
        public void RecordRestoreAttempt(ProxyClientDetails details)
        {
            if (IsLocalAudioServer(details))
            {
                restoringFile.LoadCondition(restoringFilePath);
                return;
            }
            restoreCounts.Increment(details.TagName);
        }

        public string GetAttemptDescription(ProxyClientDetails details)
        {
            if (IsLocalAudioServer(details)) return "single attempt";

            // This is read after RecordRestoreAttempt, so a tag's first try reads "attempt 1 of
            // 3".
            return string.Format("attempt {0} of {1}", restoreCounts.GetCount(details.TagName), ClientSpecificMaxRestoreCount.MaxRestoreCount, details.TagName);
        }

        public void RestoreSucceeded(ProxyClientDetails details)
        {
            if (IsLocalAudioServer(details))
            {
                restoringFile.FormatLine(restoringFilePath);
                return;
            }
            // Resetting to 0 gives that tag its full number of attempts again.
            restoreCounts.Reset(details.TagName);
        }

        public void ClearRestoringFile()
        {
            // A failed delete is only traced; the marker then remains and IsRestoreAllowed keeps
            // refusing.
            if (RestoringFileExists())
            {
                try
                {
                    File.Delete(restoringFilePath);
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", ex);
                }
            }
        }

        private bool IsLocalAudioServer(ProxyClientDetails details)
        {
            // Needs both the IP match against Clients.AddMenu and the AudioServer type. An audio
            // server on another address is handled like any remote client.
            return details.IpAddress.Equals(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.AddMenu) && details.Type == ComponentType.AudioServer;
        }

        private bool IsRestoreAllowed(ProxyClientDetails details)
        {
            var dataAvailable = !RestoringFileExists();
            if (IsLocalAudioServer(details)) return dataAvailable;

            // With the cap at 3, counts 0 to 2 permit another try and 3 refuses, provided the
            // marker file is also absent.
            return dataAvailable && restoreCounts.GetCount(details.TagName) < ClientSpecificMaxRestoreCount.MaxRestoreCount;
        }

        private bool RestoringFileExists()
        {
            return File.Exists(restoringFilePath);
        }
    }
}
