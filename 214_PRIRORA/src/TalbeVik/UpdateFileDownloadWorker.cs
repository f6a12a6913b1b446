/*
 * Downloads an update file by name and reports progress and the final bytes through two callbacks.
 * The request starts in the constructor and the base class drives the rest: progress events re-arm
 * its watchdog and reach OnDownloadProgressChanged, while completion or timeout each yield one
 * DownloadDataCompletedData. Success is reported only when the request was neither cancelled nor
 * failed. Callback exceptions are traced and not rethrown.
 */
using System;
using System.Diagnostics;
using System.Net;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.SoftwareUpdate;

namespace PRIRORA.TalbeVik
{
  sealed class UpdateFileDownloadWorker : UpdateCheckWorkerBase
  {
    static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("UpdateFileDownloadWorker", SourceLevels.Information);

    /// <summary>
    /// Highest percentage seen so far, so the progress sent to the caller never goes down.
    /// </summary>
    int _LastProgressPercentage;
    readonly DownloadProgressChangedCallback _DownloadProgressChanged;
    readonly DownloadDataCompletedCallback _DownloadDataCompleted;

    public UpdateFileDownloadWorker(SoftwareUpdateDownloader aSoftwareUpdateDownloader, string aFileName, DownloadProgressChangedCallback aDownloadProgressChanged, DownloadDataCompletedCallback aDownloadDataCompleted) :
      base(aSoftwareUpdateDownloader)
    {
      _LastProgressPercentage = 0;

      _DownloadProgressChanged = aDownloadProgressChanged;
      _DownloadDataCompleted = aDownloadDataCompleted;

      DownloadDataAsync(new Uri("https://softwareupdate.vendor.example/" + aFileName));
    }

    DownloadProgressChangedCallback DownloadProgressChanged { get { return _DownloadProgressChanged; } }
    DownloadDataCompletedCallback DownloadDataCompleted { get { return _DownloadDataCompleted; } }

    protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs aResult)
    {
      if (aResult.Cancelled)
      {
        // Failures pass an empty array rather than null, so Data on the result can still be read.
        InvokeDownloadDataCompleted(false, "Cancelled", Array.Empty<byte>());
      }
      else if (aResult.Error != null)
      {
        InvokeDownloadDataCompleted(false, aResult.Error.Message, Array.Empty<byte>());
      }
      else
      {
        InvokeDownloadDataCompleted(true, string.Empty, aResult.Result);
      }
    }

    void InvokeDownloadDataCompleted(bool succeeded, string errorString, byte[] data)
    {
      try
      {
        DownloadDataCompleted(new DownloadDataCompletedData(succeeded, errorString, data));
      }
      catch (Exception exception)
      {
        TraceSource.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", exception);
      }
    }

    protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs aResult)
    {
      try
      {
        // Example: events at 40 and then 35 both report 40.
        _LastProgressPercentage = Math.Max(_LastProgressPercentage, aResult.ProgressPercentage);

        DownloadProgressChanged(new DownloadProgressChangedData(_LastProgressPercentage));
      }
      catch (Exception exception)
      {
        TraceSource.TraceEvent(TraceEventType.Error, "DownloadProgressChanged invocation failed with {0}", exception);
      }
    }

    protected override void TimedOut()
    {
      try
      {
        // Sent after the base has cancelled the client; the completion event for that cancel finds
        // the worker disposed, so the caller gets this timeout result instead of "Cancelled".
        DownloadDataCompleted(new DownloadDataCompletedData(succeeded: false, errorString: "Timed out waiting for data.", data: new byte[0]));
      }
      catch (Exception exception)
      {
        TraceSource.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", exception);
      }
    }
  }
}
