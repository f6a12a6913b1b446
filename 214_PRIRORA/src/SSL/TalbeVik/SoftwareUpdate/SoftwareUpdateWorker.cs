// ReSharper disable once CheckNamespace
namespace SSL.TalbeVik.SoftwareUpdate
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Threading;
    using PRIRORA.Severity;
    using UtilsLib;

    /// <summary>
    /// A class that asynchronously performs Web operations to get and download software updates.
    /// </summary>
    internal abstract class SoftwareUpdateWorker : IDisposable
    {
        /// <summary>
        /// The watchdog is one-shot and is rearmed on every start and every progress event, so it
        /// fires only after 10 seconds with no word from the request.
        /// </summary>
        private const int WatchdogTimeoutMs = 10000;  // Timeout value in millisecond if download doesn't complete

        /// <summary>
        /// Serializes the start methods, the three WebClient handlers, the watchdog callback and
        /// the locked part of Dispose, so the disposed check and the use of the timer and client
        /// cannot interleave with their release.
        /// </summary>
        private readonly object syncLock = new object();

        private readonly SoftwareUpdateDownloader downloader;

        private System.Threading.Timer? watchdogTimer;

        private System.Net.WebClient? webClient;

        private bool disposed;

        protected SoftwareUpdateWorker(SoftwareUpdateDownloader downloader)
        {
            this.downloader = downloader;

            // A Timer built with only a callback stays dormant until Change gives it a due time,
            // so nothing fires before a download starts.
            this.watchdogTimer = new System.Threading.Timer(this.DownloadDataWatchdogTimerTimedOut);

            this.webClient = new WebClient();
            // Each WebClient event goes to a private handler that checks disposal under the lock
            // and then calls the matching virtual hook.
            this.webClient.DownloadStringCompleted += this.WebClientDownloadStringCompleted;
            this.webClient.DownloadDataCompleted += this.WebClientDownloadDataCompleted;
            this.webClient.DownloadProgressChanged += this.WebClientDownloadProgressChanged;
        }

        private static readonly SeverityTraceSource Log =
            new("SoftwareUpdateWorker", SourceLevels.Information);

        private SoftwareUpdateDownloader SoftwareUpdateDownloader => this.downloader;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose(false) does nothing, and once disposed is set, later calls return here.
            if (!disposing || this.disposed)
            {
                return;
            }

            // Taking the lock lets a handler already inside it finish before the timer and client
            // are released; handlers that run later see disposed and return.
            lock (this.syncLock)
            {
                // Clean-up any remaining resource
                if (this.watchdogTimer is not null)
                {
                    this.watchdogTimer.Dispose();
                    this.watchdogTimer = null;
                }

                if (this.webClient is not null)
                {
                    this.webClient.Dispose();
                    this.webClient = null;
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Does nothing once disposed; otherwise arms the watchdog and starts the request, whose
        /// result arrives through WebClientDownloadStringCompleted or the watchdog.
        /// </summary>
        protected void StartDownloadString(Uri address)
        {
            lock (this.syncLock)
            {
                if (this.disposed)
                {
                    return;
                }

                // Timeout.Infinite as the period makes the timer fire once rather than repeat.
                this.watchdogTimer!.Change(WatchdogTimeoutMs, Timeout.Infinite);
                this.webClient!.DownloadStringAsync(address);
            }
        }

        protected void StartDownloadData(Uri address)
        {
            lock (this.syncLock)
            {
                if (this.disposed)
                {
                    return;
                }

                this.watchdogTimer!.Change(WatchdogTimeoutMs, Timeout.Infinite);
                this.webClient!.DownloadDataAsync(address);
            }
        }

        /// <summary>
        /// Empty by default; the base calls ProcessFile after this hook, after
        /// OnDownloadDataCompleted and after OnDownloadTimedOut, but not after
        /// OnDownloadProgressChanged.
        /// </summary>
        protected virtual void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
        }

        protected virtual void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
        }

        protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
        }

        protected virtual void OnDownloadTimedOut()
        {
        }

        private void WebClientDownloadStringCompleted(object? sender, DownloadStringCompletedEventArgs e)
        {
            lock (this.syncLock)
            {
                if (this.disposed)
                {
                    return;
                }

                // Disarms the watchdog so a finished request does not also get a timeout.
                this.watchdogTimer!.Change(Timeout.Infinite, Timeout.Infinite);
                this.OnDownloadStringCompleted(e);
                this.SoftwareUpdateDownloader.ProcessFile(this);
            }
        }

        private void WebClientDownloadDataCompleted(object? sender, DownloadDataCompletedEventArgs e)
        {
            lock (this.syncLock)
            {
                if (this.disposed)
                {
                    return;
                }

                this.watchdogTimer!.Change(Timeout.Infinite, Timeout.Infinite);
                this.OnDownloadDataCompleted(e);
                this.SoftwareUpdateDownloader.ProcessFile(this);
            }
        }

        private void WebClientDownloadProgressChanged(object? sender, DownloadProgressChangedEventArgs e)
        {
            lock (this.syncLock)
            {
                if (this.disposed)
                {
                    return;
                }

                // Rearming here makes the limit measure silence between events, not total time: a
                // download reporting every 5 seconds for a minute never times out.
                this.watchdogTimer!.Change(WatchdogTimeoutMs, Timeout.Infinite);

                this.OnDownloadProgressChanged(e);
            }
        }

        /// <summary>
        /// Runs on a timer thread. It cancels the request, reports the timeout through the hook and
        /// then hands the worker to the downloader, all under the lock.
        /// </summary>
        private void DownloadDataWatchdogTimerTimedOut(object? state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SoftwareUpdateWorker.DownloadDataWatchdogTimerTimedOut");

                lock (this.syncLock)
                {
                    if (this.disposed)
                    {
                        return;
                    }

                    this.webClient!.CancelAsync();
                    this.OnDownloadTimedOut();
                    this.SoftwareUpdateDownloader.ProcessFile(this);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown only when ProcessUtil says unhandled exceptions
                // should end the process; otherwise they are swallowed here.
                Log.TraceEvent(TraceEventType.Error, 0,
                    $"DownloadDataWatchdogTimerTimedOut failed with {ex}");

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // Runs on every exit, including the early return for a disposed worker.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
