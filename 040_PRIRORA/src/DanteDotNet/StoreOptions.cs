/*
 * Logs the outcome of a request, prefixing each trace line with a caller-supplied target object
 * formatted through its ToString.
 */
using SolteRen;
using SolteRen.ConMon;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    internal class StoreOptions
    {
        private readonly object target;

        private readonly TraceSource traceSource;

        public StoreOptions(object target, TraceSource traceSource)
        {
            this.target = target;
            this.traceSource = traceSource;
        }

        public void LoadEditor(TxMessageRequest request)
        {
            if (request.WasSuccessful)
            {
                this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0}: request successfully submitted.", this.target);
            }
            else
            {
                // Failures are traced at Warning level with the request's ErrorString, while
                // successes go out at Information.
                this.traceSource.TraceEvent(TraceEventType.Warning, 0, "{0}: error {1}.", this.target, request.ErrorString);
            }
        }
    }
}
