/*
 * Base for one-shot web downloads that pairs a WebClient with a watchdog timer and reports
 * outcomes to subclasses through virtual hooks. A subclass calls StartDownloadString or
 * StartDownloadData, which arms a 10-second one-shot timer. Each progress event re-arms it, so the
 * limit applies to silence between events, not to the whole download. Completion stops the timer,
 * runs the matching hook, then calls DisconnectImage on the owning downloader; a timeout cancels
 * the request, runs OnWatchdogTimedOut, and calls DisconnectImage too. Every handler and Dispose
 * take the same lock and check the disposed flag.
 */
namespace PRIRORA.TalbeVik
{
    #region Using Statements
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Threading;
    using PRIRORA;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.SoftwareUpdate;
    using PRIRORA.UtilsLib;
    #endregion

    internal abstract class SoftwareUpdateWorker : IDisposable
    {
        #region Constants
        private const int WatchdogTimeoutMilliseconds = 10000;
        #endregion

        #region Fields
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SoftwareUpdateWorker", SourceLevels.Information);
        private readonly SoftwareUpdateDownloader softwareUpdateDownloader;
        private readonly object lockObject = new object();
        private Timer watchdogTimer;
        private WebClient webClient;
        private bool disposed;
        #endregion

        #region Constructors
        protected SoftwareUpdateWorker(SoftwareUpdateDownloader softwareUpdateDownloader)
        {
            this.softwareUpdateDownloader = softwareUpdateDownloader;

            // Created without a due time, so the timer stays idle until a Start method arms it.
            this.watchdogTimer = new Timer(this.DownloadDataWatchdogTimerTimedOut);

            this.webClient = new WebClient();
            this.webClient.DownloadStringCompleted += this.WebClientDownloadStringCompleted;
            this.webClient.DownloadDataCompleted += this.WebClientDownloadDataCompleted;
            this.webClient.DownloadProgressChanged += this.WebClientDownloadProgressChanged;
        }
        #endregion
        #region Properties
        private SoftwareUpdateDownloader SoftwareUpdateDownloader => this.softwareUpdateDownloader;
        #endregion

        #region Methods
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Releases only for an explicit Dispose; with disposing false nothing happens. The lock
        /// keeps disposal from running in the middle of an event handler or the watchdog callback,
        /// and the handlers return early once disposed is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!this.disposed)
                {
                    lock (this.lockObject)
                    {
                        this.watchdogTimer?.Dispose();
                        this.watchdogTimer = null;

                        this.webClient?.Dispose();
                        this.webClient = null;

                        this.disposed = true;
                    }
                }
            }
        }

        protected void StartDownloadString(Uri uri)
        {
            lock (this.lockObject)
            {
                if (!this.disposed)
                {
                    // Due time 10000 ms with period -1 fires the watchdog once. It is armed before
                    // the request starts, so a request that never reports anything still times
                    // out.
                    this.watchdogTimer.Change(WatchdogTimeoutMilliseconds, -1);
                    this.webClient.DownloadStringAsync(uri);
                }
            }
        }

        protected void StartDownloadData(Uri uri)
        {
            lock (this.lockObject)
            {
                if (!this.disposed)
                {
                    this.watchdogTimer.Change(WatchdogTimeoutMilliseconds, -1);
                    this.webClient.DownloadDataAsync(uri);
                }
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
        protected virtual void OnWatchdogTimedOut()
        {
        }

        private void WebClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            lock (this.lockObject)
            {
                if (!this.disposed)
                {
                    // Disarms the watchdog before the hook runs, so a slow hook cannot raise a
                    // timeout for a finished download. DisconnectImage comes after the hook and is
                    // skipped if the hook throws.
                    this.watchdogTimer.Change(-1, -1);
                    this.OnDownloadStringCompleted(e);
                    this.SoftwareUpdateDownloader.DisconnectImage(this);
                }
            }
        }

        private void WebClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            lock (this.lockObject)
            {
                if (!this.disposed)
                {
                    this.watchdogTimer.Change(-1, -1);
                    this.OnDownloadDataCompleted(e);
                    this.SoftwareUpdateDownloader.DisconnectImage(this);
                }
            }
        }

        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (this.lockObject)
            {
                if (!this.disposed)
                {
                    // Each progress event restarts the full 10 seconds.
                    this.watchdogTimer.Change(WatchdogTimeoutMilliseconds, -1);

                    this.OnDownloadProgressChanged(e);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires. Exceptions are logged and rethrown
        /// only when ProcessUtil.UnhandledExceptionsTerminateProcess is set.
        /// </summary>
        private void DownloadDataWatchdogTimerTimedOut(object state)
        {
            try
            {

                ThreadManager.AddAndSetDebugName("SoftwareUpdateWorker.DownloadDataWatchdogTimerTimedOut");

                lock (this.lockObject)
                {
                    if (!this.disposed)
                    {
                        // Cancels the pending request before the timeout is reported and the
                        // worker is disconnected.
                        this.webClient.CancelAsync();
                        this.OnWatchdogTimedOut();
                        this.SoftwareUpdateDownloader.DisconnectImage(this);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"DownloadDataWatchdogTimerTimedOut failed with {e}");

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
        #endregion
    }
}
