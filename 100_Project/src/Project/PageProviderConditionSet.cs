/*
 * Tracks progress callbacks for server commands by command ID. DeleteStore registers a
 * ProgressFeedbackData for an ID, and AttachDialog turns each status update into a percent for
 * that entry's handler. When a command reaches a completion state, AttachDialog signals the
 * entry's reset event and removes the entry, even if the handler throws. The dictionary is used
 * without a lock.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;

namespace Project
{
    internal class PageProviderConditionSet
    {
        #region Member Variables

        private readonly SeverityTraceSource _databaseTraceSource;
        /// <summary>
        /// Holds at most one entry per command ID, which is removed once the command completes.
        /// </summary>
        private readonly Dictionary<int, ProgressFeedbackData> _requests = new Dictionary<int, ProgressFeedbackData>();

        #endregion

        #region Construction and Destruction

        public PageProviderConditionSet(SeverityTraceSource databaseTraceSource)
        {
            _databaseTraceSource = databaseTraceSource;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A duplicate ID is logged and ignored, so the first registration stays in place.
        /// </summary>
        public void DeleteStore(int commandId, ProgressFeedbackData request)
        {
            if (!_requests.ContainsKey(commandId))
            {
                _requests[commandId] = request;
            }
            else
            {
                _databaseTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }

        public void AttachDialog(int commandId, ServerCommandData result)
        {
            // A command counts as done when it finished or was removed from the queue.
            var isCompleted = result.State == CommandState.CommandFinished || result.State == CommandState.RemovedFromQueue;
            // Completed commands report 100. Running ones pass through RangeLimit(0, 99), so 100
            // is reserved for completion.
            var validPercent = isCompleted ? 100 : result.CompletionPercent.RangeLimit(0, 99);

            // A handler that throws is logged and does not reach the caller. A finished command
            // is still signalled and its entry removed.
            try
            {
                // An update for an unregistered ID is dropped silently.
                if (_requests.ContainsKey(commandId))
                {
                    var requestBlock = _requests[commandId];

                    requestBlock.Handler?.Invoke(
                        this, new IntValueEventArgs(validPercent));

                    if (isCompleted)
                    {
                        // Waiters on the reset event are released before the entry is removed.
                        requestBlock.CompletionResetEvent.Set();
                        _requests.Remove(commandId);
                    }
                }
            }
            catch (System.Exception ex)
            {
                _databaseTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Exception when calling event handler for command ID {0}: {1}", commandId, ex);

                // If the handler threw, the signal and removal steps above were skipped, so they
                // are repeated here for completed commands.
                if (isCompleted && _requests.ContainsKey(commandId))
                {
                    _requests[commandId].CompletionResetEvent.Set();
                    _requests.Remove(commandId);
                }
            }
        }

        #endregion
    }
}
