// ReSharper disable once CheckNamespace
namespace SSL.TalbeVik.SoftwareUpdate
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using PRIRORA.Severity;

    /// <summary>
    /// A class that asynchronously downloads a software update file from the update web server.
    /// </summary>
    internal sealed class UpdateFileDownloadWorker : SoftwareUpdateWorker
    {
        private static readonly SeverityTraceSource Log =
            new("UpdateFileDownloadWorker", SourceLevels.Information);

        private readonly DownloadProgressChangedCallback downloadProgressChanged;

        private readonly DownloadDataCompletedCallback downloadDataCompleted;

        /// <summary>
        /// Keeps the highest percentage seen, so reported progress never moves backwards.
        /// </summary>
        private int highestProgressPercentage;

        /// <summary>
        /// The download starts during construction; fileName is appended to the base address as
        /// given, with no escaping.
        /// </summary>
        public UpdateFileDownloadWorker(SoftwareUpdateDownloader downloader, string fileName, DownloadProgressChangedCallback progressCallback, DownloadDataCompletedCallback completedCallback)
            : base(downloader)
        {
            this.highestProgressPercentage = 0;
            this.downloadProgressChanged = progressCallback;
            this.downloadDataCompleted = completedCallback;

            this.StartDownloadData(new Uri("https://softwareupdate.updates.example/" + fileName));
        }

        private DownloadProgressChangedCallback DownloadProgressChanged => this.downloadProgressChanged;

        private DownloadDataCompletedCallback DownloadDataCompleted => this.downloadDataCompleted;

        /// <summary>
        /// Cancelled and failed downloads report failure with an empty array; otherwise the
        /// downloaded bytes are passed on with an empty message.
        /// </summary>
        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                this.InvokeDownloadDataCompleted(false, "Cancelled", Array.Empty<byte>());
            }
            else if (e.Error is not null)
            {
                this.InvokeDownloadDataCompleted(false, e.Error.Message, Array.Empty<byte>());
            }
            else
            {
                this.InvokeDownloadDataCompleted(true, string.Empty, e.Result);
            }
        }

        /// <summary>
        /// The catch lets WebClientDownloadDataCompleted go on to ProcessFile even if the callback
        /// throws.
        /// </summary>
        private void InvokeDownloadDataCompleted(bool success, string errorMessage, byte[] data)
        {
            try
            {
                this.DownloadDataCompleted.Invoke(new DownloadDataCompletedData(success, errorMessage, data));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", ex);
            }
        }

        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            try
            {
                // For events at 40% then 35%, the callback gets 40 both times.
                this.highestProgressPercentage = Math.Max(this.highestProgressPercentage, e.ProgressPercentage);

                this.DownloadProgressChanged.Invoke(new DownloadProgressChangedData(this.highestProgressPercentage));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error,
                    "DownloadProgressChanged invocation failed with {0}", ex);
            }
        }

        /// <summary>
        /// A timeout is reported like a failed download, with a message and an empty array; this
        /// class sends no separate timeout status.
        /// </summary>
        protected override void OnDownloadTimedOut()
        {
            try
            {
                this.DownloadDataCompleted.Invoke(new DownloadDataCompletedData(false, "Timed out waiting for data.",
                    Array.Empty<byte>()));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", ex);
            }
        }
    }
}
