/*
 * Keeps at most one progress entry per command ID and turns each command update into a percentage
 * for that entry's handler. A finished or removed command gets 100, signals its completion event
 * and loses its entry, so later updates for that ID do nothing. The class does no locking; its
 * caller serializes access.
 */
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
    ///     Progress feedback handlers registered by command ID
    /// </summary>
    internal class CommandFeedbackHandlers
    {
        private readonly SeverityTraceSource m_tracer;

        private readonly Dictionary<int, ProgressFeedbackData> m_handlers =
            new Dictionary<int, ProgressFeedbackData>();

        public CommandFeedbackHandlers(SeverityTraceSource tracer)
        {
            m_tracer = tracer;
        }

        /// <summary>
        /// The first registration for an ID wins; a duplicate is logged and ignored.
        /// </summary>
        public void RegisterHandler(int commandId, ProgressFeedbackData data)
        {
            if (!m_handlers.ContainsKey(commandId))
            {
                m_handlers[commandId] = data;
                return;
            }

            m_tracer.TraceEvent(TraceEventType.Error, 0,
                "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
        }

        public void NotifyHandler(int commandId, ServerCommandData data)
        {
            var finished = data.State == CommandState.CommandFinished ||
                           data.State == CommandState.RemovedFromQueue;
            // 100 is kept for finished commands: an executing command reporting 100 gives 99, and
            // -5 gives 0.
            var percent = finished ? 100 : RangeLimitHelper.RangeLimit(data.CompletionPercent, 0, 99);
            try
            {
                if (m_handlers.ContainsKey(commandId))
                {
                    var feedback = m_handlers[commandId];
                    try
                    {
                        feedback.Handler?.Invoke(this, new IntValueEventArgs(percent));
                    }
                    finally
                    {
                        if (finished)
                        {
                            feedback.CompletionResetEvent.Set();
                            m_handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_tracer.TraceEvent(TraceEventType.Error, 0,
                    "Exception when calling event handler for command ID {0}: {1}", commandId, ex);
            }
        }
    }
}
