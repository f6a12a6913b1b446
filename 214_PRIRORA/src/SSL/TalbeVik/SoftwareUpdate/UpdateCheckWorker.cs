// ReSharper disable once CheckNamespace
namespace SSL.TalbeVik.SoftwareUpdate
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using PRIRORA.Severity;

    /// <summary>
    /// A class that asynchronously requests a software update check from the update web server.
    /// </summary>
    internal sealed class UpdateCheckWorker : SoftwareUpdateWorker
    {
        private static readonly SeverityTraceSource Log =
            new("UpdateFileCheckWorker", SourceLevels.Information);

        /// <summary>
        /// Receives one UpdateCheckCompletedData for a parsed reply, a failure or a timeout.
        /// </summary>
        private readonly UpdateCheckCompletedCallback updateCheckCompleted;

        /// <summary>
        /// Building the worker starts the request at once, so the downloader must be ready to take
        /// ProcessFile calls before construction ends.
        /// </summary>
        public UpdateCheckWorker(SoftwareUpdateDownloader downloader, SoftwareData softwareData, UpdateCheckCompletedCallback callback)
            : base(downloader)
        {
            this.updateCheckCompleted = callback;

            // The os, product and version values are URL escaped before concatenation.
            var url = "https://api.updates.example/software/latest?os=" +
                      Uri.EscapeDataString(softwareData.OS ?? string.Empty) + "&product=" +
                      Uri.EscapeDataString(softwareData.Product ?? string.Empty) + "&version=" +
                      Uri.EscapeDataString(softwareData.Version ?? string.Empty) + "&guid=" +
                      softwareData.ProductUserGuid;

            // The reply comes back through OnDownloadStringCompleted, or through
            // OnDownloadTimedOut if the watchdog fires first.
            this.StartDownloadString(new Uri(url));
        }

        private UpdateCheckCompletedCallback UpdateCheckCompleted => this.updateCheckCompleted;

        /// <summary>
        /// Checks run in order: cancel, transport error, parse, empty status, empty body, status
        /// parse. Each failure reports BadRequest with a message and an empty body. Enum.TryParse
        /// takes numeric text such as "404" as well as names such as "OK".
        /// </summary>
        protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Request was cancelled.", string.Empty);
            }
            else if (e.Error is not null)
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, e.Error.Message, string.Empty);
            }
            else if (!TryParseJson(e.Result, out var statusText, out var body))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse response.", string.Empty);
            }
            else if (string.IsNullOrEmpty(statusText))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response status code found.", string.Empty);
            }
            else if (string.IsNullOrEmpty(body))
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response body found.", string.Empty);
            }
            else if (Enum.TryParse<HttpStatusCode>(statusText, out var statusCode))
            {
                // An OK reply passes the body as the body with no message; any other status passes
                // the body as the error message instead, so {"statusCode":404,"body":"gone"} gives
                // 404, "gone" and an empty body.
                this.InvokeUpdateCheckCompleted(
                    statusCode == HttpStatusCode.OK ? HttpStatusCode.OK : statusCode,
                    statusCode == HttpStatusCode.OK ? string.Empty : body,
                    statusCode == HttpStatusCode.OK ? body : string.Empty);
            }
            else
            {
                this.InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse HTTP status code.", string.Empty);
            }
        }

        /// <summary>
        /// A plain text scan, not a JSON parser: statusCode must come before body, its value ends
        /// at the next comma, and body ends at the last '}', so a body holding a '}' or a nested
        /// object is kept whole; for {"statusCode":200,"body":"1.2"} it yields "200" and "1.2".
        /// </summary>
        private static bool TryParseJson(string json, out string statusCode, out string body)
        {
            // Both outputs are cleared first, so every false return leaves them empty.
            statusCode = string.Empty;
            body = string.Empty;

            try
            {
                // The search ignores case and takes the first match, so a "statusCode" key inside
                // an earlier string would be picked instead.
                var statusStart = json.IndexOf("\"statusCode\":", StringComparison.OrdinalIgnoreCase);
                if (statusStart < 0)
                {
                    return false;
                }

                statusStart += "\"statusCode\":".Length;

                // With no comma after the value, as when statusCode is the last field, the parse
                // fails.
                var statusEnd = json.IndexOf(',', statusStart);
                if (statusEnd < 0)
                {
                    return false;
                }

                // Rejects an empty value such as "statusCode":, before Substring runs.
                if (statusStart >= statusEnd)
                {
                    return false;
                }

                statusCode = json.Substring(statusStart, statusEnd - statusStart).Trim();

                // The body search starts at the comma, so a body placed before statusCode is not
                // found.
                var bodyStart = json.IndexOf("\"body\":", statusEnd, StringComparison.OrdinalIgnoreCase);
                if (bodyStart < 0)
                {
                    return false;
                }

                bodyStart += "\"body\":".Length;

                var bodyEnd = json.LastIndexOf('}');
                if (bodyEnd < 0)
                {
                    return false;
                }

                if (bodyStart >= bodyEnd)
                {
                    return false;
                }

                // Trim('"') removes every leading and trailing quote, not just one pair, after the
                // whitespace is trimmed.
                body = json.Substring(bodyStart, bodyEnd - bodyStart).Trim().Trim(new[] { '\"' });

                return true;
            }
            catch (Exception ex)
            {
                // A null reply throws on IndexOf and ends here as a failed parse.
                Log.TraceEvent(TraceEventType.Error, "TryParseJson failed with {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// The catch keeps a throwing callback from escaping into WebClientDownloadStringCompleted,
        /// where it would skip the ProcessFile call that follows the hook.
        /// </summary>
        private void InvokeUpdateCheckCompleted(HttpStatusCode statusCode, string? errorMessage, string? body)
        {
            try
            {
                // Every caller passes a non-null message and body, so the null-forgiving operators
                // do not hide a null here.
                this.UpdateCheckCompleted.Invoke(new UpdateCheckCompletedData(statusCode, errorMessage!, body!));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", ex);
            }
        }

        /// <summary>
        /// Reports RequestTimeout with an empty body; the catch lets the watchdog handler still
        /// reach ProcessFile.
        /// </summary>
        protected override void OnDownloadTimedOut()
        {
            try
            {
                this.UpdateCheckCompleted.Invoke(new UpdateCheckCompletedData(HttpStatusCode.RequestTimeout,
                    "Timed out waiting for data.", string.Empty));
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", ex);
            }
        }
    }
}
