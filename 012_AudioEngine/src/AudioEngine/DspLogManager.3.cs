/*
 * Pulls a DSP's logs over its connection one text block at a time, then tells the DSP how many
 * blocks it received, and separately formats archived logs for the trace output. RetrieveLogs
 * sends request message 14 again and again, adding each non-empty block to the result, until an
 * empty block arrives. A null reply gives up with null, and going past the block cap returns what
 * was gathered without sending the count.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Retrieve logs from target DSP
    /// </summary>
    internal static class DspLogManager
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DspLogManager", SourceLevels.Information);

        /// <summary>
        /// The check runs after each reply, so retrieval stops once the count reaches 644 non-empty
        /// blocks.
        /// </summary>
        private const int MaxLogBlocks = 643;

        /// <summary>
        /// Gets logs from specified connection
        /// </summary>
        public static string RetrieveLogs(Connection connection)
        {
            string text = connection.DisplayName;
            Trace.TraceEvent(TraceEventType.Information, 0, "Requesting logs from {0} DSP", text);
            string text2 = "";
            uint num = 0;
            bool flag = false;
            // The loop ends only on an empty block; a reply for which ConnectPage is true is
            // logged and neither adds text nor counts toward the cap.
            while (!flag)
            {
                TxMessage txMessage = TxMessage.Allocate(14, 128);
                BookmarkSet bookmarkSet = connection.ShowEmulator(txMessage, true);
                if (bookmarkSet == null)
                {
                    // A null reply drops any blocks already gathered and skips the count message.
                    return null;
                }
                if (bookmarkSet.ConnectPage())
                {
                    string text3 = bookmarkSet.SearchClient();
                    Trace.TraceEvent(TraceEventType.Error, 0, "Receiving logs failed with error from {0} DSP: {1}", text, text3);
                }
                else
                {
                    string text4 = bookmarkSet.SearchClient();
                    if (text4 == "")
                    {
                        flag = true;
                    }
                    else
                    {
                        text2 += text4;
                        num += 1u;
                    }
                }
                // Runs on every reply, error replies included, before the cap is checked.
                BookmarkSet.FormatTextFile(bookmarkSet);
                if (num > MaxLogBlocks)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "{0} DSP: Number of blocks of logs received exceeded maximum", text);
                    return text2;
                }
            }
            // Message 15 carrying the block count is sent only when at least one block arrived and
            // the loop ended on an empty block.
            if (num > 0u)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Received {0} block(s) of logs from {1} DSP", num, text);
                TxMessage txMessage2 = TxMessage.Allocate(15, 128);
                txMessage2.AddUInt(num);
                connection.SendMessage(txMessage2, false);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} DSP has no logs to report", text);
            }
            return text2;
        }

        /// <summary>
        /// Writes archived DSP logs to the trace output
        /// </summary>
        public static void TraceArchivedLogs(string dspName, string logs)
        {
            if (string.IsNullOrEmpty(logs))
            {
                return;
            }
            // For dspName "Main" and logs "a\nb", the result is two newlines, "Archived Main DSP
            // Logs:", a newline, then "\ta", a newline and "\tb", so every log line is indented by
            // a tab.
            logs = Environment.NewLine + Environment.NewLine + "Archived " + dspName + " DSP Logs:" + Environment.NewLine + "\t" + logs.Replace("\n", Environment.NewLine + "\t");
            Trace.TraceEvent(TraceEventType.Error, 0, "{0}", logs);
        }
    }
}
