namespace PRIRORA.TalbeVik
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Threading;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.SoftwareUpdate;
    using PRIRORA.UtilsLib;

    #endregion Using Directives

    /// <summary>
    ///     A SoftwareUpdateWorker is a base class for objects that need to do an
    ///     asynchronous web request and hook into the life cycle of
    ///     SoftwareUpdateDownloader. There are currently only two uses for
    ///     this: checking for updates and downloading a software update.
    /// </summary>
    internal abstract class SoftwareUpdateWorker : IDisposable
    {
        #region Constructors

        /// <summary>
        ///     Constructor hooks up things.
        /// </summary>
        /// <param name="downloader"></param>
        protected SoftwareUpdateWorker(SoftwareUpdateDownloader downloader)
        {
            // The timer is created without a due time, so it stays idle until a Start method arms
            // it.
            _downloader = downloader;
            _watchdogTimer = new Timer(DownloadDataWatchdogTimerTimedOut);
            _webClient = new WebClient();
            _webClient.DownloadStringCompleted += WebClientDownloadStringCompleted;
            _webClient.DownloadDataCompleted += WebClientDownloadDataCompleted;
            _webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        ///     Gets the SoftwareUpdateDownloader object that created this object
        /// </summary>
        private SoftwareUpdateDownloader SoftwareUpdateDownloader
        {
            get
            {
                return _downloader;
            }
        }

        #endregion Properties

        #region Fields
        /// <summary>
        ///  Mutexing over this object prevents scenarios that can happen if
        ///  programmatically cancel the request.  There can be a thread-unsafe
        ///  race-condition where the thread with the delegate that does the
        ///  cancellation and the worker thread presently blocking on a Dispose()
        ///  can collide.  This is mini-Critical Section implementation using managed code ot
        ///  avoid the Interlocked methods which can be hard to "get right" I've noticed.
        ///  This is still thread safe since the delegate and code using the Dispose() are
        ///  in the same thread as SoftwareUpdatedownloader presently ...
       /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The watchdog is one-shot, in milliseconds. Each progress event re-arms it, so it limits
        /// 10 seconds without activity, not the total download time.
        /// </summary>
        private const int WatchdogTimeout = 10000;

        private readonly SoftwareUpdateDownloader _downloader;

        private Timer _watchdogTimer;

        private WebClient _webClient;

        private bool _disposed;

        #endregion Fields

        #region Trace

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SoftwareUpdateWorker",
            SourceLevels.Information);

        #endregion Trace

        #region Operations

        /// <summary>
        ///     Dispose is rather irritating as there are many objects in WebClient
        /// that have Dispose methods.  This a has to call each of those Dispose methods to make sure that the
        /// whole object is cleaned up since there isn't a system.IDisposable interface or the methods are
        /// overloaded to trip the COM interop detection when I do the interface.
        /// </summary>
        public void Dispose()
        {
            // Release unmanaged resources.
            // If disposing equals true, dispose all managed resources.
            Dispose( /* Not a finalizer, so we are disposing - */ true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Dispose method for derived classes to override
        /// </summary>
        /// <param name="disposing">True when called from Dispose(), false otherwise</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose() releases resources; a false call does nothing. Setting
            // the flag inside the lock makes every handler that takes the lock afterwards see it
            // and skip.
            if (disposing && !_disposed)
            {
                lock (_lock)
                {
                    _watchdogTimer.Dispose();
                    _watchdogTimer = null;
                    _webClient.Dispose();
                    _webClient = null;
                    _disposed = true;
                }
            }
        }

        /// <summary>
        ///     Initiate an asynchronous HTTP request for download
        /// of a string to the specified URI.
        /// </summary>
        /// <param name="uri">URI to send HTTP request to</param>
        protected void StartDownloadString(Uri uri)
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    // The watchdog is armed before the request starts, so a request that never
                    // raises any event still times out.
                    _watchdogTimer.Change(WatchdogTimeout, -1);
                    _webClient.DownloadStringAsync(uri);
                }
            }
        }

        /// <summary>
        ///     Initiate an asynchronous HTTP request for download of
        /// the a stream of data to the specified URI.
        /// </summary>
        /// <param name="uri">URI to send HTTP request to</param>
        protected void StartDownloadData(Uri uri)
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    // Same arming order as the string request: timer first, then the request.
                    _watchdogTimer.Change(WatchdogTimeout, -1);
                    _webClient.DownloadDataAsync(uri);
                }
            }
        }

        /// <summary>
        ///     Process the results of an asynchronous string download request.
        ///     You must override this in derived classes to do something useful.
        /// </summary>
        /// <param name="e">DownloadStringCompleteEventArgs object</param>
        protected virtual void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            /* base class does nothing, for derived classes to override */
        }

        /// <summary>
        ///     Process the results of an asynchronous data download request.
        ///     You must override this in derived classes to do something useful.
        /// </summary>
        /// <param name="e">DownloadDataCompleteEventArgs object</param>
        protected virtual void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            /* base class does nothing, for derived classes to override */
        }

        /// <summary>
        ///     Called each time data is downloaded.  This is used to mediate
        /// data flow in the UI to give the appearance of an incrementing
        /// progress counter
        /// </summary>
        /// <param name="e">DownloadProgressChangedEventArgs</param>
        protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            /* base class does nothing, for derived classes to override */
        }

        /// <summary>
        ///     This notifies the owner of the HTTP activity that we timed out while
        ///     otherwise waiting on the HTTP result.  This is implemented in the derived
        ///     HTTP activity wrapper objects.
        /// </summary>
        protected virtual void OnTimedOut()
        {
            /* base class does nothing, for derived classes to override */
        }

        /// <summary>
        ///     Notification that an asynchronous string downloaded has completed.
        /// If the download was successful, invoke the user-supplied callback
        /// method passing it data and status information.
        /// </summary>
        /// <param name="sender">Source of event (not used in this method)</param>
        /// <param name="e">Results of asynchronous download</param>
        private void WebClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    // Stop the watchdog before the derived handler runs, so a slow handler cannot
                    // also trigger a timeout.
                    _watchdogTimer.Change(-1, -1);
                    OnDownloadStringCompleted(e);
                    // The owner is told after the derived result callback has run, and still
                    // inside the lock.
                    SoftwareUpdateDownloader.JoinAction(this);
                }
            }
        }

        /// <summary>
        ///     Notification that an asynchronous stream of data download has completed.
        /// If the download was successful, invoke the user-supplied callback
        /// method passing it data and status information.
        /// </summary>
        /// <param name="sender">Source of event (not used in this method)</param>
        /// <param name="e">Results of asynchronous download</param>
        private void WebClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    _watchdogTimer.Change(-1, -1);
                    OnDownloadDataCompleted(e);
                    SoftwareUpdateDownloader.JoinAction(this);
                }
            }
        }

        /// <summary>
        ///     Notification that download progress has happened.  A sender object is provided containing
        /// details of the progress.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    // Push the one-shot deadline back 10 seconds on every progress report.
                    _watchdogTimer.Change(WatchdogTimeout, -1);
                    OnDownloadProgressChanged(e);
                }
            }
        }

        /// <summary>
        ///     Method to handle a timeout event from the timer we set up
        /// when we initiated the HTTP request.
        ///
        /// If we get here, something is wrong.  It is usually the case
        /// that if we get to this method, we're not connected to the network.
        /// </summary>
        /// <param name="state">Object generating the event (timer)</param>
        private void DownloadDataWatchdogTimerTimedOut(object state /* source of event */)
        {
            // This runs on a thread-pool timer thread, so failures are traced here. They are
            // rethrown only when the process is set to terminate on unhandled exceptions.
            try
            {
                // Tag thread with name for use in trace information
                ThreadManager.AddAndSetDebugName("SoftwareUpdateWorker.DownloadDataWatchdogTimerTimedOut");

                lock (_lock)
                {
                    if (!_disposed)
                    {
                        // Cancel first so the web client stops. The owner is notified only after
                        // the derived timeout callback has reported the result.
                        _webClient.CancelAsync();
                        OnTimedOut();
                        SoftwareUpdateDownloader.JoinAction(this);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("DownloadDataWatchdogTimerTimedOut failed with {0}", ex));

                // IF this is set to true, we won't continue past here
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                // In finally, so the debug name is cleared even when the exception is rethrown.
                ThreadManager.ClearDebugName();
            }
        }

        #endregion Operations
    }
}
