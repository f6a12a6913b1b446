/*
 * Tracks one progress callback per command ID and passes it percentage updates as command state
 * reports arrive. A handler is registered first, and each later update computes a percent and
 * passes it on. When the command is finished or removed from the queue, 100 is sent and the
 * completion event is set to release waiters. The entry is then dropped, so the ID can be
 * registered again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib.Ranges;

namespace Project
{
    internal class ProgressFeedbackHandlers
    {
        private readonly SeverityTraceSource trace;

        private readonly Dictionary<int, ProgressFeedbackData> handlers =
            new Dictionary<int, ProgressFeedbackData>();

        public ProgressFeedbackHandlers(SeverityTraceSource trace)
        {
            this.trace = trace;
        }

        public void RegisterHandler(int commandId, ProgressFeedbackData feedback)
        {
            // A second registration for an ID that is already held is refused with an error, and
            // the first handler stays in place.
            if (!handlers.ContainsKey(commandId))
            {
                handlers[commandId] = feedback;
                return;
            }

            trace.TraceEvent(TraceEventType.Error, 0,
                "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
        }

        public void UpdateProgress(int commandId, ServerCommandData commandData)
        {
            var finished = commandData.State == CommandState.CommandFinished || commandData.State == CommandState.RemovedFromQueue;
            // A finished or removed command always reports 100 whatever its CompletionPercent,
            // while an unfinished one is passed through RangeLimit(0, 99).
            int percent = finished ? 100 : commandData.CompletionPercent.RangeLimit(0, 99);
            try
            {
                if (handlers.ContainsKey(commandId))
                {
                    ProgressFeedbackData feedback = handlers[commandId];
                    try
                    {
                        if (feedback.Handler != null) feedback.Handler(this, new IntValueEventArgs(percent));
                    }
                    finally
                    {
                        if (finished)
                        {
                            // Waiters are released and the entry is removed only after delivery
                            // of the final progress value has been attempted.
                            feedback.CompletionResetEvent.Set();
                            handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Handler exceptions end up here after the finally block has run, so completion is
                // still signalled and the failure is logged instead of reaching the caller.
                trace.TraceEvent(TraceEventType.Error, 0, "Exception when calling event handler for command ID {0}: {1}",
                    commandId, ex);
            }
        }
    }
}
