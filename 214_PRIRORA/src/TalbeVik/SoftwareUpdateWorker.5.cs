using System;
using System.Net;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.SoftwareUpdate;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// A base class template class for the specific download workers.
    /// </summary>
    internal abstract class SoftwareUpdateWorker : IDisposable
    {
        /// <summary>
        /// No traffic timeout. Packets are never received from the server.
        /// </summary>
        private const int NoTrafficTimeout = 10000;

        /// <summary>
        /// The software update.
        /// </summary>
        private readonly SoftwareUpdateDownloader softwareUpdate;

        /// <summary>
        /// Watchdog timer.
        /// </summary>
        private Timer watchdogTimer;

        /// <summary>
        /// The web client.
        /// </summary>
        private WebClient webClient;

        /// <summary>
        /// Has the object been disposed of?
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Object for locking.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Constructor.
        /// </summary>
        protected SoftwareUpdateWorker(SoftwareUpdateDownloader softwareUpdate)
        {
            this.softwareUpdate = softwareUpdate;
            // The timer is created stopped; it only starts counting when a download begins.
            this.watchdogTimer = new Timer(this.WatchdogTimerTimedOut);
            this.webClient = new WebClient();
            // All three handlers are attached before any request starts, so no completion or
            // progress event can be missed.
            this.webClient.DownloadStringCompleted += this.WebClientDownloadStringCompleted;
            this.webClient.DownloadDataCompleted += this.WebClientDownloadDataCompleted;
            this.webClient.DownloadProgressChanged += this.WebClientDownloadProgressChanged;
        }

        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SoftwareUpdateWorker", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// The software update.
        /// </summary>
        private SoftwareUpdateDownloader SoftwareUpdateDownloader => this.softwareUpdate;

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call, or a finaliser-path call, does nothing.
            if (!disposing || this.disposed)
            {
                return;
            }

            // Taken under the lock so no callback can use the timer or client while they are being
            // torn down.
            lock (this.syncObject)
            {
                this.watchdogTimer.Dispose();
                this.watchdogTimer = null;
                this.webClient.Dispose();
                this.webClient = null;
                this.disposed = true;
            }
        }

        /// <summary>
        /// Download data from the server.
        /// </summary>
        protected void StartStringDownload(Uri address)
        {
            lock (this.syncObject)
            {
                if (!this.disposed)
                {
                    // Arms a one-shot 10 second watchdog; the period of -1 means it never repeats
                    // on its own.
                    this.watchdogTimer.Change(NoTrafficTimeout, -1);
                    this.webClient.DownloadStringAsync(address);
                }
            }
        }

        /// <summary>
        /// Download data from the server.
        /// </summary>
        protected void StartDataDownload(Uri address)
        {
            lock (this.syncObject)
            {
                if (!this.disposed)
                {
                    // Same one-shot watchdog as the string download; progress events push it back.
                    this.watchdogTimer.Change(NoTrafficTimeout, -1);
                    this.webClient.DownloadDataAsync(address);
                }
            }
        }

        /// <summary>
        /// Handle a string download event.
        /// </summary>
        protected virtual void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Handle a data download event.
        /// </summary>
        protected virtual void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Handle a download progress events.
        /// </summary>
        protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handle a website timeout. No traffic received from the server.
        /// </summary>
        protected virtual void OnTimeout()
        {
        }

        /// <summary>
        /// Handle a string download event.
        /// </summary>
        private void WebClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            lock (this.syncObject)
            {
                if (!this.disposed)
                {
                    // Stops the watchdog first so a timeout cannot be reported after the result.
                    this.watchdogTimer.Change(-1, -1);
                    this.OnDownloadStringCompleted(e);
                    // The downloader is told after the subclass has reported, once per finished
                    // request.
                    this.SoftwareUpdateDownloader.ShowDomain(this);
                }
            }
        }

        /// <summary>
        /// Handle a data download event.
        /// </summary>
        private void WebClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            lock (this.syncObject)
            {
                if (!this.disposed)
                {
                    // Stops the watchdog before reporting, as for string downloads.
                    this.watchdogTimer.Change(-1, -1);
                    this.OnDownloadDataCompleted(e);
                    this.SoftwareUpdateDownloader.ShowDomain(this);
                }
            }
        }

        /// <summary>
        /// Handle a download progress event.
        /// </summary>
        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (this.syncObject)
            {
                if (!this.disposed)
                {
                    // Each progress event restarts the 10 second window, so only a silent server
                    // times out, not a slow one.
                    this.watchdogTimer.Change(NoTrafficTimeout, -1);
                    this.OnDownloadProgressChanged(e);
                }
            }
        }

        /// <summary>
        /// No traffic timeout. Packets are never received from the server.
        /// </summary>
        private void WatchdogTimerTimedOut(object state)
        {
            try
            {
                // Runs on a thread-pool timer thread, so it is named for diagnostics and cleared
                // in finally.
                ThreadManager.AddAndSetDebugName("SoftwareUpdateWorker.DownloadDataWatchdogTimerTimedOut");

                lock (this.syncObject)
                {
                    if (!this.disposed)
                    {
                        // Cancelling raises a completed event with Cancelled set; the subclass may
                        // then report twice, once as timeout and once as cancelled.
                        this.webClient.CancelAsync();
                        this.OnTimeout();
                        this.SoftwareUpdateDownloader.ShowDomain(this);
                    }
                }
            }
            catch (Exception e)
            {
                ((System.Diagnostics.TraceSource)TraceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"DownloadDataWatchdogTimerTimedOut failed with {e}");
                // The error is always logged; it is rethrown only when unhandled exceptions are
                // set to end the process.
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
