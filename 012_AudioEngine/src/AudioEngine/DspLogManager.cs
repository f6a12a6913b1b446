/*
 * Fetches a DSP's stored logs over a connection one block at a time, and formats archived logs for
 * tracing. GetLogsFromDsp sends request message 14 repeatedly and appends each non-empty text
 * block. It stops on an error reply or an empty block. When at least one block arrived, it sends
 * message 15 carrying the block count.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal static class DspLogManager
    {
        /// <summary>
        /// Caps the loop: once the count reaches 644, the collected text is returned without
        /// sending the count message.
        /// </summary>
        private const int MaxLogBlocks = 643;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DspLogManager", SourceLevels.Information);

        public static string GetLogsFromDsp(Connection connection)
        {
            string dspName = connection.DisplayName;
            Log.TraceEvent(TraceEventType.Information, 0, "Requesting logs from {0} DSP", dspName);
            string result = "";
            uint num = 0U;
            bool flag = false;
            while (!flag)
            {
                TxMessage txMessage = TxMessage.Allocate(14, 128);
                // A null reply returns null at once, which discards the blocks already gathered
                // and sends no count.
                TemplateSet templateSet = connection.InsertGroup(txMessage, true);
                if (templateSet == null)
                {
                    return null;
                }
                // A failed reply is logged and ends the loop; blocks already collected are still
                // acknowledged.
                if (templateSet.InsertGroup())
                {
                    string text = templateSet.SaveMenu();
                    Log.TraceEvent(TraceEventType.Error, 0, "Receiving logs failed with error from {0} DSP: {1}", dspName, text);
                    flag = true;
                }
                else
                {
                    string text2 = templateSet.SaveMenu();
                    // An empty block marks the end of the logs.
                    if (text2 == "")
                    {
                        flag = true;
                    }
                    else
                    {
                        result += text2;
                        num += 1U;
                    }
                }
                // Each reply is passed to TemplateSet.SelectAssistant after its text is read, on
                // both the error and the success branch.
                TemplateSet.SelectAssistant(templateSet);
                if (num > MaxLogBlocks)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "{0} DSP: Number of blocks of logs received exceeded maximum", dspName);
                    return result;
                }
            }
            // A DSP that sent no blocks gets no count message.
            if (num > 0U)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "Received {0} block(s) of logs from {1} DSP", num, dspName);
                TxMessage txMessage2 = TxMessage.Allocate(15, 128);
                txMessage2.AddUInt(num);
                connection.SendMessage(txMessage2, false);
            }
            else
            {
                Log.TraceEvent(TraceEventType.Information, 0, "{0} DSP has no logs to report", dspName);
            }
            return result;
        }

        public static void TraceArchivedLogs(string dspName, string logs)
        {
            if (string.IsNullOrEmpty(logs))
            {
                return;
            }
            // Example: for dspName X and logs "a\nb", the output is two newlines, "Archived X DSP
            // Logs:", a newline, then "\ta", a newline and "\tb", so every log line is indented by
            // one tab; it is logged at Error level.
            logs = $"{Environment.NewLine}{Environment.NewLine}Archived {dspName} DSP Logs:{Environment.NewLine}\t{logs.Replace("\n", Environment.NewLine + "\t")}";
            Log.TraceEvent(TraceEventType.Error, 0, "{0}", logs);
        }
    }
}
