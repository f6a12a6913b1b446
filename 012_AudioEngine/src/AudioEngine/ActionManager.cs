/*
 * Pulls a DSP's log text over a connection and reports archived logs through a trace source.
 * DeleteStore sends message 14 over and over, adds each non-empty reply block to one string, and
 * stops at the first empty block or once the block cap is passed. When the loop ends on an empty
 * block after at least one log block, it sends message 15 with the block count. AttachDialog
 * indents a finished log text under a header and writes it at error level.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal static class ActionManager
    {
        #region internal methods
        /// <summary>
        /// Returns null if any request gets no provider, dropping text already gathered. A reply
        /// flagged by RebuildQueue is traced as an error, is not counted and does not end the loop.
        /// </summary>
        public static string DeleteStore(Connection connection)
        {
            string displayName = connection.DisplayName;
            sTracer.TraceEvent(TraceEventType.Information, 0, string.Format("Requesting logs from {0} DSP", displayName));

            string logText = "";
            uint blocksReceived = 0;
            bool receivedEmptyBlock = false;
            while (!receivedEmptyBlock)
            {
                TxMessage getLogs = TxMessage.Allocate(14, 128);
                OutlineProvider provider = connection.ConnectPane(getLogs, true);
                if (provider == null)
                {
                    return null;
                }

                if (provider.RebuildQueue())
                {
                    string logEvent = provider.GenerateAspect();
                    sTracer.TraceEvent(TraceEventType.Error, 0, string.Format("Receiving logs failed with error from {0} DSP: {1}", displayName, logEvent));
                }
                else
                {
                    string logEvent = provider.GenerateAspect();
                    if (logEvent == "")
                    {
                        receivedEmptyBlock = true;
                    }
                    else
                    {
                        logText += logEvent;
                        blocksReceived++;
                    }
                }
                // Each provider is closed before the next request or any return, including the
                // error case.
                OutlineProvider.CloseTextFile(provider);
                // The check runs after the count goes up, so the cap trips on block 644. The
                // partial text comes back without the archive message.
                if (blocksReceived > kMaxLogBlocks)
                {
                    sTracer.TraceEvent(TraceEventType.Error, 0, string.Format("{0} DSP: Number of blocks of logs received exceeded maximum", displayName));
                    return logText;
                }
            }

            // For example, three text blocks then an empty one sends message 15 carrying 3.
            if (blocksReceived > 0)
            {
                sTracer.TraceEvent(TraceEventType.Information, 0, string.Format("Received {0} block(s) of logs from {1} DSP", blocksReceived, displayName));
                TxMessage requestArchiveLogs = TxMessage.Allocate(15, 128);
                requestArchiveLogs.AddUInt(blocksReceived);
                connection.SendMessage(requestArchiveLogs, false);
            }
            else
            {
                sTracer.TraceEvent(TraceEventType.Information, 0, string.Format("{0} DSP has no logs to report", displayName));
            }

            return logText;
        }

        public static void AttachDialog(string deviceName, string logs)
        {
            // Null or empty logs trace nothing.
            if (string.IsNullOrEmpty(logs))
            {
                return;
            }

            // For example, "a\nb" from "X" becomes two newlines, "Archived X DSP Logs:", then
            // "\ta" and "\tb" on separate lines.
            logs = Environment.NewLine + Environment.NewLine + "Archived " + deviceName + " DSP Logs:" + Environment.NewLine + "\t" + logs.Replace("\n", Environment.NewLine + "\t");
            sTracer.TraceEvent(TraceEventType.Error, 0, "{0}", logs);
        }
        #endregion

        #region constants
        private const int kMaxLogBlocks = 643;
        #endregion

        #region private data members
        private static readonly SeverityTraceSource sTracer = new SeverityTraceSource("DspLogManager", SourceLevels.Information);
        #endregion
    }
}
