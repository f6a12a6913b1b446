namespace PRIRORA.TalbeVik
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.Net;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.SoftwareUpdate;
    using PRIRORA.UtilsLib;

    #endregion Using Directives

    /// <summary>
    ///  UpdateFileCheckWorker - This worker object represents a request made to a server to
    /// determine if there is a new software update file to download, and makes the web
    /// service calls to the server to determine the same.
    /// </summary>
    internal sealed class UpdateFileCheckWorker : SoftwareUpdateWorker
    {
        #region Constructors

        public UpdateFileCheckWorker(SoftwareUpdateDownloader downloader, SoftwareData softwareData,
            UpdateCheckCompletedCallback updateCheckCompleted)
            : base(downloader)
        {
            // The callback must be stored before the request starts, because the completion or
            // timeout handler can fire as soon as StartDownloadString returns.
            _updateCheckCompleted = updateCheckCompleted;

            // The os, product and version query values are URL escaped before concatenation.
            StartDownloadString(new Uri("https://api.updates.example/software/latest?os=" + Uri.EscapeDataString(softwareData.OS ?? string.Empty) +
                                  "&product=" + Uri.EscapeDataString(softwareData.Product ?? string.Empty) + "&version=" +
                                  Uri.EscapeDataString(softwareData.Version ?? string.Empty) + "&guid=" + softwareData.ProductUserGuid)
            );
        }

        #endregion Constructors

        #region Properties

        private UpdateCheckCompletedCallback UpdateCheckCompleted
        {
            get
            {
                return _updateCheckCompleted;
            }
        }

        #endregion Properties

        #region Fields

        private readonly UpdateCheckCompletedCallback _updateCheckCompleted;

        #endregion Fields

        #region Trace

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "UpdateFileCheckWorker",
            SourceLevels.Information
        );

        #endregion Trace

        #region Operations

        /// <summary>
        ///     Process the result from the HTTP get for a New File Update file.
        /// We can encounter a cancel, error, or data.  If we see what appears
        /// to be a result with data, parse it to determine what the result
        /// code was.
        ///
        /// From the server:
        ///
        /// Error ids (Result->error_id)
        /// No Error 0
        /// Product Not Found 1
        /// Version Not Found 2
        /// Missing Argument 3
        /// Internal Server Error 4
        /// Database Error 5
        /// </summary>
        /// <param name="e">DownloadStringCompletedEventArgs results</param>
        protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            // Every local failure is reported as BadRequest with the reason in the message and an
            // empty location. The caller can only tell them apart by the message text.
            if (e.Cancelled)
            {
                // call back with bogus result code...
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Request was cancelled.", "");
                return;
            }

            if (e.Error != null)
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, e.Error.Message, "");
                return;
            }

            // Check to see if the HTTP peer returned a JSON result.
            string statusCode, body;
            // The request itself succeeded, but the response text must still have the expected
            // statusCode/body shape.
            if (!TryParseJson(e.Result, out statusCode, out body))
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse response.", "");
                return;
            }

            // Did we get a good result?
            if (string.IsNullOrEmpty(statusCode))
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response status code found.", "");
                return;
            }

            if (string.IsNullOrEmpty(body))
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response body found.", "");
                return;
            }

            HttpStatusCode httpStatusCode;
            // Enum.TryParse accepts a numeric string such as "200" as well as a name such as "OK".
            // A number that has no named member still parses.
            if (!Enum.TryParse(statusCode, out httpStatusCode))
            {
                InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse HTTP status code.", "");
                return;
            }

            // HttpStatusCode.OK is 200, if it is something else, something bad happened so we just want to pass
            //  the body of the response to the caller and set the status code accordingly.
            if (httpStatusCode == HttpStatusCode.OK)
            {
                // On success the body is the update file location. On any other status it is
                // passed on as the message instead.
                InvokeUpdateCheckCompleted(HttpStatusCode.OK, "", body);
                return;
            }

            InvokeUpdateCheckCompleted(httpStatusCode, body, "");
        }

        /// <summary>
        ///     Parse the result from the server, which will be JSON, but of a manageable format, although
        /// you can blank out the response code and response body arguments on error of any kind,
        /// including being able to determine whether this was a JSON response at all.
        /// </summary>
        /// <param name="json">A string representing the JSON to parse</param>
        /// <param name="statusCode">The HTTP response code in the JSON result</param>
        /// <param name="body">The HTTP response body in the JSON result</param>
        /// <returns>Truen on success, false on failure</returns>
        private static bool TryParseJson(string json, out string statusCode, out string body)
        {
            // Both outputs start empty so every false return leaves them blank.
            statusCode = string.Empty;
            body = string.Empty;

            // This is a text scan, not a JSON parser. For {"statusCode": 200, "body": "a.exe"} it
            // yields statusCode "200" and body "a.exe". The keys must appear in that order, and a
            // comma must follow the status.
            try
            {
                // JSON Format being expected
                //{
                // "statusCode": 200, (only look to the first comma)
                // "body": "c1b8be2d-58cd-4876-8378-a1a084bbdf55_V4-35.exe"
                //}

                // first, chop up the resulting JSON into "statusCode" and "body"

                // look for the text "statusCode": - 13 characters
                var statusStart = json.IndexOf("\"statusCode\":", StringComparison.OrdinalIgnoreCase);
                // Keys are matched case-insensitively.
                if (statusStart < 0) return false;

                statusStart += "\"statusCode\":".Length;

                // then find the first , that comes after there since the status code should
                // be a number that follows
                var statusEnd = json.IndexOf(',', statusStart);
                if (statusEnd < 0) return false;

                if (statusStart >= statusEnd) return false;

                statusCode = json.Substring(statusStart, statusEnd - statusStart).Trim();

                // look for the text "body": from the statusEnd - 7 characters long
                var bodyStart = json.IndexOf("\"body\":", statusEnd, StringComparison.OrdinalIgnoreCase);
                if (bodyStart < 0) return false;

                bodyStart += "\"body\":".Length;

                // find the last } to define the end of the whole thing
                var bodyEnd = json.LastIndexOf('}');
                if (bodyEnd < 0) return false;

                if (bodyStart >= bodyEnd) return false;

                // the body is what's left, which could be an error or the URL path
                body = json.Substring(bodyStart, bodyEnd - bodyStart).Trim().Trim('"');

                return true;
            }
            catch (Exception ex)
            {
                // A null json argument throws from IndexOf and ends up here as a false return.
                Tracer.TraceEvent(TraceEventType.Error, "TryParseJson failed with {0}", ex);

                return false;
            }
        }

        /// <summary>
        ///     Invoke the callback method provided by the caller of the method
        /// that created this object.
        /// </summary>
        /// <param name="statusCode">An HTTP Status Code</param>
        /// <param name="message">Message string that describes the download error</param>
        /// <param name="location">Location of software update file on the server</param>
        private void InvokeUpdateCheckCompleted(HttpStatusCode statusCode, string message, string location)
        {
            // Invoke the delegate.  Use a try block in the event that the app has
            // kept a method pointer past the SwDl object's use for it.  If the
            // delegate is bad (points to invalid memory) we can hit memory access
            // exceptions.
            try
            {
                // Exceptions thrown by the caller's callback are traced and swallowed, so they
                // never reach the web client's event thread.
                UpdateCheckCompleted.Invoke(new UpdateCheckCompletedData(statusCode, message, location));
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", ex);
            }
        }

        /// <summary>
        ///     A HTTP request timed out when the watchdog timer triggered. Call the
        /// callback with a time out result.
        /// </summary>
        protected override void OnTimedOut()
        {
            // Invoke the delegate.  Use a try block in the event that the app has
            // kept a method pointer past the SwDl object's use for it.  If the
            // delegate is bad (points to invalid memory) we can hit memory access
            // exceptions.
            try
            {
                // Timeouts are reported as RequestTimeout with an empty location, unlike the other
                // failures, which are reported as BadRequest.
                UpdateCheckCompleted.Invoke(new UpdateCheckCompletedData(HttpStatusCode.RequestTimeout,
                    "Timed out waiting for data.", ""));
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", ex);
            }
        }

        #endregion Operations
    }
}
