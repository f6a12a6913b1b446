using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;

namespace Project
{
    /// <summary>
    /// Keeps one progress handler per command ID and passes server command progress to it as a
    /// percentage. ShowNetwork registers a handler; AttachWindow reports each update to it. A
    /// finished or removed-from-queue state reports 100, sets the handler's completion event and
    /// drops the handler, so each registration gets exactly one completion.
    /// </summary>
    class DiskManagerOutlineAttribute
    {
        private readonly SeverityTraceSource trace;

        /// <summary>
        /// An entry lives from its ShowNetwork call until the first completing update for that
        /// command ID.
        /// </summary>
        private readonly Dictionary<int, ProgressFeedbackData> handlers = new Dictionary<int, ProgressFeedbackData>();

        public DiskManagerOutlineAttribute(SeverityTraceSource trace)
        {
            this.trace = trace;
        }

        public void ShowNetwork(int commandId, ProgressFeedbackData feedbackHandlerData)
        {
            // The first handler for a command ID wins; later registrations are traced as errors
            // and ignored, and the original stays in place.
            if (!handlers.ContainsKey(commandId))
            {
                handlers[commandId] = feedbackHandlerData;
                return;
            }

            trace.TraceEvent(TraceEventType.Error, 0,
                "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
        }

        public void AttachWindow(int commandId, ServerCommandData feedback)
        {
            bool workComplete = (feedback.State == CommandState.CommandFinished) || 
                (feedback.State == CommandState.RemovedFromQueue);
            // Running commands are clamped to 0–99, so a reported 100 while still running shows 99
            // and -5 shows 0; only a finished or removed state yields 100.
            int percent = workComplete ? 100 : feedback.CompletionPercent
                .RangeLimit(0, 99); // never say 100% until really 100%

            try
            {
                // Updates for unknown or already completed command IDs are dropped without a
                // trace.
                if (handlers.ContainsKey(commandId))
                {
                    var progressInfo = handlers[commandId];

                    try
                    {
                        progressInfo.Handler?.Invoke(this, new IntValueEventArgs(percent));
                    }
                    finally
                    {
                        // In finally so that the completion event is set and the entry removed
                        // even if the handler throws; that exception then reaches the outer catch
                        // and is only traced.
                        if (workComplete)
                        {
                            progressInfo.CompletionResetEvent.Set();
                            handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error,
                    0,
                    "Exception when calling event handler for command ID {0}: {1}", commandId, e);
            }
        }
    }
}
