using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.SoftwareUpdate;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// An updater to download an update.
    /// </summary>
    internal sealed class UpdateFileDownloadWorker : SoftwareUpdateWorker
    {
        /// <summary>
        /// The TraceSource instance.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("UpdateFileDownloadWorker", SourceLevels.Information);

        /// <summary>
        /// The maximum update percentage received so far.
        /// </summary>
        private int maxProgressPercentage;

        /// <summary>
        /// Set to 1 once the DownloadDataCompleted callback has been invoked.
        /// </summary>
        private int completionNotified;

        /// <summary>
        /// The DownloadProgressChangedCallback instance method to invoke.
        /// </summary>
        private readonly DownloadProgressChangedCallback downloadProgressChanged;

        /// <summary>
        /// The DownloadDataCompletedCallback instance method to invoke.
        /// </summary>
        private readonly DownloadDataCompletedCallback downloadDataCompleted;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateFileDownloadWorker"/> class.
        /// </summary>
        /// <param name="downloader">The parent updater objects.</param>
        /// <param name="filePath">The path of the update file on the update server.</param>
        /// <param name="downloadProgressChanged">The DownloadProgressChanged callback method to invoke.</param>
        /// <param name="downloadDataCompleted">The DownloadDataCompleted callback method to invoke.</param>
        public UpdateFileDownloadWorker(SoftwareUpdateDownloader downloader, string filePath, DownloadProgressChangedCallback downloadProgressChanged, DownloadDataCompletedCallback downloadDataCompleted) : base(downloader)
        {
            // Progress starts at zero so reported percentages only ever rise from there.
            maxProgressPercentage = 0;
            this.downloadProgressChanged = downloadProgressChanged;
            this.downloadDataCompleted = downloadDataCompleted;
            DownloadDataAsync(new Uri("https://softwareupdate.updates.example/" + filePath));
        }

        /// <summary>
        /// Gets the DownloadProgressChangedCallback method to invoke.
        /// </summary>
        /// <value>The download progress changed.</value>
        private DownloadProgressChangedCallback DownloadProgressChanged
        {
            get { return downloadProgressChanged; }
        }

        /// <summary>
        /// Gets the DownloadDataCompletedCallback method to invoke.
        /// </summary>
        /// <value>The download data completed.</value>
        private DownloadDataCompletedCallback DownloadDataCompleted
        {
            get { return downloadDataCompleted; }
        }

        /// <summary>
        /// Invoked when the asynchronous download data operation has completed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // Failures always pass an empty array rather than null.
                NotifyDownloadDataCompleted(false, "Cancelled", new byte[0]);
                return;
            }

            if (e.Error != null)
            {
                NotifyDownloadDataCompleted(false, e.Error.Message, new byte[0]);
                return;
            }

            NotifyDownloadDataCompleted(true, string.Empty, e.Result);
        }

        /// <summary>
        /// Notify the DownloadData callback that data has been received in full.
        /// </summary>
        /// <param name="succeeded">True if the DownloadData result is OK.</param>
        /// <param name="error">The error string if <paramref name="succeeded"/> is false.</param>
        /// <param name="data">The update file byte array.</param>
        private void NotifyDownloadDataCompleted(bool succeeded, string error, byte[] data)
        {
            if (Interlocked.Exchange(ref completionNotified, 1) != 0)
            {
                return;
            }

            try
            {
                DownloadDataCompleted(new DownloadDataCompletedData(succeeded, error, data));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", ex);
            }
        }

        /// <summary>
        /// Invoked when an asynchronous download data progress has changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Reports the highest percentage seen, so out-of-order events never move the
                // reported progress backwards.
                maxProgressPercentage = Math.Max(maxProgressPercentage, e.ProgressPercentage);
                DownloadProgressChanged(new DownloadProgressChangedData(maxProgressPercentage));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, "DownloadProgressChanged invocation failed with {0}", ex);
            }
        }

        /// <summary>
        /// Invoked when the watchdog timer has elapsed.
        /// </summary>
        protected override void OnTimedOut()
        {
            if (Interlocked.Exchange(ref completionNotified, 1) != 0)
            {
                return;
            }

            try
            {
                // WebClient is cancelled before this callback; its later Cancelled completion
                // is ignored because the completion callback is only invoked once.
                DownloadDataCompleted(new DownloadDataCompletedData(false, "Timed out waiting for data.", new byte[] { }));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", ex);
            }
        }
    }
}
