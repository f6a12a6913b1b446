/*
 * Decides whether a client's previous showfile should be restored, and records the outcome of each
 * attempt. Clients are split into two kinds. The local audio server is tracked through a
 * "Restoring" file in the background directory, which is passed to localRestore. Every other
 * client has an in-memory attempt count per TagName, capped at RestoreAttempts.MaxAttempts. While
 * the Restoring file exists, no client of either kind is restored. ShouldRestore reports its
 * reason to the system trace and the status bar whenever it refuses.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
  class ClientRestore
  {
    readonly string restoringFilePath = Path.Combine (SystemFilePaths.ProjectBackgroundDir, "Restoring");
    readonly RestoreAttempts restoreAttempts = new RestoreAttempts ();
    readonly ProcessEventArgsBuilderType localRestore = new ProcessEventArgsBuilderType ();

    static readonly SeverityTraceSource trace = new SeverityTraceSource ("ClientRestore", SourceLevels.Warning);

    public ClientRestore ()
    {
    }

    /// <summary>
    /// Returns true only when the parameters name a restore source and CanRetry allows another
    /// attempt.
    /// </summary>
    public bool ShouldRestore (ProxyClientDetails details, ClientRestoreParameters parameters)
    {
      var isntLocal = CanRetry (details);
      var check = parameters.HasSomethingToRestore && isntLocal;
      // A failed retry check is reported ahead of the missing-data reason, so only one warning is
      // sent even when both apply.
      if (! isntLocal)
      {
        ReportPreviousAttemptsFailed (details);
      }
      else if (! parameters.HasSomethingToRestore)
      {
        ReportNotRestoring (details, parameters);
      }

      return (check);
    }
    public void ReportNotRestoring (ProxyClientDetails details, ClientRestoreParameters parameters)
    {
      var noneStr = "Cannot";
      var reasonStr = "the last load was interrupted.";
      // The reason text is chosen in steps, and later checks overwrite earlier ones. The
      // interrupted-load wording survives only when there is data and it is not missing during
      // boot. Missing during boot forces Source to None, so coming from ShouldRestore that case
      // ends with "Will not ... missing USB drive".
      if (!parameters.HasSomethingToRestore)
      {
        reasonStr = "there is no data to restore.";
      }
      if (parameters.ZipDataIsMissingDuringBoot)
      {
        noneStr = "Will not";
        reasonStr = "it was located on a missing USB drive.";
      }
      var infoMsg = string.Format ("Not restoring data to client '{0}' as {1}",
                                   details.TagName, reasonStr);
      SeverityTraces.SystemEventTrace.TraceEvent (TraceEventType.Warning,
                                0, infoMsg);
      StatusBar.SendMessage (new WarningMsgEventArgs (noneStr + " restore the previous showfile as " + reasonStr, 15));
    }

    void ReportPreviousAttemptsFailed (ProxyClientDetails details)
    {
      string infoMsg;
      string statMsg;
      // The local server is limited only by the Restoring file, so its message speaks of one
      // failed attempt. Other clients name the cap, for example "last 3 attempts".
      if (IsLocalAudioServer (details))
      {
        infoMsg = string.Format ("Not restoring data to client '{0}' as the last attempt failed",
                                 details.TagName);
        statMsg = "Cannot restore the last showfile as the previous attempt failed";
      }
      else
      {
        infoMsg = string.Format ("Not restoring data to client '{0}' as the last {1} attempts failed or Audio Server failed to restore.",
                                 details.TagName, RestoreAttempts.MaxAttempts);
        statMsg = "Cannot restore the last showfile to this client as all previous attempts failed.";
      }
      SeverityTraces.SystemEventTrace.TraceEvent (TraceEventType.Warning,
                                0, infoMsg);
      StatusBar.SendMessage (new WarningMsgEventArgs (statMsg, 15));
    }

    public void RecordAttempt (ProxyClientDetails details)
    {
      if (IsLocalAudioServer (details))
      {
        localRestore.AllocateTemplate (restoringFilePath);
      }
      else
      {
        // Only non-local clients are counted; a third call for the same tag makes CanRetry false
        // until RecordSuccess resets the count.
        restoreAttempts.IncrementAttempts (details.TagName);
      }
    }

    public string DescribeAttempt (ProxyClientDetails details)
    {
      if (IsLocalAudioServer (details))
        return "single attempt";
      // After one RecordAttempt for a remote client this yields "attempt 1 of 3"; the count is
      // read after recording, so it includes the current attempt.
      return string.Format ("attempt {0} of {1}", restoreAttempts.GetAttempts (details.TagName),
                            RestoreAttempts.MaxAttempts, details.TagName);
    }

    public void RecordSuccess (ProxyClientDetails details)
    {
      if (IsLocalAudioServer (details))
      {
        localRestore.CheckAction (restoringFilePath);
      }
      else
      {
        // Resets the tag's count to zero so a later restore for it starts over at attempt 1.
        restoreAttempts.ResetAttempts (details.TagName);
      }
    }

    public void ClearRestoringFile ()
    {
      // A failed delete is logged and not rethrown. The file then stays, and CanRetry keeps
      // refusing every client.
      if (RestoringFileExists ())
        try
        {
          File.Delete (restoringFilePath);
        }
        catch (Exception ex)
        {
          trace.TraceEvent (TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", ex);
        }
    }

    bool IsLocalAudioServer (ProxyClientDetails details)
    {
      // Both tests must hold: the address must equal the server's RegisterReference, and the type
      // must be AudioServer.
      return details.IpAddress.Equals (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RegisterReference)
             && details.Type == ComponentType.AudioServer;
    }
    bool CanRetry (ProxyClientDetails details)
    {
      var isntLocal = ! RestoringFileExists ();
      if (IsLocalAudioServer (details))
        return isntLocal;
      // Example: with no Restoring file and a count of 2, 2 < 3 allows a retry; at a count of 3 it
      // is refused.
      return isntLocal && restoreAttempts.GetAttempts (details.TagName) < RestoreAttempts.MaxAttempts;
    }
    bool RestoringFileExists ()
    {
      return File.Exists (restoringFilePath);
    }
  }
}
