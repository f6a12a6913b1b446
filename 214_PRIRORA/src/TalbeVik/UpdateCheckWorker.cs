/*
 * Runs the HTTP update check and supplies the shared timeout and lifetime handling for update
 * workers. The base class owns one WebClient and a one-shot watchdog timer: starting a request
 * arms the timer for 10 seconds, progress re-arms it and completion stops it, all under one lock
 * and only while the worker is not disposed. Whichever of completion or timeout comes first calls
 * its virtual hook and then hands the worker back to the downloader for removal and disposal,
 * which turns the other path into a no-op. The check worker builds the query from the software
 * data, reads the reply by scanning text and reports exactly one result through its callback.
 */
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;
using PRIRORA.TalbeVik.SoftwareUpdate;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
  sealed class UpdateCheckWorker : UpdateCheckWorkerBase
  {
    static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("UpdateFileCheckWorker", SourceLevels.Information);
    readonly UpdateCheckCompletedCallback _UpdateCheckCompleted;

    public UpdateCheckWorker(SoftwareUpdateDownloader aSoftwareUpdateDownloader, SoftwareData aSoftwareData, UpdateCheckCompletedCallback aUpdateCheckCompleted) :
      base(aSoftwareUpdateDownloader)
    {
      // The request starts inside this constructor, so the callback must be stored before
      // DownloadStringAsync runs.
      _UpdateCheckCompleted = aUpdateCheckCompleted;

      // The os, product and version query values are URL escaped before concatenation.
      string serverURL = "https://api.vendor.example/software/latest?os=" + Uri.EscapeDataString(aSoftwareData.OS ?? string.Empty) + "&product=" +   Uri.EscapeDataString(aSoftwareData.Product ?? string.Empty) + "&version=" +  Uri.EscapeDataString(aSoftwareData.Version ?? string.Empty) +  "&guid=" +  aSoftwareData.ProductUserGuid; 

      // The Uri constructor throws if the built string is not a valid absolute URI, and then no
      // request is started.
      DownloadStringAsync(new Uri(serverURL));
    }

    UpdateCheckCompletedCallback UpdateCheckCompleted { get { return _UpdateCheckCompleted; } }

    /// <summary>
    /// Every outcome maps to one callback: cancellation, transport errors and malformed replies
    /// report BadRequest with a message and no file name, while a parsed status other than OK is
    /// passed through with the body as the error text.
    /// </summary>
    protected override void DownloadStringCompleted(DownloadStringCompletedEventArgs aResult)
    {
      if (aResult.Cancelled)
      {
        InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Request was cancelled.", string.Empty);
      }
      else if (aResult.Error != null)
      {
        InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, aResult.Error.Message, string.Empty);
      }
      else
      {
        string statusCodeString;
        string bodyString;
        if (!TryParseJson(aResult.Result, out statusCodeString, out bodyString))
        {
          InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse response.", string.Empty);
        }
        else if (String.IsNullOrEmpty(statusCodeString))
        {
          InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response status code found.", string.Empty);
        }
        else if (String.IsNullOrEmpty(bodyString))
        {
          InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response body found.", string.Empty);
        }
        else
        {
          HttpStatusCode statusCode;
          // Enum.TryParse accepts names as well as numbers, so both "200" and "OK" give OK, and a
          // number with no named member still parses and goes to the failure branch.
          if (!Enum.TryParse(statusCodeString, out statusCode))
          {
            InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse HTTP status code.", string.Empty);
          }
          else
          {
            if (statusCode == HttpStatusCode.OK)
            {
              // Success!
              InvokeUpdateCheckCompleted(HttpStatusCode.OK, string.Empty, bodyString);
            }
            else
            {
              // Failure...
              InvokeUpdateCheckCompleted(statusCode, bodyString, string.Empty);
            }
          }
        }
      }
    }

    /// <summary>
    /// Scans text instead of running a JSON parser: the status code runs up to the next comma after
    /// "statusCode":, and the body runs up to the last closing brace of the response. For
    /// {"statusCode": 200, "body": "x.zip"} this gives "200" and "x.zip".
    /// </summary>
    static bool TryParseJson(string aString, out string aStatusCode, out string aBodyString)
    {
      // On a false return both outputs are empty, except when the body step fails after the status
      // was found, where aStatusCode keeps that value; the caller ignores the outputs in that
      // case.
      aStatusCode = string.Empty;
      aBodyString = string.Empty;

      try
      {
        const string kStatusCodeHeader = "\"statusCode\":";

        // The key match ignores case, and only its first occurrence is used.
        int sIx = aString.IndexOf(kStatusCodeHeader, StringComparison.OrdinalIgnoreCase);
        if (sIx < 0)
        {
          return false;
        }

        sIx += kStatusCodeHeader.Length;

        // The status value must be followed by a comma, so a reply where statusCode is the last
        // member fails here.
        int eIx = aString.IndexOf(',', sIx);
        if (eIx < 0)
        {
          return false;
        }

        // Equal indexes mean the comma follows the colon directly and there is no status text.
        if (sIx >= eIx)
        {
          return false;
        }

        aStatusCode = aString.Substring(sIx, eIx - sIx).Trim();


        const string kBodyHeader = "\"body\":";

        // The body key is searched only after the status comma, so body must come after statusCode
        // in the reply.
        sIx = aString.IndexOf(kBodyHeader, eIx, StringComparison.OrdinalIgnoreCase);
        if (sIx < 0)
        {
          return false;
        }

        sIx += kBodyHeader.Length;

        // The body ends at the last '}', so a '}' inside the body value is kept; surrounding
        // quotes are trimmed but escape sequences stay as they are.
        eIx = aString.LastIndexOf('}');
        if (eIx < 0)
        {
          return false;
        }

        // If the last closing brace comes before the body value starts, there is no body text and
        // the parse fails.
        if (sIx >= eIx)
        {
          return false;
        }

        // Trim('"') strips every leading and trailing quote, not just one pair.
        aBodyString = aString.Substring(sIx, eIx - sIx).Trim().Trim('"');

        return true;
      }
      catch (Exception exception)
      {
        // A null response string also ends up here, through IndexOf, and is reported as a parse
        // failure.
        TraceSource.TraceEvent(TraceEventType.Error, "TryParseJson failed with {0}", exception);
        return false;
      }
    }

    /// <summary>
    /// Callback exceptions are traced and swallowed so they do not escape into the WebClient event
    /// handler, and the worker is still handed back to the downloader afterwards.
    /// </summary>
    void InvokeUpdateCheckCompleted(HttpStatusCode httpError, string errorString, string fileName)
    {
      try
      {
        UpdateCheckCompleted(new UpdateCheckCompletedData(httpError, errorString, fileName));
      }
      catch (Exception exception)
      {
        TraceSource.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", exception);
      }
    }

    /// <summary>
    /// Runs on the timer thread under the worker lock after the base has cancelled the request, and
    /// reports RequestTimeout.
    /// </summary>
    protected override void TimedOut()
    {
      try
      {
        UpdateCheckCompleted(new UpdateCheckCompletedData(HttpStatusCode.RequestTimeout, "Timed out waiting for data.", string.Empty));
      }
      catch (Exception exception)
      {
        TraceSource.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", exception);
      }
    }
  }

  abstract class UpdateCheckWorkerBase : IDisposable
  {
    /// <summary>
    /// Inactivity limit rather than a total limit: each start or progress event restarts the full
    /// 10 seconds, so a slow but steady download does not time out.
    /// </summary>
    const int CDownloadTimeoutInMilliSeconds = 10000;
    static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SoftwareUpdateWorker", SourceLevels.Information);
    readonly SoftwareUpdateDownloader _SoftwareUpdateDownloader;
    Timer _WatchdogTimer;
    WebClient _Client;
    readonly object _SyncObject = new object();
    volatile bool _Disposed;

    protected UpdateCheckWorkerBase(SoftwareUpdateDownloader aSoftwareUpdateDownloader)
    {
      _SoftwareUpdateDownloader = aSoftwareUpdateDownloader;

      // No due time is given, so the timer stays unarmed until Change is called.
      _WatchdogTimer = new Timer(WatchdogTimerTimedOut);
      _Client = new WebClient();

      _Client.DownloadStringCompleted += ClientDownloadStringCompleted;
      _Client.DownloadDataCompleted += ClientDownloadDataCompleted;
      _Client.DownloadProgressChanged += ClientDownloadProgressChanged;
    }

    SoftwareUpdateDownloader SoftwareUpdateDownloader => _SoftwareUpdateDownloader;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // The flag skips every call after the first; only managed resources are released.
      if (disposing && !_Disposed)
      {
        lock (_SyncObject)
        {
          _WatchdogTimer.Dispose(); _WatchdogTimer = null;
          _Client.Dispose(); _Client = null;

          _Disposed = true;
        }
      }
    }

    protected void DownloadStringAsync(Uri aAddress)
    {
      lock (_SyncObject)
      {
        if (!_Disposed)
        {
          // A due time of 10 seconds with period -1 makes the watchdog fire at most once.
          _WatchdogTimer.Change(CDownloadTimeoutInMilliSeconds, -1);
          _Client.DownloadStringAsync(aAddress);
        }
      }
    }

    protected void DownloadDataAsync(Uri aAddress)
    {
      lock (_SyncObject)
      {
        if (!_Disposed)
        {
          _WatchdogTimer.Change(CDownloadTimeoutInMilliSeconds, -1);
          _Client.DownloadDataAsync(aAddress);
        }
      }
    }

    protected virtual void DownloadStringCompleted(DownloadStringCompletedEventArgs aResult)
    {
    }

    protected virtual void OnDownloadDataCompleted(DownloadDataCompletedEventArgs aResult)
    {
    }

    protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs aResult)
    {
    }

    protected virtual void TimedOut()
    {
    }

    void ClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs result)
    {
      lock (_SyncObject)
      {
        if (!_Disposed)
        {
          // Stopping the watchdog before the hook keeps a slow callback from being followed by a
          // timeout report.
          _WatchdogTimer.Change(-1, -1);
          DownloadStringCompleted(result);
          // Disposal runs inside this lock, which the same thread can enter again; once _Disposed
          // is set, any later event or timer callback does nothing.
          SoftwareUpdateDownloader.CheckComponent(this);
        }
      }
    }

    void ClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs result)
    {
      lock (_SyncObject)
      {
        if (!_Disposed)
        {
          _WatchdogTimer.Change(-1, -1);
          OnDownloadDataCompleted(result);
          SoftwareUpdateDownloader.CheckComponent(this);
        }
      }
    }

    void ClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs result)
    {
      lock (_SyncObject)
      {
        if (!_Disposed)
        {
          _WatchdogTimer.Change(CDownloadTimeoutInMilliSeconds, -1);
          OnDownloadProgressChanged(result);
        }
      }
    }

    void WatchdogTimerTimedOut(object obj)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("SoftwareUpdateWorker.DownloadDataWatchdogTimerTimedOut");

        lock (_SyncObject)
        {
          if (!_Disposed)
          {
            // Any completion event the cancel causes later finds _Disposed set and does nothing,
            // so TimedOut is the only report.
            _Client.CancelAsync();
            TimedOut();
            SoftwareUpdateDownloader.CheckComponent(this);
          }
        }
      }
      catch (Exception exception)
      {
        TraceSource.TraceEvent(TraceEventType.Error, 0, string.Format(CultureInfo.CurrentCulture, "DownloadDataWatchdogTimerTimedOut failed with {0}", exception));
        // The exception is rethrown on the timer thread only when the process is set to end on
        // unhandled exceptions; otherwise it is just traced.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          throw;
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }
  }
}
