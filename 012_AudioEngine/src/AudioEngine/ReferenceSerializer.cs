using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Performs the actual logging of DSP logs
    /// </summary>
    internal static class ReferenceSerializer
    {
        /// <summary>
        /// Information level is set here so block counts and the no-log case are traced.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("DspLogManager", SourceLevels.Information);

        /// <summary>
        /// Limits how many blocks are read, so a DSP that never sends an empty block cannot loop
        /// forever.
        /// </summary>
        private const int MaxNumLogBlocks = 643;

        /// <summary>
        /// Keeps requesting log blocks until an empty one arrives, then acknowledges how many were
        /// received.
        /// </summary>
        public static string ReplaceControl(Connection connection)
        {
            string connectionName = connection.DisplayName;

            traceSource.TraceEvent(TraceEventType.Information,
                0,
                "Requesting logs from {0} DSP",
                connectionName);

            // Log DSP
            string logOutput = "";
            // Only non-empty blocks are counted; an error reply ends the loop.
            uint numBlocks = 0;
            bool terminate = false;

            while (!terminate)
            {
                // Send log block ready message
                TxMessage message = TxMessage.Allocate(14, 128);
                // Sent synchronously, so the reply comes back as the returned action.
                TemplateScope action = connection.ConnectFunction(message, true);

                // Synchronous message so the action should never be null
                if (action == null)
                {
                    // Returns null, not an empty string, so callers can tell a failed exchange
                    // from an empty log.
                    return null;
                }

                // Check for error
                if (action.NavigateSymbol())
                {
                    string error = action.DeployDrive();
                    traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "Receiving logs failed with error from {0} DSP: {1}",
                        connectionName,
                        error);
                    terminate = true;
                }
                else
                {
                    // Get the block
                    string block = action.DeployDrive();

                    // If the block is empty then we're all done
                    if (block == "")
                    {
                        // An empty block marks the end of the log and is not counted.
                        terminate = true;
                    }
                    else
                    {
                        // Concat it to the currently built log
                        logOutput += block;
                        // Repeated string concatenation; up to 644 blocks can be joined.
                        numBlocks++;
                    }
                }

                // Finished with message
                TemplateScope.OpenDatabase(action);

                // Check for buggy endless loop
                if (numBlocks > MaxNumLogBlocks)
                {
                    // Hit on the 644th block; the log is returned without the receipt message, so
                    // the DSP keeps its log.
                    traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "{0} DSP: Number of blocks of logs received exceeded maximum",
                        connectionName);

                    // Returns the partial log gathered so far.
                    return logOutput;
                }
            }

            // Confirm receipt of log blocks from DSP (absence of confirm is how DSP knows when to get rid of log)
            if (numBlocks > 0)
            {
                traceSource.TraceEvent(TraceEventType.Information,
                    0,
                    "Received {0} block(s) of logs from {1} DSP",
                    numBlocks,
                    connectionName);

                // Message 15 carries the block count; without it the DSP keeps its log for the
                // next request.
                TxMessage message = TxMessage.Allocate(15, 128);
                message.AddUInt(numBlocks);

                connection.SendMessage(message, false);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Information,
                    0,
                    "{0} DSP has no logs to report",
                    connectionName);
            }

            // Returns an empty string when the DSP had nothing to report.
            return logOutput;
        }

        /// <summary>
        /// Simply log the specified logs
        /// </summary>
        /// <param name="dspName">log source</param>
        /// <param name="logs">logs to archive</param>
        public static void LoadCondition(string dspName, string logs)
        {
            // Don't log empty archives
            if (string.IsNullOrEmpty(logs))
            {
                return;
            }

            // Each line of the log is indented with a tab under an "Archived <name> DSP Logs:"
            // header, e.g. "a\nb" becomes "\ta", newline, "\tb".
            logs = (Environment.NewLine + Environment.NewLine + "Archived " + dspName + " DSP Logs:"
                + Environment.NewLine + "\t" + logs.Replace("\n", Environment.NewLine + "\t"));

            // Written at Error level so archived logs are recorded under the strictest trace
            // filter.
            traceSource.TraceEvent(TraceEventType.Error, 0, "{0}", logs);
        }
    }
}
