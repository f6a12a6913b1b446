/*
 * Performs an update check by building a query URL from the software data and starting a string
 * download through the base watchdog machinery. On completion the text is scanned for a statusCode
 * and a body, and the outcome goes to the UpdateCheckCompleted callback as a status code, a
 * message and a result body. Cancellation, transport errors, parse failures and missing fields
 * report BadRequest with a message. OK passes the body as the result, any other status passes it
 * as the message, and a timeout reports RequestTimeout.
 */
using System.Net;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.SoftwareUpdate;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.TalbeVik
{
    sealed class TemplateTypeSymbolSite : ConditionTokenSymbolSite
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("UpdateFileCheckWorker", SourceLevels.Information);
        private readonly UpdateCheckCompletedCallback updateCheckCompleted;

        public TemplateTypeSymbolSite(SoftwareUpdateDownloader downloader, SoftwareData softwareData, UpdateCheckCompletedCallback updateCheckCompleted) : base(downloader)
        {
            // Stored before the request starts so that completion can reach it.
            this.updateCheckCompleted = updateCheckCompleted;
            // The os, product and version query values are URL escaped before they are appended.
            StartDownloadString(new Uri("https://api.updates.example/software/latest?os=" + Uri.EscapeDataString(softwareData.OS ?? string.Empty) + "&product=" + Uri.EscapeDataString(softwareData.Product ?? string.Empty) + "&version=" + Uri.EscapeDataString(softwareData.Version ?? string.Empty) + "&guid=" + softwareData.ProductUserGuid));
        }

  
        private UpdateCheckCompletedCallback UpdateCheckCompleted
        {
            get { return updateCheckCompleted; }
        }

        protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // Local failures that carry no server status all report BadRequest with a message
                // and an empty result.
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, @"Request was cancelled.", string.Empty);
                return;
            }

            if (e.Error != null)
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, e.Error.Message, string.Empty);
                return;
            }

            string response;
            string body;
            // Example: {"statusCode":200,"body":"1.2.3"} yields response 200 and body 1.2.3.
            if (!TryParseJson(e.Result, out response, out body))
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, @"Failed to parse response.", string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(response))
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, @"No response status code found.", string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(body))
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, @"No response body found.", string.Empty);
                return;
            }

            HttpStatusCode httpStatusCode;
            // Accepts a member name such as OK or a number such as 200; a number with no named
            // member still parses.
            if (!Enum.TryParse(response, out httpStatusCode))
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, @"Failed to parse HTTP status code.", string.Empty);
                return;
            }

            if (httpStatusCode == HttpStatusCode.OK)
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.OK, string.Empty, body);
                return;
            }

            // For any non-OK status the body becomes the message and the result stays empty, e.g.
            // 404 with body Not found.
            InvokeUpdateCheckCompleted(httpStatusCode, body, string.Empty);
        }

        /// <summary>
        /// Scans text rather than parsing JSON: statusCode runs to the next comma and body to the
        /// last closing brace, so a body containing '}' is kept whole.
        /// </summary>
        private static bool TryParseJson(string str, out string response, out string body)
        {
            // Set first so the outputs are defined on every return; a failure after the status is
            // read leaves response filled.
            response = string.Empty;
            body = string.Empty;
            try
            {
                int startIndex = str.IndexOf(@"""statusCode"":", StringComparison.OrdinalIgnoreCase);
                if (startIndex < 0) return false;
                startIndex += @"""statusCode"":".Length;
                // The status value ends at the first comma after the key, so statusCode must be
                // followed by another field.
                int endIndex = str.IndexOf(',', startIndex);
                if (endIndex < 0) return false;
                if (startIndex >= endIndex) return false;
                response = str.Substring(startIndex, endIndex - startIndex).Trim();
                // body is searched only after that comma, so a body key earlier in the text is not
                // found.
                startIndex = str.IndexOf(@"""body"":", endIndex, StringComparison.OrdinalIgnoreCase);
                if (startIndex < 0) return false;
                startIndex += @"""body"":".Length;
                endIndex = str.LastIndexOf('}');
                if (endIndex < 0) return false;
                if (startIndex >= endIndex) return false;
                // Trim('"') strips every leading and trailing quote and leaves unquoted values
                // such as numbers as they are.
                body = str.Substring(startIndex, endIndex - startIndex).Trim().Trim('"');
                return true;
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, "TryParseJson failed with {0}", error);
                return false;
            }
        }

        private void InvokeUpdateCheckCompleted(HttpStatusCode httpStatusCode, string httpBody, string resultBody)
        {
            try
            {
                UpdateCheckCompleted(new UpdateCheckCompletedData(httpStatusCode, httpBody, resultBody));
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", error);
            }
        }

        protected override void OnTimedOut()
        {
            try
            {
                // A timeout is the only path that reports RequestTimeout.
                UpdateCheckCompleted(new UpdateCheckCompletedData(HttpStatusCode.RequestTimeout, "Timed out waiting for data.", string.Empty));
            }
            catch (Exception error)
            {
                Log.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", error);
            }
        }
    }
}
