/*
 * Logs the outcome of a transmitted message request, prefixing each line with the context object's
 * string form so entries can be told apart.
 */
using SolteRen.ConMon;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    internal class RequestTracer
    {
        private readonly object context;
        private readonly TraceSource traceSource;

        public RequestTracer(object context, TraceSource traceSource)
        {
            this.context = context;
            this.traceSource = traceSource;
        }

        public void OnRequestCompleted(TxMessageRequest request)
        {
            if (request.WasSuccessful)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "{0}: request successfully submitted.", context);
            }
            else
            {
                // Failures are traced at Warning, so a switch set to Warning shows them while
                // hiding the Information-level success lines.
                traceSource.TraceEvent(TraceEventType.Warning, 0, "{0}: error {1}.", context, request.ErrorString);
            }
        }
    }
}
