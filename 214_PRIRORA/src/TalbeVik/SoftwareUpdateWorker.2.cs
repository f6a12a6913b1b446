/*
 * Runs asynchronous WebClient downloads under a one-shot watchdog timer. Each start, event handler
 * and timeout takes syncRoot and returns early once the object is disposed. Starting a download
 * arms the watchdog, progress rearms it, completion disarms it, and a timeout cancels the pending
 * request. Derived classes react through the On... hooks, and after completion or timeout the base
 * passes itself to the downloader's ChangeMemory. DialogContextSymbolSite starts a data download
 * in its constructor and reports progress and outcome through callbacks.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.SoftwareUpdate;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    abstract class ConditionTokenSymbolSite : IDisposable
    {
        /// <summary>
        /// Milliseconds without an event before the watchdog fires, i.e. 10 seconds.
        /// </summary>
        private const int WatchdogTimeout = 10000;
        private readonly object syncRoot = new object();
        private readonly SoftwareUpdateDownloader downloader;
        private Timer watchdogTimer;
        private WebClient webClient;
        /// <summary>
        /// Set under syncRoot; the start methods and callbacks check it inside the lock, so events
        /// arriving after Dispose do nothing.
        /// </summary>
        private bool timerDisposed;

        protected ConditionTokenSymbolSite(SoftwareUpdateDownloader downloader)
        {
            this.downloader = downloader;
            // Created without a due time, so it does not fire until a download arms it.
            watchdogTimer = new Timer(WatchdogTimerTimedOut);
            webClient = new WebClient();
            
            // Handlers are attached before any download can start, so no completion event is
            // missed.
            webClient.DownloadStringCompleted += WebClientDownloadStringCompleted;
            webClient.DownloadDataCompleted += WebClientDownloadDataCompleted;
            webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SoftwareUpdateWorker", SourceLevels.Information);

        private SoftwareUpdateDownloader SoftwareUpdateDownloader { get { return downloader; } }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only explicit disposal releases the timer and client; calls made after the flag is
            // set return here.
            if (!disposing || timerDisposed) return;
            lock (syncRoot)
            {
                watchdogTimer.Dispose();
                watchdogTimer = null;
                webClient.Dispose();
                webClient = null;
                timerDisposed = true;
            }
        }

        protected void StartDownloadString(Uri uri)
        {
            lock (syncRoot)
            {
                if (timerDisposed) return;
                // One-shot: due in WatchdogTimeout, with -1 as the period so it never repeats.
                watchdogTimer.Change(WatchdogTimeout, -1);
                webClient.DownloadStringAsync(uri);
            }
        }

        protected void StartDownloadData(Uri uri)
        {
            lock (syncRoot)
            {
                if (timerDisposed) return;
                watchdogTimer.Change(WatchdogTimeout, -1);
                webClient.DownloadDataAsync(uri);
            }
        }

        protected virtual void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
        }

        protected virtual void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
        }

        protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
        }

        protected virtual void OnTimedOut()
        {
        }

        private void WebClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            lock (syncRoot)
            {
                if (timerDisposed) return;
                // -1 stops the watchdog before the hook runs, so a slow hook cannot trigger a
                // timeout; the downloader is told last.
                watchdogTimer.Change(-1, -1);
                OnDownloadStringCompleted(e);
                SoftwareUpdateDownloader.ChangeMemory(this);
            }
        }

        private void WebClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            lock (syncRoot)
            {
                if (timerDisposed) return;
                watchdogTimer.Change(-1, -1);
                OnDownloadDataCompleted(e);
                SoftwareUpdateDownloader.ChangeMemory(this);
            }
        }

        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (syncRoot)
            {
                if (timerDisposed) return;
                // Each progress event rearms the watchdog, so the timeout measures time without
                // progress rather than total download time.
                watchdogTimer.Change(WatchdogTimeout, -1);
                OnDownloadProgressChanged(e);
            }
        }

        private void WatchdogTimerTimedOut(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SoftwareUpdateWorker.DownloadDataWatchdogTimerTimedOut");
                lock (syncRoot)
                {
                    if (timerDisposed) return;
                    // Cancels the pending request and runs the derived timeout hook, then informs
                    // the downloader just as completion does.
                    webClient.CancelAsync();
                    OnTimedOut();
                    SoftwareUpdateDownloader.ChangeMemory(this);
                }
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    string.Format("DownloadDataWatchdogTimerTimedOut failed with {0}", error));
                // Exceptions are only logged unless the process is set to terminate on unhandled
                // exceptions, in which case the exception is rethrown.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                // Clears the debug name set at entry, even on early return or error.
                ThreadManager.ClearDebugName();
            }
        }
    }

    /// <summary>
    /// Downloads one update file and forwards progress and outcome to the two callbacks; exceptions
    /// from the callbacks are logged and not rethrown.
    /// </summary>
    sealed class DialogContextSymbolSite : ConditionTokenSymbolSite
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("UpdateFileDownloadWorker", SourceLevels.Information);
        private int progressPercentage;
        private readonly DownloadProgressChangedCallback downloadProgressChanged;
        private readonly DownloadDataCompletedCallback downloadDataCompleted;

        public DialogContextSymbolSite(SoftwareUpdateDownloader downloader, string updateFilePath, DownloadProgressChangedCallback downloadProgressChanged, DownloadDataCompletedCallback downloadDataCompleted) : base(downloader)
        {
            progressPercentage = 0;
            this.downloadProgressChanged = downloadProgressChanged;
            // Callbacks are stored before the download starts because its events can arrive as
            // soon as it begins.
            this.downloadDataCompleted = downloadDataCompleted;

            StartDownloadData(new Uri("https://softwareupdate.updates.example/" + updateFilePath));
        }

     
        private DownloadProgressChangedCallback DownloadProgressChanged { get { return downloadProgressChanged; } }
        private DownloadDataCompletedCallback DownloadDataCompleted { get { return downloadDataCompleted; } }

        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            // Cancelled is checked before Error, and both failures pass an empty byte array.
            if (e.Cancelled)
            {
                InvokeDownloadDataCompleted(false, @"Cancelled", Array.Empty<byte>());
                return;
            }
            if (e.Error != null)
            {
                InvokeDownloadDataCompleted(false, e.Error.Message, Array.Empty<byte>());
                return;
            }
            // Result is read only on success, since reading it after a cancel or error throws.
            InvokeDownloadDataCompleted(true, string.Empty, e.Result);
        }

        private void InvokeDownloadDataCompleted(bool success, string message, byte[] data)
        {
            try
            {
                DownloadDataCompleted(new DownloadDataCompletedData(success, message, data));
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", error);
            }
        }

        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Keeps the reported percentage from going backward: events of 40 then 35 both
                // report 40.
                progressPercentage = Math.Max(progressPercentage, e.ProgressPercentage);
                DownloadProgressChanged(new DownloadProgressChangedData(progressPercentage));
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, "DownloadProgressChanged invocation failed with {0}", error);
            }
        }

        protected override void OnTimedOut()
        {
            try
            {
                // A timeout reports failure with empty data through the same completion callback.
                DownloadDataCompleted(new DownloadDataCompletedData(false, "Timed out waiting for data.", Array.Empty<byte>()));
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", error);
            }
        }
    }
}
