/*
 * Routes progress updates for server commands to handlers registered per command ID.
 * ConnectToolbox stores one ProgressFeedbackData for each ID. SortStore turns each
 * ServerCommandData update into a percentage and invokes that ID's handler. When the update marks
 * the command as finished or removed from the queue, it also signals the completion reset event
 * and drops the registration. Exceptions thrown by a handler are logged as errors and are not
 * passed back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.Severity;

namespace Project
{
    internal class StubSiteDirectoryManager
    {
        private readonly SeverityTraceSource trace;
        private readonly Dictionary<int, ProgressFeedbackData> handlers = new Dictionary<int, ProgressFeedbackData>();

        public StubSiteDirectoryManager(SeverityTraceSource trace)
        {
            this.trace = trace;
        }

        public void ConnectToolbox(int commandId, ProgressFeedbackData feedbackData)
        {
            // A second registration for an ID that is still pending is logged as an error and
            // ignored, and the first handler stays in place.
            if (!handlers.ContainsKey(commandId))
            {
                handlers[commandId] = feedbackData;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }

        public void SortStore(int commandId, ServerCommandData commandData)
        {
            // A command counts as ended whether it finished or was removed from the queue; both
            // cases follow the same completion path.
            var flag = commandData.State == CommandState.CommandFinished || commandData.State == CommandState.RemovedFromQueue;
            // A command that has not ended has its percentage passed through RangeLimit with
            // bounds 0 and 99, so only an ended command reports 100.
            var num = flag ? 100 : RangeLimitHelper.RangeLimit(commandData.CompletionPercent, 0, 99);
            try
            {
                // Updates for an ID with no registered handler are dropped without logging.
                if (handlers.ContainsKey(commandId))
                {
                    var feedbackData = handlers[commandId];
                    try
                    {
                        feedbackData.Handler?.Invoke(this, new IntValueEventArgs(num));
                    }
                    finally
                    {
                        // The finally block sets the completion event and removes the entry even
                        // when the handler throws. Otherwise waiters would stay blocked, and a
                        // later registration for the same ID would be rejected.
                        if (flag)
                        {
                            feedbackData.CompletionResetEvent.Set();
                            handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The handler's exception propagates out of the finally block and stops here, so
                // SortStore itself does not throw for handler failures.
                trace.TraceEvent(TraceEventType.Error, 0, "Exception when calling event handler for command ID {0}: {1}", commandId, ex);
            }
        }
    }
}
