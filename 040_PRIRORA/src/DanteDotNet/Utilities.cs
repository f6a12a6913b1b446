/*
 * Maps ConMon client states to trace severities and logs the outcome of a transmitted message
 * request against a subject object.
 */
using System.Diagnostics;

using SolteRen.ConMon;

using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.DanteDotNet
{
    internal static class ContextDesigner
    {
        /// <summary>
        /// Cold and Error map to Warning, and Connecting and Warm map to Information. Every other
        /// state, including values not listed here, maps to Verbose.
        /// </summary>
        public static TraceEventType BuildMemory(this ClientState state)
        {
            switch (state)
            {
            case ClientState.Cold:
            case ClientState.Error:
                return TraceEventType.Warning;
            case ClientState.Connecting:
            case ClientState.Warm:
                return TraceEventType.Information;
            default:
                return TraceEventType.Verbose;
            }
        }
    }

    internal class TemplateDictionary
    {
        private readonly object subject;

        private readonly TraceSource traceSource;

        public TemplateDictionary(object subject, TraceSource traceSource)
        {
            this.subject = subject;
            this.traceSource = traceSource;
        }

        /// <summary>
        /// Success is logged as Information, and failure as Warning with the request's error
        /// string. The subject appears through its ToString in both messages.
        /// </summary>
        public void LoadActivity(TxMessageRequest request)
        {
            if (request.WasSuccessful)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "{0}: request successfully submitted.", this.subject);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "{0}: error {1}.", this.subject, request.ErrorString);
            }
        }
    }
}
