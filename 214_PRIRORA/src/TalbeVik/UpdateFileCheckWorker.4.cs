/*
 * Asks an update server for the latest software version and reports the outcome through one
 * callback. The constructor starts a string download at once. The base worker then calls
 * OnDownloadStringCompleted when the request finishes, or OnTimeout when its watchdog fires, each
 * under the base lock. The completion handler checks for cancellation, then a transport error,
 * then the statusCode and body fields read from the response text. Failures become BadRequest with
 * a message. The timedOut flag ties the two paths together so a timeout is reported only once.
 */
using System;
using System.Diagnostics;
using System.Net;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// A download worker to check the server for the latest software version.
    /// </summary>
    internal sealed class UpdateFileCheckWorker : SoftwareUpdateWorker
    {
        /// <summary>
        /// Update check completed callback.
        /// </summary>
        private readonly PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedCallback updateCheckCompleted;

        /// <summary>
        /// Set once the timeout result has been sent to the callback.
        /// </summary>
        private volatile bool timedOut;

        /// <summary>
        /// Constructor.
        /// </summary>
        public UpdateFileCheckWorker(PRIRORA.TalbeVik.SoftwareUpdate.SoftwareUpdateDownloader softwareUpdate, PRIRORA.TalbeVik.SoftwareUpdate.SoftwareData softwareData, PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedCallback updateCheckCompleted) : base(softwareUpdate)
        {
            // The callback is stored before the download is started, because the completion
            // handler that reads it may run on another thread once the request is under way.
            this.updateCheckCompleted = updateCheckCompleted;
            // The os, product and version query values are URL escaped before concatenation.
            this.StartStringDownload(new Uri("https://api.softwarevendor.example/software/latest?os=" + Uri.EscapeDataString(softwareData.OS ?? string.Empty) + "&product=" + Uri.EscapeDataString(softwareData.Product ?? string.Empty) + "&version=" + Uri.EscapeDataString(softwareData.Version ?? string.Empty) + "&guid=" + softwareData.ProductUserGuid));
        }

        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("UpdateFileCheckWorker", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// The update check completed callback.
        /// </summary>
        private PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedCallback UpdateCheckCompleted => this.updateCheckCompleted;

        /// <inheritdoc />
        protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            // Cancelled and Error are checked before Result, because reading Result on a cancelled
            // or failed download throws.
            if (e.Cancelled)
            {
                // On a watchdog timeout the base worker cancels the request, and OnTimeout has
                // already sent a RequestTimeout result, so the cancellation that follows is not
                // reported a second time.
                if (this.timedOut)
                {
                    return;
                }

                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Request was cancelled.", string.Empty);
                return;
            }

            if (e.Error != null)
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, e.Error.Message, string.Empty);
                return;
            }

            // Example: for {"statusCode": 200, "body": "1.2.3"} this yields statusCodeText "200"
            // and body "1.2.3".
            if (!TryParseJson(e.Result, out string statusCodeText, out string body))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse response.", string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(statusCodeText))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response status code found.", string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(body))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response body found.", string.Empty);
                return;
            }

            // Numeric text such as "200" parses to OK, and names such as "NotFound" parse too; a
            // number with no named value still parses and reaches the non-OK branch.
            if (!Enum.TryParse(statusCodeText, out HttpStatusCode statusCode))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse HTTP status code.", string.Empty);
                return;
            }

            if (statusCode == HttpStatusCode.OK)
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.OK, string.Empty, body);
            }
            else
            {
                // For a non-OK status the body text is passed on as the message, and the body is
                // left empty.
                this.InvokeUpdateCheckCompleted(statusCode, body, string.Empty);
            }
        }

        /// <summary>
        /// TRY to parse the data in the server response.
        /// </summary>
        private static bool TryParseJson(string response, out string statusCodeText, out string body)
        {
            // Both outputs start empty, so every false return leaves them empty rather than null.
            statusCodeText = string.Empty;
            body = string.Empty;

            try
            {
                // The key match ignores case and takes the first occurrence. The value runs up to
                // the next comma, so statusCode cannot be the last field.
                int statusStart = response.IndexOf("\"statusCode\":", StringComparison.OrdinalIgnoreCase);
                if (statusStart < 0)
                {
                    return false;
                }

                statusStart += "\"statusCode\":".Length;

                int statusEnd = response.IndexOf(',', statusStart);
                if (statusEnd < 0)
                {
                    return false;
                }

                // A comma straight after the colon gives an empty value and counts as a failure.
                if (statusStart >= statusEnd)
                {
                    return false;
                }

                statusCodeText = response.Substring(statusStart, statusEnd - statusStart).Trim();

                // The body key is searched for only after the status comma, so body must come
                // after statusCode.
                int bodyStart = response.IndexOf("\"body\":", statusEnd, StringComparison.OrdinalIgnoreCase);
                if (bodyStart < 0)
                {
                    return false;
                }

                bodyStart += "\"body\":".Length;

                // The body ends at the last closing brace, so a body containing an object or a
                // brace is kept whole.
                int bodyEnd = response.LastIndexOf('}');
                if (bodyEnd < 0)
                {
                    return false;
                }

                if (bodyStart >= bodyEnd)
                {
                    return false;
                }

                // Whitespace is trimmed first and then double quotes, so a quoted "1.2.3" becomes
                // 1.2.3. A body object such as {"v":1} keeps its own braces because the outer
                // closing brace is the cut point.
                body = response.Substring(bodyStart, bodyEnd - bodyStart).Trim().Trim(new[] { '\"' });
                return true;
            }
            catch (Exception e)
            {
                // A null response throws inside the search and ends up here as a false return.
                TraceSource.TraceEvent(TraceEventType.Error, "TryParseJson failed with {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Build the result and send it to the callback.
        /// </summary>
        private void InvokeUpdateCheckCompleted(HttpStatusCode statusCode, string message, string body)
        {
            // Callback exceptions are logged and swallowed here, so the base handler, which calls
            // this under its lock, still goes on to ShowDomain.
            try
            {
                this.UpdateCheckCompleted(new PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedData(statusCode, message, body));
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", e);
            }
        }

        /// <summary>
        /// A request to the server timed out.
        /// </summary>
        protected override void OnTimeout()
        {
            // The flag is set before the callback, so the cancellation completion that follows
            // finds it set and sends nothing more.
            this.timedOut = true;
            try
            {
                // The timeout result is built here directly rather than through
                // InvokeUpdateCheckCompleted, with the same catch-and-log handling.
                this.UpdateCheckCompleted(new PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedData(HttpStatusCode.RequestTimeout, "Timed out waiting for data.", string.Empty));
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", e);
            }
        }
    }
}
