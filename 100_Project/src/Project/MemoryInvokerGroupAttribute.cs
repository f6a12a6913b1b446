/*
 * Keeps one progress handler per command ID and passes each command state update to it as a
 * percentage. A handler is registered with AttachConnection. It stays registered until
 * DeployControl sees a finished or removed-from-queue state, at which point its completion event
 * is set and the entry is dropped.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib.Ranges;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Maps feedback as a percent complete for command identifiers.
    /// </summary>
    class MemoryInvokerGroupAttribute
    {
        private readonly SeverityTraceSource traceSource;
        readonly Dictionary<int, ProgressFeedbackData> handlers = new Dictionary<int, ProgressFeedbackData>();

        public MemoryInvokerGroupAttribute(SeverityTraceSource traceSource)
        {
            this.traceSource = traceSource;
        }

        public void AttachConnection(int commandId, ProgressFeedbackData feedbackHandler)
        {
            // A second registration for the same ID is rejected and traced, and the first handler
            // stays in place.
            if (!handlers.ContainsKey(commandId))
            {
                handlers[commandId] = feedbackHandler;
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }

        public void DeployControl(int commandId, ServerCommandData commandData)
        {
            bool isComplete = commandData.State == CommandState.CommandFinished || (commandData.State == CommandState.RemovedFromQueue);
            // The value 100 is reserved for completion. A running command that reports 100 is
            // limited to 99, so handlers only see 100 once the command has finished or left the
            // queue.
            int value = (isComplete) ? 100 : RangeLimitHelper.RangeLimit(commandData.CompletionPercent, 0, 99);
            try
            {
                if (handlers.ContainsKey(commandId))
                {
                    var feedback = handlers[commandId];
                    try
                    {
                        feedback.Handler?.Invoke(this, new IntValueEventArgs(value));
                    }
                    finally
                    {
                        // This runs in finally so the reset event is signalled and the entry
                        // removed even if the handler throws. That exception then reaches the
                        // outer catch and is traced.
                        if (isComplete)
                        {
                            feedback.CompletionResetEvent.Set();
                            handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when calling event handler for command ID {0}: {1}", commandId, ex);
            }
        }
    }
}
