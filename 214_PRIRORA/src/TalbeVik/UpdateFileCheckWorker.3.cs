using System;
using System.Diagnostics;
using System.Net;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.SoftwareUpdate;

namespace PRIRORA.TalbeVik
{
    ///<summary>
    /// Downloads from a web service a list of the latest updates for the certain product and operating system.
    ///</summary>
    internal sealed class UpdateFileCheckWorker : SoftwareUpdateWorker
    {
        /// <summary>
        /// Logs messages from requesting the list of available updates.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("UpdateFileCheckWorker", SourceLevels.Information);

        /// <summary>
        /// Signals to the client the status of a request by the UpdateFileCheckWorker.
        /// </summary>
        private readonly UpdateCheckCompletedCallback updateCheckCompleted;

        ///<summary>
        /// Starts a request for the latest updates applicable to the given software.
        ///</summary>
        ///<param name="downloader">The parent SoftwareUpdateDownloader.</param>
        ///<param name="softwareData">The OS, product, version and user id to query for.</param>
        ///<param name="updateCheckCompleted">The method to call when the result is available.</param>
        public UpdateFileCheckWorker(SoftwareUpdateDownloader downloader, SoftwareData softwareData, UpdateCheckCompletedCallback updateCheckCompleted) : base(downloader)
        {
            this.updateCheckCompleted = updateCheckCompleted;
            // The os, product and version values are URI escaped before concatenation.
            DownloadStringAsync(new Uri("https://api.updates.example/software/latest?os=" + Uri.EscapeDataString(softwareData.OS ?? string.Empty) + "&product=" + Uri.EscapeDataString(softwareData.Product ?? string.Empty) + "&version=" + Uri.EscapeDataString(softwareData.Version ?? string.Empty) + "&guid=" + softwareData.ProductUserGuid));
        }

        /// <summary>
        /// Gets the method to call when available updates are retrieved.
        /// </summary>
        /// <value>The UPDATE check completed.</value>
        private UpdateCheckCompletedCallback UpdateCheckCompleted
        {
            get { return updateCheckCompleted; }
        }

        /// <summary>
        /// Invoked when the asynchronous download string operation has completed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            // Each failure path reports BadRequest with an empty body, so callers tell errors
            // apart only by the message text.
            if (e.Cancelled)
            {
                NotifyUpdateCheckCompleted(HttpStatusCode.BadRequest, "Request was cancelled.", string.Empty);
                return;
            }

            if (e.Error != null)
            {
                NotifyUpdateCheckCompleted(HttpStatusCode.BadRequest, e.Error.Message, string.Empty);
                return;
            }

            string statusCodeText, body;
            if (TryParseJson(e.Result, out statusCodeText, out body) == false)
            {
                NotifyUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse response.", string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(statusCodeText))
            {
                NotifyUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response status code found.", string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(body))
            {
                NotifyUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response body found.", string.Empty);
                return;
            }

            HttpStatusCode statusCode;
            // Enum.TryParse accepts an enum name or a number; for example "200" or "OK" both yield
            // HttpStatusCode.OK.
            if (Enum.TryParse(statusCodeText, out statusCode) == false)
            {
                NotifyUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse HTTP status code.", string.Empty);
                return;
            }

            if (statusCode == HttpStatusCode.OK)
            {
                NotifyUpdateCheckCompleted(HttpStatusCode.OK, string.Empty, body);
                return;
            }

            // For a non-OK status the body is passed as the error text and the body argument is
            // empty.
            NotifyUpdateCheckCompleted(statusCode, body, string.Empty);
        }

        /// <summary>
        /// Extracts the status code and body from the JSON response.
        /// </summary>
        /// <param name="json">The response string.</param>
        /// <param name="statusCode">Filled on output with the status code.</param>
        /// <param name="body">Filled on output with the response string.</param>
        /// <returns>true if the output was filled in</returns>
        private static bool TryParseJson(string json, out string statusCode, out string body)
        {
            statusCode = string.Empty;
            body = string.Empty;

            try
            {
                // A minimal text scan, not a JSON parser: it relies on statusCode appearing before
                // body and being followed by a comma.
                var statusStart = json.IndexOf("\"statusCode\":", StringComparison.OrdinalIgnoreCase);
                if (statusStart < 0)
                {
                    return false;
                }

                statusStart += "\"statusCode\":".Length;
                // For {"statusCode": 404, "body": "x"} this finds the comma after 404, giving
                // statusCode "404".
                var statusEnd = json.IndexOf(',', statusStart);
                if (statusEnd < 0)
                {
                    return false;
                }

                if (statusStart >= (statusEnd))
                {
                    return false;
                }

                statusCode = json.Substring(statusStart, statusEnd - (statusStart)).Trim();

                // The search for body starts after the status value, so a "body" key that comes
                // earlier is not found.
                var bodyStart = json.IndexOf("\"body\":", statusEnd, StringComparison.OrdinalIgnoreCase);
                if (bodyStart < 0)
                {
                    return false;
                }

                bodyStart += "\"body\":".Length;
                // The body ends at the last '}' in the response, so a body containing a closing
                // brace is kept whole; surrounding quotes are then trimmed.
                var bodyEnd = json.LastIndexOf('}');
                if (bodyEnd < 0)
                {
                    return false;
                }

                if (bodyStart >= bodyEnd)
                {
                    return false;
                }

                body = json.Substring(bodyStart, bodyEnd - (bodyStart)).Trim().Trim('\"');
                return true;
            }
            catch (Exception ex)
            {
                // A null response string throws on IndexOf and ends up here as a parse failure.
                Log.TraceEvent(TraceEventType.Error, "TryParseJson failed with {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Notify the callback that a response is available.
        /// </summary>
        /// <param name="statusCode">The request status code.</param>
        /// <param name="error">The response body if the request status code is not HttpStatusCode.OK or an error description.</param>
        /// <param name="body">The response body.</param>
        private void NotifyUpdateCheckCompleted(HttpStatusCode statusCode, string error, string body)
        {
            try
            {
                // Callback exceptions are logged and swallowed so they cannot break the base
                // class's completion handling.
                UpdateCheckCompleted(new UpdateCheckCompletedData(statusCode, error, body));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", ex);
            }
        }

        /// <summary>
        /// Invoked when the watchdog timer has elapsed.
        /// </summary>
        protected override void OnTimedOut()
        {
            try
            {
                // Called under the base class lock; the callback must not wait on anything that
                // needs this worker.
                UpdateCheckCompleted(new UpdateCheckCompletedData(HttpStatusCode.RequestTimeout, "Timed out waiting for data.", string.Empty));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", ex);
            }
        }
    }
}
