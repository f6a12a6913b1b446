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
    /// Registers command event handlers with Command Interpreter Mediators and invoke them when their
    /// progress events are sent.
    /// </summary>
    class WindowInvokerEditorSerializer
    {
        /// <summary>
        /// Tracing for connection events.
        /// </summary>
        private readonly SeverityTraceSource trace;

        /// <summary>
        /// Command ID progress feedback data.
        /// </summary>
        private readonly Dictionary<int, ProgressFeedbackData> feedbackData = new Dictionary<int, ProgressFeedbackData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowInvokerEditorSerializer"/> class.
        /// </summary>
        public WindowInvokerEditorSerializer(SeverityTraceSource trace)
        {
            this.trace = trace;
        }


        /// <summary>
        /// Register a progress event handler for the command ID.
        /// </summary>
        /// <param name="commandId">The command ID.</param>
        /// <param name="feedback">Completion feedback and event data.</param>
        public void PublishSelection(int commandId, ProgressFeedbackData feedback)
        {
            // The first registration for a command ID wins; later ones are logged and ignored
            // until the entry is removed when the command finishes.
            if (!feedbackData.ContainsKey(commandId))
            {
                feedbackData[commandId] = feedback;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }

        /// <summary>
        /// Find the handler for this command ID and invoke it with the percent complete and finished flag.
        /// </summary>
        public void UncheckStream(int commandId, ServerCommandData commandData)
        {
            bool isFinished = commandData.State == CommandState.CommandFinished ||
                              commandData.State == CommandState.RemovedFromQueue;
            // 100 is reserved for finished commands; a running command is held to 0-99, so a
            // report of 100 before completion shows as 99.
            int percentComplete = isFinished ? 100 : commandData.CompletionPercent.RangeLimit(0, 99);

            try
            {
                // The dictionary has no lock, so registration and progress updates are expected to
                // run on one thread.
                if (feedbackData.ContainsKey(commandId))
                {
                    ProgressFeedbackData progressFeedbackData = feedbackData[commandId];

                    try
                    {
                        if (progressFeedbackData.Handler != null)
                        {
                            progressFeedbackData.Handler(this, new IntValueEventArgs(percentComplete));
                        }
                    }
                    finally
                    {
                        // Command is finished: release CommandInterpreter thread and remove feedback item
                        if (isFinished)
                        {
                            // Setting the event releases the thread waiting on this command; the entry
                            // is then removed so the ID can be registered again.
                            progressFeedbackData.CompletionResetEvent.Set();
                            feedbackData.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the handler are logged rather than thrown, so the progress
                // source keeps running.
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Exception when calling event handler for command ID {0}: {1}", commandId, exception);
            }
        }
    }
}
