using System;
using System.Diagnostics;
using System.Net;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.SoftwareUpdate;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// A download worker to load data from a file on the server.
    /// </summary>
    internal sealed class UpdateFileDownloadWorker : SoftwareUpdateWorker
    {
        /// <summary>
        /// The current download progress.
        /// </summary>
        private int progress;

        /// <summary>
        /// The download progress callback.
        /// </summary>
        private readonly DownloadProgressChangedCallback downloadProgressChanged;

        /// <summary>
        /// The download data callback.
        /// </summary>
        private readonly DownloadDataCompletedCallback downloadDataCompleted;

        /// <summary>
        /// Constructor.
        /// </summary>
        public UpdateFileDownloadWorker(SoftwareUpdateDownloader softwareUpdate, string fileName, DownloadProgressChangedCallback downloadProgressChanged, DownloadDataCompletedCallback downloadDataCompleted) : base(softwareUpdate)
        {
            this.progress = 0;
            this.downloadProgressChanged = downloadProgressChanged;
            this.downloadDataCompleted = downloadDataCompleted;
            // The file name is appended to the URL without escaping.
            this.StartDataDownload(new Uri("https://softwareupdate.softwarevendor.example/" + fileName));
        }

        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("UpdateFileDownloadWorker", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// The download progress changed callback.
        /// </summary>
        private DownloadProgressChangedCallback DownloadProgressChanged => this.downloadProgressChanged;

        /// <summary>
        /// The download data completed callback.
        /// </summary>
        private DownloadDataCompletedCallback DownloadDataCompleted => this.downloadDataCompleted;

        /// <inheritdoc />
        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            // A watchdog cancel also lands here, so the callback may see both a timeout and a
            // cancel.
            if (e.Cancelled)
            {
                this.InvokeDownloadDataCompleted(false, "Cancelled", Array.Empty<byte>());
                return;
            }

            if (e.Error != null)
            {
                this.InvokeDownloadDataCompleted(false, e.Error.Message, Array.Empty<byte>());
                return;
            }

            // The result is only read once cancel and error are ruled out, because reading it then
            // throws.
            this.InvokeDownloadDataCompleted(true, string.Empty, e.Result);
        }

        /// <summary>
        /// Send the download result to the callback.
        /// </summary>
        private void InvokeDownloadDataCompleted(bool success, string message, byte[] data)
        {
            try
            {
                this.DownloadDataCompleted(new DownloadDataCompletedData(success, message, data));
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", e);
            }
        }

        /// <summary>
        /// Handle a download progress event.
        /// </summary>
        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Reported progress never decreases, e.g. events of 40 then 35 both report 40.
                this.progress = Math.Max(this.progress, e.ProgressPercentage); // guard against progress events arriving out of sequence
                this.DownloadProgressChanged(new DownloadProgressChangedData(this.progress));
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, "DownloadProgressChanged invocation failed with {0}", exception);
            }
        }

        /// <summary>
        /// A file download from the server timed out.
        /// </summary>
        protected override void OnTimeout()
        {
            try
            {
                // Timeouts go through the same completed callback as failures, with an empty
                // array.
                this.DownloadDataCompleted(new DownloadDataCompletedData(false, "Timed out waiting for data.", Array.Empty<byte>()));
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", e);
            }
        }
    }
}
