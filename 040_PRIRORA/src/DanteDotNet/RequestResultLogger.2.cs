/*
 * Writes the outcome of a submitted TxMessageRequest to a trace source, prefixing each message
 * with the owner object that holds the logger.
 */
using System.Diagnostics;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet
{
    internal class RequestResultLogger
    {
        private readonly object owner;
        private readonly TraceSource traceSource;

        public RequestResultLogger(object owner, TraceSource traceSource)
        {
            this.owner = owner;
            this.traceSource = traceSource;
        }

        public void LogResult(TxMessageRequest request)
        {
            // A success is traced as Information. A failure is traced as Warning and includes the
            // request's ErrorString. Both use event id 0.
            if (request.WasSuccessful)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "{0}: request successfully submitted.", this.owner);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "{0}: error {1}.", this.owner,
                    request.ErrorString);
            }
        }
    }
}
