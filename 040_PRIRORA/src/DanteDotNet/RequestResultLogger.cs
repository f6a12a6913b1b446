/*
 * Writes the outcome of a transmitted message request to a trace source, tagging every line with a
 * source object.
 */
namespace PRIRORA.DanteDotNet
{
    using System.Diagnostics;
    using SolteRen.ConMon;

    internal class RequestResultLogger
    {
        /// <summary>
        /// Only formatted into messages, so its ToString text shows in each log line.
        /// </summary>
        private readonly object source;
        private readonly TraceSource traceSource;

        public RequestResultLogger(object source, TraceSource traceSource)
        {
            this.source = source;
            this.traceSource = traceSource;
        }

        /// <summary>
        /// Successful requests log at Information; failures log at Warning with the request's
        /// ErrorString, both with event id 0.
        /// </summary>
        public void LogResult(TxMessageRequest request)
        {
            if (request.WasSuccessful)
            {
                this.traceSource.TraceEvent(
                                          TraceEventType.Information,
                                          0,
                                          "{0}: request successfully submitted.",
                                          this.source);
            }
            else
            {
                this.traceSource.TraceEvent(
                                          TraceEventType.Warning,
                                          0,
                                          "{0}: error {1}.",
                                          this.source,
                                          request.ErrorString);
            }
        }
    }
}
