/*
 * Pulls a DSP's log text over a connection one block at a time, and formats archived logs for
 * tracing. RequestLogs repeatedly sends a DspLog request and appends each non-empty reply. The
 * loop ends on an empty reply, an error reply or the block limit. It then sends a DspLogClr
 * message carrying the number of blocks received. TraceArchivedLogs is independent and only
 * reformats and traces text already obtained.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using System.Diagnostics;
using System;

namespace AudioEngine
{
    static class DspLogManager
    {
        /// <summary>
        /// The check runs after a block is appended, so up to 644 blocks are kept before the early
        /// return, and that path sends no clear message.
        /// </summary>
        const int MaxLogBlocks = 643;
        private static readonly SeverityTraceSource log = new SeverityTraceSource("DspLogManager", SourceLevels.Information);

        public static string RequestLogs(Connection connection)
        {
            string dspName = connection.DisplayName;

            log.TraceEvent(TraceEventType.Information, 0, "Requesting logs from {0} DSP", dspName);

            string logs = "";
            uint blockCount = 0;
            bool finished = false;

            while (!finished)
            {
                TxMessage request = TxMessage.Allocate((ushort)Opcodes.DspLog, 128);

                DeviceConverter reply = connection.SortGroup(request, true);

                if (reply == null)
                {
                    // A null reply returns null from the whole method, discarding any blocks
                    // already collected and sending no clear.
                    return null;
                }

                // An error reply adds no text and ends the loop.
                if (reply.EnableClient())
                {
                    string text = reply.FormatMenu();
                    log.TraceEvent(TraceEventType.Error, 0, "Receiving logs failed with error from {0} DSP: {1}", dspName, text);
                    finished = true;
                }
                else
                {
                    string text = reply.FormatMenu();
                    // An empty block marks the end of the DSP's logs.
                    if (text == "")
                    {
                        finished = true;
                    }
                    else
                    {
                        logs += text;
                        blockCount++;
                    }
                }

                // Every reply reaches ProcessDialog after its text is read, on each path through
                // the loop body.
                DeviceConverter.ProcessDialog(reply);

                if (blockCount > MaxLogBlocks)
                {
                    log.TraceEvent(TraceEventType.Error, 0, "{0} DSP: Number of blocks of logs received exceeded maximum", dspName);
                    return logs;
                }
            }

            if (blockCount > 0)
            {
                log.TraceEvent(TraceEventType.Information, 0, "Received {0} block(s) of logs from {1} DSP", blockCount, dspName);

                // The clear message carries the count of blocks received and is sent only when at
                // least one block arrived.
                TxMessage clearMessage = TxMessage.Allocate((ushort)Opcodes.DspLogClr, 128);
                clearMessage.AddUInt(blockCount);
                connection.SendMessage(clearMessage, false);
            }
            else
            {
                log.TraceEvent(TraceEventType.Information, 0, "{0} DSP has no logs to report", dspName);
            }

            return logs;
        }

        public static void TraceArchivedLogs(string dspName, string logs)
        {
            if (!string.IsNullOrEmpty(logs))
            {
                // Each newline in the logs becomes the platform newline plus a tab, so every log
                // line is indented beneath a heading naming the DSP.
                logs = Environment.NewLine + Environment.NewLine + "Archived " + dspName + " DSP Logs:" + Environment.NewLine + "\t" + logs.Replace("\n", Environment.NewLine + "\t");

                log.TraceEvent(TraceEventType.Error, 0, "{0}", logs);
            }
        }
    }
}
