using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.SoftwareUpdate;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Base class for workers that download data from the software update server with a watchdog timeout.
    /// </summary>
    internal abstract class SoftwareUpdateWorker : IDisposable
    {
        /// <summary>
        /// How long to wait, in milliseconds, for data to arrive before giving up.
        /// </summary>
        private const int DownloadTimeoutMilliseconds = 10000;

        /// <summary>
        /// The TraceSource instance.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SoftwareUpdateWorker", SourceLevels.Information);

        /// <summary>
        /// The parent SoftwareUpdateDownloader instance.
        /// </summary>
        private readonly SoftwareUpdateDownloader downloader;

        /// <summary>
        /// The DownloadData watchdog timeout timer.
        /// </summary>
        private Timer watchdogTimer;

        /// <summary>
        /// The WebClient used to interact with the software update server.
        /// </summary>
        private WebClient webClient;

        /// <summary>
        /// true if Dispose.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Synchronization lock object.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareUpdateWorker"/> class.
        /// </summary>
        /// <param name="downloader">The parent SoftwareUpdateDownloader.</param>
        protected SoftwareUpdateWorker(SoftwareUpdateDownloader downloader)
        {
            this.downloader = downloader;
            // The timer is created unarmed and only starts when a download begins.
            watchdogTimer = new Timer(DownloadDataWatchdogTimerTimedOut);
            webClient = new WebClient();
            // All three handlers are attached before any download starts, so no completion or
            // progress event can be missed.
            webClient.DownloadStringCompleted += WebClientDownloadStringCompleted;
            webClient.DownloadDataCompleted += WebClientDownloadDataCompleted;
            webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
        }

        /// <summary>
        /// Gets the parent SoftwareUpdateDownloader.
        /// </summary>
        /// <value>The parent SoftwareUpdateDownloader.</value>
        private SoftwareUpdateDownloader SoftwareUpdateDownloader
        {
            get { return downloader; }
        }

        /// <summary>
        /// Perform application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Perform application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">If true releasing all resources, otherwise only unmanaged.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are harmless because the disposed flag is set inside the lock and
            // checked first.
            if (disposing && !disposed)
            {
                // The lock stops a WebClient callback or the watchdog from using the timer or
                // client while they are being torn down.
                lock (syncRoot)
                {
                    watchdogTimer.Dispose();
                    watchdogTimer = null;
                    webClient.Dispose();
                    webClient = null;
                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Asynchronously downloads a string from the specified URI.
        /// </summary>
        /// <param name="uri">The URI to query.</param>
        protected void DownloadStringAsync(Uri uri)
        {
            // Every entry point checks disposed under syncRoot because the fields are nulled on
            // dispose.
            lock (syncRoot)
            {
                if (!disposed)
                {
                    // One-shot watchdog: fires once after 10 seconds, with no repeat period.
                    watchdogTimer.Change(DownloadTimeoutMilliseconds, -1);
                    webClient.DownloadStringAsync(uri);
                }
            }
        }

        /// <summary>
        /// Asynchronously downloads data from the specified URI.
        /// </summary>
        /// <param name="uri">The URI to query.</param>
        protected void DownloadDataAsync(Uri uri)
        {
            lock (syncRoot)
            {
                if (!disposed)
                {
                    watchdogTimer.Change(DownloadTimeoutMilliseconds, -1);
                    webClient.DownloadDataAsync(uri);
                }
            }
        }

        /// <summary>
        /// Invoked when the asynchronous download string operation has completed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            // Override me!
        }

        /// <summary>
        /// Invoked when the asynchronous download data operation has completed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            // Override me!
        }

        /// <summary>
        /// Invoked when an asynchronous download data progress has changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            // Override me!
        }

        /// <summary>
        /// Invoked when the watchdog timer elapses.
        /// </summary>
        protected virtual void OnTimedOut()
        {
            // Override me!
        }

        /// <summary>
        /// Invoked when the asynchronous download string operation has completed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void WebClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            lock (syncRoot)
            {
                if (!disposed)
                {
                    // The watchdog is stopped before the subclass handler runs, so a slow handler
                    // cannot also trigger a timeout.
                    watchdogTimer.Change(-1, -1);
                    OnDownloadStringCompleted(e);
                    // Runs while syncRoot is held, so anything this call does to the worker (such
                    // as Dispose) runs under the same lock.
                    SoftwareUpdateDownloader.ShowNetwork(this); // remove self, result has been handled, all being well
                }
            }
        }

        /// <summary>
        /// Invoked when the asynchronous download data operation has completed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void WebClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            lock (syncRoot)
            {
                if (!disposed)
                {
                    // The watchdog is stopped before the subclass handler runs, so a slow handler
                    // cannot also trigger a timeout.
                    watchdogTimer.Change(-1, -1);
                    OnDownloadDataCompleted(e);
                    SoftwareUpdateDownloader.ShowNetwork(this); // remove self, result has been handled, all being well
                }
            }
        }

        /// <summary>
        /// Invoked when an asynchronous download data progress has changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress events and the watchdog share this lock, so a timeout cannot run in the
            // middle of a progress update.
            lock (syncRoot)
            {
                if (!disposed)
                {
                    // We've received some data from the server - restart our watchdog timer
                    watchdogTimer.Change(DownloadTimeoutMilliseconds, -1);
                    OnDownloadProgressChanged(e);
                }
            }
        }

        /// <summary>
        /// Called when the watchdog timer times out as we are not receiving data from the update server in a timely manner.
        /// </summary>
        /// <param name="state">Timer state object is ignored.</param>
        private void DownloadDataWatchdogTimerTimedOut(object state)
        {
            try
            {
                // Runs on a thread-pool thread, so it is named for diagnostics and the name is
                // cleared in finally.
                ThreadManager.AddAndSetDebugName("SoftwareUpdateWorker.DownloadDataWatchdogTimerTimedOut");
                lock (syncRoot)
                {
                    if (!disposed)
                    {
                        // Cancelling makes WebClient later raise its completed event with
                        // Cancelled set; that handler still runs its full path if the worker has
                        // not been disposed by then.
                        webClient.CancelAsync();
                        OnTimedOut();
                        SoftwareUpdateDownloader.ShowNetwork(this); // remove self, result has been handled, all being well
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, string.Format("DownloadDataWatchdogTimerTimedOut failed with {0}", ex));
                // Exceptions are rethrown only when the process is configured to terminate on
                // unhandled exceptions; otherwise they are logged and swallowed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
