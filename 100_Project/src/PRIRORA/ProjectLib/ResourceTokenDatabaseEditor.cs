/*
 * Keeps at most one progress handler for each command ID and passes command updates to it as a
 * percentage. A command counts as complete once it is finished or has been removed from the queue.
 * Completion reports 100, signals the registered reset event and drops the entry, so later updates
 * for that ID are ignored. Exceptions from handlers are traced and not passed on. The dictionary
 * is used without any lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;
namespace PRIRORA.ProjectLib
{
    class CommandFeedbackHandlers
    {
        #region Constructors and Destructors

        public CommandFeedbackHandlers(SeverityTraceSource traceSource)
        {
            trace = traceSource;
        }

        #endregion

        #region Public Methods

        public void RegisterHandler(int commandId, ProgressFeedbackData feedbackData)
        {
            // A second registration for the same ID is logged and dropped, and the first handler
            // stays in place.
            if (!handlers.ContainsKey(commandId))
            {
                handlers[commandId] = feedbackData;
            }
            else
            {
                trace.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }

        public void NotifyHandler(int commandId, ServerCommandData commandData)
        {
            bool complete =
                commandData.State == CommandState.CommandFinished
                || commandData.State == CommandState.RemovedFromQueue;

            // Only a complete command reports 100. Otherwise the value is limited to between 0 and
            // 99, so a running command reporting 150 gives 99, and one reporting -5 gives 0.
            int percentComplete = 
                complete 
                    ? 100 
                    : commandData.CompletionPercent.RangeLimit(0, 99);

            try
            {
                // Updates for IDs that were never registered, or that have already completed, are
                // silently ignored.
                if (handlers.ContainsKey(commandId))
                {
                    ProgressFeedbackData data = handlers[commandId];

                    var handler = data.Handler;
                    try
                    {
                        if (handler != null)
                        {
                            handler(this, new IntValueEventArgs(percentComplete));
                        }
                    }
                    finally
                    {
                        // On completion the waiter is released and the entry dropped, so later updates
                        // for this ID are ignored, even when the handler throws.
                        if (complete)
                        {
                            data.CompletionResetEvent.Set();
                            handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // This runs after the finally block has already signalled and removed a completed
                // entry, and the exception is not rethrown.
                trace.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "Exception when calling event handler for command ID {0}: {1}", 
                    commandId, 
                    e);
            }
        }

        #endregion

        #region Fields

        private readonly SeverityTraceSource trace;

        private readonly Dictionary<int, ProgressFeedbackData> handlers =
            new Dictionary<int, ProgressFeedbackData>();

        #endregion
    }
}
