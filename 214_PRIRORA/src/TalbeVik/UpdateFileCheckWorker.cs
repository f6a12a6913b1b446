/*
 * Asks a web service about the latest build and reports the answer through one
 * UpdateCheckCompletedCallback. The constructor stores the callback, then starts a string download
 * of a query built from SoftwareData. The base class then calls OnDownloadStringCompleted or
 * OnWatchdogTimedOut. The reply text is scanned for statusCode and body fields. Each completion
 * path, whether a transport error, cancellation, unparsable reply or service answer, ends in one
 * UpdateCheckCompletedData carrying a status code, a message and a body.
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

    internal sealed class UpdateFileCheckWorker : SoftwareUpdateWorker
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource(nameof(UpdateFileCheckWorker), SourceLevels.Information);
        private readonly UpdateCheckCompletedCallback updateCheckCompleted;

        public UpdateFileCheckWorker(
            SoftwareUpdateDownloader softwareUpdateDownloader,
            SoftwareData softwareData,
            UpdateCheckCompletedCallback updateCheckCompleted)
            : base(softwareUpdateDownloader)
        {
            // Assigned before the request starts, since the completion and timeout hooks read it.
            this.updateCheckCompleted = updateCheckCompleted;

            // The os, product and version query values are URL escaped before concatenation.
            this.StartDownloadString(
                new Uri(
                    "https://api.vendor.example/software/latest?" +
                    "os=" + EscapeQueryValue(softwareData.OS) +
                    "&product=" + EscapeQueryValue(softwareData.Product) +
                    "&version=" + EscapeQueryValue(softwareData.Version) +
                    "&guid=" + softwareData.ProductUserGuid));
        }
        #region Properties
        private UpdateCheckCompletedCallback UpdateCheckCompleted => this.updateCheckCompleted;
        #endregion

        #region Methods
        /// <summary>
        /// Null becomes an empty string before percent-encoding, so a missing value yields an empty
        /// parameter such as "os=".
        /// </summary>
        private static string EscapeQueryValue(object value)
        {
            return Uri.EscapeDataString(value?.ToString() ?? string.Empty);
        }

        protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            // Cancellation, network errors, parse failures and missing fields are all reported as
            // BadRequest with a message and an empty body.
            if (e.Cancelled)
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Request was cancelled.", string.Empty);
                return;

            }

            if (e.Error != null)
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, e.Error.Message, string.Empty);
                return;
            }

            var success = TryParseJson(e.Result, out var statusCodeString, out var body);
            if (!success)
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse response.", string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(statusCodeString))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response status code found.", string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(body))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response body found.", string.Empty);
                return;
            }

            // Enum.TryParse accepts names such as "OK" and numbers such as "200"; any integer text
            // parses, even one with no named HttpStatusCode.
            if (!Enum.TryParse<HttpStatusCode>(statusCodeString, out var code))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse HTTP status code.", string.Empty);
                return;
            }

            // Success puts the reply body in the body slot with an empty message. Any other
            // service status passes the body text as the message, e.g. statusCode 404 with body
            // "not found" reports (NotFound, "not found", "").
            if (code == HttpStatusCode.OK)
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.OK, string.Empty, body);
            }
            else
            {
                this.InvokeUpdateCheckCompleted(code, body, string.Empty);
            }
        }

        /// <summary>
        /// Scans text instead of parsing JSON. For {"statusCode": 200, "body": "abc"}, the status
        /// is the trimmed text between "statusCode": and the next comma, "200". The body is the
        /// text after "body": up to the last '}', trimmed and stripped of quotes, "abc". Field
        /// names match case-insensitively. A status with no comma after it returns false.
        /// </summary>
        private static bool TryParseJson(string json, out string statusCode, out string body)
        {
            statusCode = string.Empty;
            body = string.Empty;

            try
            {
                const string statusCodeFieldName = "\"statusCode\":";
                var startIndex = json.IndexOf(statusCodeFieldName, StringComparison.OrdinalIgnoreCase);
                if (startIndex < 0)
                {
                    // not found
                    return false;
                }

                startIndex += statusCodeFieldName.Length;

                var endIndex = json.IndexOf(',', startIndex);
                if (endIndex < 0)
                {
                    // not found
                    return false;
                }

                if (startIndex >= endIndex)
                {
                    return false;
                }

                statusCode = json.Substring(startIndex, endIndex - startIndex).Trim();


                const string bodyFieldName = "\"body\":";
                // The body key is searched only after the status code's comma, so an earlier
                // "body": in the text is ignored.
                startIndex = json.IndexOf(bodyFieldName, endIndex, StringComparison.OrdinalIgnoreCase);
                if (startIndex < 0)
                {
                    // not found
                    return false;
                }

                startIndex += bodyFieldName.Length;

                // The body ends at the last '}'; surrounding whitespace and quotes are
                // trimmed.
                endIndex = json.LastIndexOf('}');
                if (endIndex < 0)
                {
                    // not found
                    return false;
                }

                if (startIndex >= endIndex)
                {
                    return false;
                }

                // A body that is itself an object keeps its braces except the reply's final
                // closing one, e.g. {"statusCode":200,"body":{"a":1}} yields {"a":1}.
                body = json.Substring(startIndex, endIndex - startIndex).Trim().Trim('\"');

                return true;

            }
            catch (Exception e)
            {
                // Any exception, such as one from null reply text, is logged and treated as a
                // failed parse.
                traceSource.TraceEvent(TraceEventType.Error, "TryParseJson failed with {0}", e);

                return false;
            }
        }


        /// <summary>
        /// Catches callback exceptions so the base handler still goes on to DisconnectImage after
        /// the hook returns.
        /// </summary>
        private void InvokeUpdateCheckCompleted(HttpStatusCode statusCode, string message, string body)
        {
            try
            {
                this.UpdateCheckCompleted.Invoke(new UpdateCheckCompletedData(statusCode, message, body));
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", e);
            }
        }
        /// <summary>
        /// Reports a timeout as RequestTimeout with an empty body; the guard lets the base watchdog
        /// handler still reach DisconnectImage.
        /// </summary>
        protected override void OnWatchdogTimedOut()
        {
            try
            {
                this.UpdateCheckCompleted.Invoke(new UpdateCheckCompletedData(HttpStatusCode.RequestTimeout, "Timed out waiting for data.", string.Empty));
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", e);
            }
        }
        #endregion
    }
}
