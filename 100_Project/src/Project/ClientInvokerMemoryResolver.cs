/*
 * Keeps one progress handler per command ID and turns each incoming ServerCommandData into a
 * percentage for that handler. A command counts as finished when it reaches CommandFinished or is
 * removed from the queue. On finish, the registered reset event is signalled and the entry is
 * dropped, so the ID can be registered again. Duplicate registrations are logged and ignored.
 */
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;


namespace Project {

    /// <summary>
    /// This class helps the client to invoke delegates in generated code to inform the client application that processing underway on the remote object has been completed.. 
    /// </summary>
    internal class ClientInvokerMemoryResolver {

        private readonly SeverityTraceSource severity;
        /// <summary>
        /// An entry lives from registration until the first finished or removed-from-queue state
        /// arrives for its command ID.
        /// </summary>
        private readonly Dictionary<int, ProgressFeedbackData> handlers = new Dictionary<int, ProgressFeedbackData>();

        public ClientInvokerMemoryResolver(SeverityTraceSource severity) {
            this.severity = severity;
        }

        public void RegisterProgressHandler(int commandId, ProgressFeedbackData info) {
            if (!handlers.ContainsKey(commandId)) {
                handlers[commandId] = info;
            }
            else {
                // The first registration is kept, and the later one is discarded after logging.
                severity.TraceEvent(TraceEventType.Error, 0, 
                    "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }

        public void Invoke(int commandId, ServerCommandData state) {

            // this registers 100% when removed from service queue
            bool finished = (state.State == CommandState.CommandFinished) || (state.State == CommandState.RemovedFromQueue);
            // Unfinished commands are passed through RangeLimit(0, 99), so only a finished state
            // reports 100.
            int intPercent = finished ? 100 : state.CompletionPercent.RangeLimit(0, 99);

            try
            {
                // Updates for command IDs with no registered handler are ignored without logging.
                if (handlers.ContainsKey(commandId))
                {

                    ProgressFeedbackData invoker = handlers[commandId];
                    try
                    {
                        if (invoker.Handler != null)
                        {
                            IntValueEventArgs args = new IntValueEventArgs(intPercent);
                            invoker.Handler(this, args);
                        }
                    }
                    finally
                    {
                        // Because this runs in a finally block, waiters are released and the entry
                        // is removed even when the handler throws. That exception is then caught
                        // and traced below.
                        if (finished)
                        {
                            invoker.CompletionResetEvent.Set();
                            handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (System.Exception e) {
                // Exceptions are traced and not rethrown, so one failing handler does not break
                // the caller.
                severity.TraceEvent(TraceEventType.Error, 0, "Exception when calling event handler for command ID {0}: {1}", commandId, e);
            }
        }
    }
}
