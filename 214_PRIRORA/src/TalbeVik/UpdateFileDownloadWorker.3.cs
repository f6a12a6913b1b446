namespace PRIRORA.TalbeVik
{
    using System;
    using System.Diagnostics;
    using System.Net;

    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.SoftwareUpdate;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// UpdateFileDownloadWorker - This worker object represents random file objects that pertain
    /// to the software update process.  This does HTTP downloads and allows
    /// for cancellation in the event of the caller of this object being
    /// is cancelled or otherwise goes wrong.
    /// </summary>
    internal sealed class UpdateFileDownloadWorker : SoftwareUpdateWorker
    {
        #region Constructors

        public UpdateFileDownloadWorker(SoftwareUpdateDownloader downloader, string fileName,
            DownloadProgressChangedCallback downloadProgressChanged, DownloadDataCompletedCallback downloadDataCompleted)
            : base(downloader)
        {
            // The request is started last, after both callbacks are stored, because completion can
            // fire right after it starts.
            _progress = 0;
            _downloadProgressChanged = downloadProgressChanged;
            _downloadDataCompleted = downloadDataCompleted;

            // The file name is appended to the base address without escaping.
            StartDownloadData(new Uri("https://softwareupdate.updates.example/" + fileName));
        }

        #endregion Constructors

        #region DownloadProgress

        private DownloadProgressChangedCallback DownloadProgressChanged
        {
            get
            {
                return _downloadProgressChanged;
            }
        }

        #endregion DownloadProgress

        #region DownloadCompleted

        private DownloadDataCompletedCallback DownloadDataCompleted
        {
            get
            {
                return _downloadDataCompleted;
            }
        }

        #endregion DownloadCompleted

        #region Fields

        private int _progress;

        private readonly DownloadProgressChangedCallback _downloadProgressChanged;

        private readonly DownloadDataCompletedCallback _downloadDataCompleted;

        #endregion Fields

        #region Trace

        /// <summary>
        /// Trace source for UpdateFileDownloadWorker
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "UpdateFileDownloadWorker",
            SourceLevels.Information
            );

        #endregion Trace

        #region Operations

        /// <summary>
        ///     Analyze the download file to see if we got back what we wanted.
        /// </summary>
        /// <param name="e">Param for the async event that fired</param>
        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // Failures pass an empty array rather than null, so callers can always read the
                // data length.
                InvokeDownloadDataCompleted(false /* Failed */, "Cancelled", new byte[0]);
                return;
            }

            if (e.Error != null)
            {
                InvokeDownloadDataCompleted(false /* Failed */, e.Error.Message, new byte[0]);
                return;
            }

            InvokeDownloadDataCompleted(true, "", e.Result);
        }

        /// <summary>
        ///     Invokes the delegate we were passed in the constructor to
        /// notify the caller we've got a result.  This also passes
        /// the parameters that the caller should use as well.
        /// </summary>
        /// <param name="succeeded">Whether or not the download was successful</param>
        /// <param name="message">Error message associated with result</param>
        /// <param name="data">Binary data that was downloaded</param>
        private void InvokeDownloadDataCompleted(bool succeeded, string message, byte[] data)
        {
            try
            {
                DownloadDataCompleted.Invoke(new DownloadDataCompletedData(succeeded, message, data));
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", ex);
            }
        }

        /// <summary>
        /// OnDownloadProgressChanged, lets the caller know how much of the data has been downloaded.
        /// </summary>
        /// <param name="e">Progress arguments</param>
        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            try
            {
                // guard against lower progress results coming at any random point
                _progress = Math.Max(_progress, e.ProgressPercentage);
                // Reported progress never goes down: after 40, a late report of 35 is still sent
                // as 40.
                DownloadProgressChanged.Invoke(new DownloadProgressChangedData(_progress));
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, "DownloadProgressChanged invocation failed with {0}", ex);
            }
        }

        /// <summary>
        /// OnTimedOut, the main HTTP activity object has a watchdog to make sure
        /// that we don't wait an indefinitely long time for a software update
        /// file to download.  This is what is called if we get there and the watchdog is
        /// shutting down the download in the background.
        /// </summary>
        protected override void OnTimedOut()
        {
            // Invoke the delegate with a timed-out result.  Use a try block in the
            // event that the app has kept a method pointer past the SwDl object's
            // use for it.  If the delegate is bad (points to invalid memory) we
            // can hit memory access exceptions.
            try
            {
                // A timeout goes through the same completion callback as a failed download, with
                // an empty data array.
                DownloadDataCompleted.Invoke(new DownloadDataCompletedData(false, "Timed out waiting for data.",
                    new byte[0]));
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", ex);
            }
        }

        #endregion Operations
    }
}
