/*
 * Downloads one named update file as bytes and forwards progress and the final result to two
 * callbacks. The constructor stores the callbacks and starts the download. The base class then
 * drives OnDownloadProgressChanged, OnDownloadDataCompleted or OnWatchdogTimedOut. Each callback
 * call is wrapped so its exceptions are only logged and the base handler can carry on to
 * DisconnectImage.
 */
namespace PRIRORA.TalbeVik
{
    #region Using Statements
    using System;
    using System.Diagnostics;
    using System.Net;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.SoftwareUpdate;
    #endregion

    internal sealed class UpdateFileDownloadWorker : SoftwareUpdateWorker
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(UpdateFileDownloadWorker), SourceLevels.Information);
        private readonly DownloadProgressChangedCallback downloadProgressChanged;
        private readonly DownloadDataCompletedCallback downloadDataCompleted;
        /// <summary>
        /// Largest percentage reported so far; starts at 0 and never decreases.
        /// </summary>
        private int highestProgressPercentage;

        public UpdateFileDownloadWorker(
            SoftwareUpdateDownloader softwareUpdateDownloader,
            string fileName,
            DownloadProgressChangedCallback downloadProgressChanged,
            DownloadDataCompletedCallback downloadDataCompleted)
            : base(softwareUpdateDownloader)
        {
            // Fields are set before StartDownloadData because the base event handlers call the
            // hooks that read them.
            this.highestProgressPercentage = 0;
            this.downloadProgressChanged = downloadProgressChanged;
            this.downloadDataCompleted = downloadDataCompleted;

            this.StartDownloadData(
                new Uri(
                    "https://softwareupdate.vendor.example/" + fileName));
        }
        #region Properties
        private DownloadProgressChangedCallback DownloadProgressChanged => this.downloadProgressChanged;

        private DownloadDataCompletedCallback DownloadDataCompleted => this.downloadDataCompleted;
        #endregion

        #region Methods
        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            // Failures deliver an empty byte array with success false and a message; only a
            // completion without cancellation or error passes e.Result.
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

            this.InvokeDownloadDataCompleted(true, string.Empty, e.Result);
        }

        private void InvokeDownloadDataCompleted(bool success, string message, byte[] data)
        {
            try
            {
                this.DownloadDataCompleted.Invoke(new DownloadDataCompletedData(success, message, data));
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", e);
            }
        }
        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Keep track of the highest % we got so far, as we never want to tell the
                // update dialog about a decrease in the progress percentage, which might
                // happen in some unknown circumstances.
                this.highestProgressPercentage = Math.Max(this.highestProgressPercentage, e.ProgressPercentage);
                // Raw reports of 10, 40 and 35 are passed on as 10, 40 and 40.
                this.DownloadProgressChanged.Invoke(new DownloadProgressChangedData(this.highestProgressPercentage));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, "DownloadProgressChanged invocation failed with {0}", ex);
            }
        }

        /// <summary>
        /// A timeout goes through the same completion callback as a failed download, with an empty
        /// byte array.
        /// </summary>
        protected override void OnWatchdogTimedOut()
        {
            try
            {
                this.DownloadDataCompleted.Invoke(new DownloadDataCompletedData(false, "Timed out waiting for data.", Array.Empty<byte>()));
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", e);
            }
        }
        #endregion
    }
}
